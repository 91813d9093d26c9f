// The start: it plays the part of Android and of the app that asks the camera screen for a photo.
// Usage: dotnet run --project example -- OUTPUT.jpg SCENE.jpg STEP...
using Android.App;
using Android.Graphics;
using Android.Hardware;

namespace DraviNo.Example;

public static class Program
{
    public static void Main(string[] args)
    {
        Camera.Devices.Add(new Camera(CameraFacing.Back, 90, "4000x3000 4000x2250 1920x1080 640x480", "1920x1080 1280x720 640x480", "auto continuous-picture", args[1]));
        Camera.Devices.Add(new Camera(CameraFacing.Front, 270, "2592x1944 1280x720", "1280x720 640x480", "fixed", args[1]));
        CameraActivity activity = new CameraActivity { Intent = new Android.Content.Intent().PutExtra("output", args[0]) };
        Instrumentation android = new Instrumentation();
        android.CallActivityOnCreate(activity, null);
        android.CallActivityOnResume(activity);
        foreach (string step in args[2..])
        {
            System.Console.WriteLine("step: " + step);
            if (step == "back")
            {
                activity.OnBackPressed();
            }
            else if (step == "pause")
            {
                android.CallActivityOnPause(activity);
            }
            else if (step == "resume")
            {
                android.CallActivityOnResume(activity);
            }
            else
            {
                // public.xml pins the ids of these buttons in this order, from 0x7f05000b.
                activity.FindViewById<Android.Views.View>(0x7f05000b + System.Array.IndexOf(new[] { "focus", "retake", "switch", "take", "use" }, step)).PerformClick();
            }
        }
        System.Console.WriteLine($"request {CameraActivity.REQUEST_CAPTURE_IMAGE}: result {activity.ResultCode}");
        if (activity.ResultCode == Result.Ok)
        {
            byte[] photo = System.IO.File.ReadAllBytes(args[0]);
            Bitmap bitmap = BitmapFactory.DecodeByteArray(photo, 0, photo.Length);
            System.Console.WriteLine($"{args[0]}: {bitmap.Width}x{bitmap.Height} pixels");
        }
    }
}
