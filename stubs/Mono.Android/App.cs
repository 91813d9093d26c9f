// Stand-in for Android: an activity, and the Instrumentation through which the host plays Android's
// part in its lifecycle.
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App;

public enum Result
{
    Canceled = 0,
    Ok = -1
}

public sealed class ActivityAttribute : System.Attribute
{
    public ScreenOrientation ScreenOrientation { get; set; }

    public ConfigChanges ConfigurationChanges { get; set; }
}

public class Activity
{
    internal View ContentView;

    public Intent Intent { get; set; }

    public Window Window { get; } = new Window();

    public IWindowManager WindowManager { get; } = new WindowManagerImpl();

    public Result ResultCode { get; private set; } = Result.Canceled;

    public bool IsFinishing { get; private set; }

    protected internal virtual void OnCreate(Bundle savedInstanceState)
    {
    }

    protected internal virtual void OnResume()
    {
    }

    protected internal virtual void OnPause()
    {
    }

    public virtual void OnBackPressed()
    {
        Finish();
    }

    public bool RequestWindowFeature(WindowFeatures featureId)
    {
        // Nothing is drawn here, so the feature is granted and not kept.
        return true;
    }

    public void SetContentView(int layoutResID)
    {
        ContentView = LayoutInflater.Inflate(layoutResID);
    }

    public T FindViewById<T>(int id) where T : View
    {
        return ContentView.FindViewById<T>(id);
    }

    public void SetResult(Result resultCode)
    {
        ResultCode = resultCode;
        System.Console.WriteLine("android: result " + resultCode);
    }

    public void Finish()
    {
        IsFinishing = true;
    }
}

public class Instrumentation
{
    public void CallActivityOnCreate(Activity activity, Bundle icicle)
    {
        activity.OnCreate(icicle);
    }

    public void CallActivityOnResume(Activity activity)
    {
        activity.OnResume();
        // The window shows again, so each surface in it is created and sized to the display.
        foreach (SurfaceView surface in activity.ContentView.Tree().OfType<SurfaceView>())
        {
            surface.Show();
        }
    }

    public void CallActivityOnPause(Activity activity)
    {
        activity.OnPause();
        foreach (SurfaceView surface in activity.ContentView.Tree().OfType<SurfaceView>())
        {
            surface.Hide();
        }
    }
}
