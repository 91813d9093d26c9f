// The camera screen's jobs and the rules they rest on, on the Android stand-in.
using System;
using System.IO;
using Android.Hardware;
using Android.Views;
using Android.Widget;
using Xunit;

namespace DraviNo.Tests;

/// <summary>
/// Each test installs its own cameras and starts a fresh activity. It drives the activity through
/// the stub Instrumentation and button clicks, then checks camera state and the saved file. xUnit
/// makes a new instance for each test, so the constructor and Dispose run around every one.
/// </summary>
public class CameraActivityTests : IDisposable
{
    /// <summary>
    /// These must match the ids that the app's public.xml pins, since views are found by them; the
    /// five buttons run in order from 0x7f05000b.
    /// </summary>
    private const int BtnFocus = 0x7f05000b, BtnRetakePhoto = 0x7f05000c, BtnSwitchCamera = 0x7f05000d, BtnTakePhoto = 0x7f05000e, BtnUsePhoto = 0x7f05000f, CameraSurface = 0x7f050010, CapturePreview = 0x7f050012, SwitchView = 0x7f050035;

    private readonly Android.App.Instrumentation android = new Android.App.Instrumentation();

    /// <summary>
    /// Each instance gets its own random file in the temp folder to save the photo to.
    /// </summary>
    private readonly string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public CameraActivityTests()
    {
        // The display rotation is static and one theory changes it, so it is put back to 0 before
        // every test.
        Display.Default.Rotation = SurfaceOrientation.Rotation0;
    }

    public void Dispose()
    {
        File.Delete(output);
    }

    /// <summary>
    /// The defaults give a back camera with its sensor at 90 degrees and no scene, so its pictures
    /// are black frames of the chosen size.
    /// </summary>
    private static Camera Back(string pictureSizes = "4000x3000 4000x2250 1920x1080 640x480", string previewSizes = "1920x1080 1280x720 640x480", string focusModes = "auto continuous-picture")
    {
        return new Camera(CameraFacing.Back, 90, pictureSizes, previewSizes, focusModes, null);
    }

    private static Camera Front()
    {
        return new Camera(CameraFacing.Front, 270, "2592x1944 1280x720", "1280x720 640x480", "fixed", null);
    }

    private CameraActivity Start(params Camera[] cameras)
    {
        // Camera.Devices is a static list shared by every test, so it is emptied first; the
        // cameras then sit at indexes in argument order.
        Camera.Devices.Clear();
        Camera.Devices.AddRange(cameras);
        CameraActivity activity = new CameraActivity { Intent = new Android.Content.Intent().PutExtra("output", output) };
        android.CallActivityOnCreate(activity, null);
        // Resuming also shows each surface view, firing its created and changed callbacks.
        android.CallActivityOnResume(activity);
        return activity;
    }

    private static void Tap(CameraActivity activity, int id)
    {
        activity.FindViewById<View>(id).PerformClick();
    }

    private static int Page(CameraActivity activity)
    {
        // Page 0 is the live view and page 1 the review, as the take and retake tests expect.
        return activity.FindViewById<ViewSwitcher>(SwitchView).DisplayedChild;
    }

    private static string Size(Android.Graphics.Bitmap bitmap)
    {
        return $"{bitmap.Width}x{bitmap.Height}";
    }

    private string Saved()
    {
        byte[] photo = File.ReadAllBytes(output);
        return Size(Android.Graphics.BitmapFactory.DecodeByteArray(photo, 0, photo.Length));
    }

    [Fact]
    public void StartPreviewsTheFirstBackCameraAndShowsSwitchWithTwoCameras()
    {
        // With a front camera first, the first back camera sits at index 1; three cameras show the
        // switch button, one hides it.
        CameraActivity activity = Start(Front(), Back(), Back());
        Assert.False(Camera.Devices[0].IsOpen);
        Assert.True(Camera.Devices[1].Previewing);
        Assert.Same(activity.FindViewById<View>(CameraSurface), Camera.Devices[1].PreviewDisplay);
        Assert.Equal(ViewStates.Visible, activity.FindViewById<View>(BtnSwitchCamera).Visibility);
        Assert.Equal(ViewStates.Invisible, Start(Back()).FindViewById<View>(BtnSwitchCamera).Visibility);
    }

