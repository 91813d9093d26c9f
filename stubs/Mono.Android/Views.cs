// Stand-in for Android: views inflated from the layouts in Resources, the window, the display and
// the surface that a camera previews on. Nothing is drawn; sizes come from the display.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Views;

public enum ViewStates
{
    Visible = 0,
    Invisible = 4
}

public enum WindowFeatures
{
    NoTitle = 1
}

[Flags]
public enum WindowManagerFlags
{
    Fullscreen = 1024
}

public enum SurfaceType
{
    PushBuffers = 3
}

public enum SurfaceOrientation
{
    Rotation0,
    Rotation90,
    Rotation180,
    Rotation270
}

public class View
{
    public int Id { get; set; }

    public ViewStates Visibility { get; set; }

    public int Width { get; internal set; }

    public int Height { get; internal set; }

    public int MeasuredWidth => Width;

    public int MeasuredHeight => Height;

    public event EventHandler Click;

    public bool PerformClick()
    {
        Click?.Invoke(this, EventArgs.Empty);
        return Click != null;
    }

    public T FindViewById<T>(int id) where T : View
    {
        return (T)Tree().FirstOrDefault(view => view.Id == id);
    }

    internal virtual IEnumerable<View> Tree()
    {
        yield return this;
    }
}

public class ViewGroup : View
{
    internal readonly List<View> Children = new List<View>();

    internal override IEnumerable<View> Tree()
    {
        return Children.SelectMany(child => child.Tree()).Prepend(this);
    }
}

public interface ISurfaceHolder
{
    void AddCallback(ISurfaceHolderCallback callback);

    void SetType(SurfaceType type);
}

public interface ISurfaceHolderCallback
{
    void SurfaceCreated(ISurfaceHolder holder);

    void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);

    void SurfaceDestroyed(ISurfaceHolder holder);
}

public class SurfaceView : View, ISurfaceHolder
{
    private readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();

    // The view is its own holder, as there is one surface a view here.
    public ISurfaceHolder Holder => this;

    public void AddCallback(ISurfaceHolderCallback callback)
    {
        callbacks.Add(callback);
    }

    public void SetType(SurfaceType type)
    {
        // Android has set the surface type itself since version 3.0, so this does nothing.
    }

    internal void Show()
    {
        callbacks.ForEach(callback => callback.SurfaceCreated(this));
        callbacks.ForEach(callback => callback.SurfaceChanged(this, Android.Graphics.Format.Rgba8888, Display.Default.Width, Display.Default.Height));
    }

    internal void Hide()
    {
        callbacks.ForEach(callback => callback.SurfaceDestroyed(this));
    }
}

public class Window
{
    public void AddFlags(WindowManagerFlags flags)
    {
        // Nothing is drawn here, so the window keeps no flags.
    }
}

public interface IWindowManager
{
    Display DefaultDisplay { get; }
}

internal sealed class WindowManagerImpl : IWindowManager
{
    public Display DefaultDisplay => Display.Default;
}

public class Display
{
    // The host may set other values before the start.
    public static readonly Display Default = new Display();

    public int Width { get; set; } = 1080;

    public int Height { get; set; } = 2340;

    public SurfaceOrientation Rotation { get; set; }

    public void GetSize(Android.Graphics.Point outSize)
    {
        outSize.X = Width;
        outSize.Y = Height;
    }
}

internal static class LayoutInflater
{
    private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

    // This reads the layout that public.xml pins to the id and creates its views by element name,
    // each with the id that public.xml pins to its name.
    internal static View Inflate(int layoutResID)
    {
        string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        Dictionary<string, int> ids = XDocument.Load(Path.Combine(resources, "values", "public.xml")).Root.Elements().ToDictionary(pin => pin.Attribute("type").Value + "/" + pin.Attribute("name").Value, pin => Convert.ToInt32(pin.Attribute("id").Value, 16));
        string layout = ids.Single(pin => pin.Value == layoutResID).Key.Substring("layout/".Length);
        return Create(XDocument.Load(Path.Combine(resources, "layout", layout + ".xml")).Root, ids);
    }

    private static View Create(XElement element, Dictionary<string, int> ids)
    {
        View view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + element.Name.LocalName));
        string id = (string)element.Attribute(android + "id");
        if (id != null)
        {
            view.Id = ids[id.Replace("@+", "")];
        }
        // A view that matches its parent gets the display's size, as every parent here does.
        view.Width = (string)element.Attribute(android + "layout_width") == "match_parent" ? Display.Default.Width : 0;
        view.Height = (string)element.Attribute(android + "layout_height") == "match_parent" ? Display.Default.Height : 0;
        foreach (XElement child in element.Elements())
        {
            ((ViewGroup)view).Children.Add(Create(child, ids));
        }
        return view;
    }
}
