// Stand-in for Android: the widgets of the camera layout. An ImageView keeps the bitmap it shows
// and a ViewSwitcher the page it shows.
using Android.Graphics;
using Android.Views;

namespace Android.Widget;

public class ImageView : View
{
    public Bitmap Bitmap { get; private set; }

    public void SetImageBitmap(Bitmap bm)
    {
        Bitmap = bm;
    }
}

public class ImageButton : ImageView
{
}

public class FrameLayout : ViewGroup
{
}

public class ViewSwitcher : FrameLayout
{
    public int DisplayedChild { get; private set; }

    public void ShowNext()
    {
        Show(DisplayedChild + 1);
    }

    public void ShowPrevious()
    {
        Show(DisplayedChild - 1);
    }

    private void Show(int whichChild)
    {
        // As on Android, the page index wraps past either end.
        DisplayedChild = (whichChild + Children.Count) % Children.Count;
        System.Console.WriteLine("android: switcher shows page " + DisplayedChild);
    }
}