    [Fact]
    public void SwitchReleasesTheCameraAndPreviewsTheNextWrapping()
    {
        CameraActivity activity = Start(Back(), Front());
        // With two cameras the second tap wraps back to camera 0, and each switch must release the
        // camera it leaves.
        Tap(activity, BtnSwitchCamera);
        Assert.False(Camera.Devices[0].IsOpen);
        Assert.True(Camera.Devices[1].Previewing);
        Tap(activity, BtnSwitchCamera);
        Assert.False(Camera.Devices[1].IsOpen);
        Assert.True(Camera.Devices[0].Previewing);
    }

    [Fact]
    public void BackCancelsAndFinishes()
    {
        CameraActivity activity = Start(Back());
        activity.OnBackPressed();
        Assert.Equal(Android.App.Result.Canceled, activity.ResultCode);
        Assert.True(activity.IsFinishing);
    }

    [Fact]
    public void PauseReleasesTheCameraAndResumePreviewsAgain()
    {
        CameraActivity activity = Start(Back());
        // Pausing destroys the surfaces after the activity's OnPause; resuming must open and
        // preview the same camera again.
        android.CallActivityOnPause(activity);
        Assert.False(Camera.Devices[0].IsOpen);
        android.CallActivityOnResume(activity);
        Assert.True(Camera.Devices[0].Previewing);
    }

    // A size wins with the shortest long side above the bound (2000 for pictures, 1000 for
    // previews) and a ratio no further from the screen's than the best so far; previews start from
    // the picture's figures, and the first size stays when none wins.
    [Theory]
    [InlineData("4000x3000 4000x2250 1920x1080", "1920x1080 1280x720 640x480", "4000x3000", "1280x720")]
    [InlineData("1920x1080 640x480", "640x480 1920x1080", "1920x1080", "1920x1080")]
    [InlineData("4000x3000 3000x1500 2600x1950", "640x480 2160x1080 1920x1080", "3000x1500", "2160x1080")]
    [InlineData("3000x1500", "640x480 1920x1080", "3000x1500", "640x480")]
    public void SizesAreChosenByLongSideAndRatio(string pictureSizes, string previewSizes, string picture, string preview)
    {
        // In the last row, 3000x1500 has ratio 2.0 against the 2340/1080 display's 2.17; 1920x1080
        // at 1.78 is further off than that, so the first preview size, 640x480, is kept.
        Start(Back(pictureSizes, previewSizes));
        Camera.Parameters parameters = Camera.Devices[0].GetParameters();
        Assert.Equal(picture, parameters.PictureSize.ToString());
        Assert.Equal(preview, parameters.PreviewSize.ToString());
    }

    // Sensors at 90 (back) and 270 degrees (front) turn both previews alike, but not their JPEGs.
    [Theory]
    [InlineData(SurfaceOrientation.Rotation0, 90, 270)]
    [InlineData(SurfaceOrientation.Rotation90, 0, 0)]
    [InlineData(SurfaceOrientation.Rotation180, 270, 90)]
    [InlineData(SurfaceOrientation.Rotation270, 180, 180)]
    public void OrientationFollowsTheSensorAndTheDisplay(SurfaceOrientation rotation, int degrees, int frontRotation)
    {
        Display.Default.Rotation = rotation;
        // Switching sets up the front camera under the same display rotation, so the loop can
        // check both cameras.
        Tap(Start(Back(), Front()), BtnSwitchCamera);
        foreach (Camera camera in Camera.Devices)
        {
            Assert.Equal(degrees, camera.DisplayOrientation);
        }
        // The expected figures are (90 minus the display's degrees) mod 360 for the back camera
        // and (270 plus them) mod 360 for the front JPEG: at Rotation180, 270 and 90.
        Assert.Equal(degrees, Camera.Devices[0].GetParameters().Rotation);
        Assert.Equal(frontRotation, Camera.Devices[1].GetParameters().Rotation);
    }

    [Theory]
    [InlineData("auto continuous-picture", "continuous-picture")]
    [InlineData("fixed auto", "auto")]
    [InlineData("fixed", "fixed")]
    public void ContinuousPictureIsPreferredOverAuto(string focusModes, string focusMode)
    {
        // The last row offers neither continuous nor auto, and its only mode, fixed, is expected
        // to stay.
        Start(Back(focusModes: focusModes));
        Assert.Equal(focusMode, Camera.Devices[0].GetParameters().FocusMode);
    }

    [Fact]
    public void WithNoBackCameraTheScreenStaysUpWithNoCamera()
    {
        // Only a front camera is installed, so nothing is opened; taking and focusing must then do
        // nothing and leave the live view on page 0.
        CameraActivity activity = Start(Front());
        Tap(activity, BtnTakePhoto);
        Tap(activity, BtnFocus);
        Assert.False(Camera.Devices[0].IsOpen);
        Assert.False(Camera.Devices[0].Focused);
        Assert.Equal(0, Page(activity));
    }

    [Fact]
    public void TakeShowsTheReviewWithThePhotoAndStopsThePreview()
    {
        CameraActivity activity = Start(Back());
        Tap(activity, BtnTakePhoto);
        Assert.Equal(1, Page(activity));
        Assert.NotNull(activity.FindViewById<ImageView>(CapturePreview).Bitmap);
        Assert.False(Camera.Devices[0].Previewing);
    }

    [Fact]
    public void RetakeShowsTheLiveViewAndPreviews()
    {
        CameraActivity activity = Start(Back());
        Tap(activity, BtnTakePhoto);
        Tap(activity, BtnRetakePhoto);
        Assert.Equal(0, Page(activity));
        Assert.True(Camera.Devices[0].Previewing);
    }

    [Fact]
    public void UseReplacesTheOutputWithThePhotoAndReturnsOk()
    {
        // Content is written first, so the check shows the output is replaced rather than kept.
        File.WriteAllText(output, "old");
        CameraActivity activity = Start(Back());
        Tap(activity, BtnTakePhoto);
        Tap(activity, BtnUsePhoto);
        // The default back camera takes 4000x3000, as in the first size row, so this matches the
        // first row of the scaling theory.
        Assert.Equal("2000x2667", Saved());
        Assert.Equal(Android.App.Result.Ok, activity.ResultCode);
        Assert.True(activity.IsFinishing);
    }

    // A photo is saved scaled and turned as its preview is: a landscape one by 90 degrees, a portrait
    // one not. A preview is shrunk to fit the view, and never enlarged.
    [Theory]
    [InlineData("4000x3000", "2000x2667", "810x1080")]
    [InlineData("3000x4000", "1500x2000", "1080x1440")]
    [InlineData("640x400", "2000x3200", "400x640")]
    public void PhotoIsScaledAndTurnedByItsShape(string pictureSize, string saved, string preview)
    {
        // Each expected saved size has a height of 2000 before any turn: 4000x3000 becomes
        // 2667x2000 and then 2000x2667, while 640x400 is enlarged to 3200x2000 and then 2000x3200.
        CameraActivity activity = Start(Back(pictureSize));
        Tap(activity, BtnTakePhoto);
        Tap(activity, BtnUsePhoto);
        Assert.Equal(saved, Saved());
        Assert.Equal(preview, Size(activity.FindViewById<ImageView>(CapturePreview).Bitmap));
    }

    [Fact]
    public void FocusMakesTheOpenCameraFocus()
    {
        // The default back camera prefers continuous-picture focus, yet a tap must still reach
        // AutoFocus on the open camera.
        Tap(Start(Back()), BtnFocus);
        Assert.True(Camera.Devices[0].Focused);
    }
}
