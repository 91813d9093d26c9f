/*
 * Runs a full-screen portrait camera screen: a live preview on a surface, with buttons to switch
 * camera, focus, take a photo, and then keep or retake it. Surface callbacks open the camera and
 * pass it to SetCameraProperties, which picks picture and preview sizes, orientation and focus
 * mode. The picture callback scales and compresses the JPEG into theImage, shows a preview and
 * flips the ViewSwitcher to the review page. Keeping the photo writes theImage to the path from
 * the "output" intent extra and finishes with Ok; Back finishes with Canceled. The camera is
 * released on pause and when the surface is destroyed.
 */
namespace DraviNo;

[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
public class CameraActivity : Android.App.Activity, Android.Views.ISurfaceHolderCallback, Android.Hardware.Camera.IPictureCallback
{
    public const int REQUEST_CAPTURE_IMAGE = 1000;

    /// <summary>
    /// Shared by every handler; it is null after OnPause, SurfaceDestroyed or a failed switch, and
    /// most handlers check for that.
    /// </summary>
    private Android.Hardware.Camera theCamera;

    /// <summary>
    /// JPEG bytes of the last capture, set in OnPictureTaken and written to disk only when the
    /// photo is kept.
    /// </summary>
    private byte[] theImage;

    private Android.Widget.ImageButton btnSwitchCamera;

    private Android.Widget.ImageButton btnTakePhoto;

    private Android.Widget.ImageButton btnUsePhoto;

    private Android.Widget.ImageButton btnRetakePhoto;

    private Android.Widget.ImageButton btnFocus;

    private Android.Widget.ViewSwitcher switchView;

    private Android.Widget.ImageView capturePreview;

    private Android.Views.SurfaceView cameraSurface;

    private Android.Views.ISurfaceHolder surfaceHolder;

    private int defaultCameraId;

    private int numberOfCameras;

    /// <summary>
    /// Index of the camera that SetCameraProperties reads CameraInfo for, so it must match the
    /// camera actually opened.
    /// </summary>
    private int cameraCurrentlyLocked;

    /// <summary>
    /// Clockwise degrees computed by SetCameraProperties and read again in OnPictureTaken to turn
    /// the landscape-shaped capture.
    /// </summary>
    private int pictureRotation;

    private string outputPath;

    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
        Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);
        SetContentView(2131165184);

        cameraSurface = FindViewById<Android.Views.SurfaceView>(2131034128);
        btnSwitchCamera = FindViewById<Android.Widget.ImageButton>(2131034125);
        btnTakePhoto = FindViewById<Android.Widget.ImageButton>(2131034126);
        btnFocus = FindViewById<Android.Widget.ImageButton>(2131034123);
        btnUsePhoto = FindViewById<Android.Widget.ImageButton>(2131034127);
        btnRetakePhoto = FindViewById<Android.Widget.ImageButton>(2131034124);
        switchView = FindViewById<Android.Widget.ViewSwitcher>(2131034165);
        capturePreview = FindViewById<Android.Widget.ImageView>(2131034130);

        surfaceHolder = cameraSurface.Holder;
        surfaceHolder.AddCallback(this);
        // Older platform versions need push buffers on a surface that shows a camera preview.
        surfaceHolder.SetType(Android.Views.SurfaceType.PushBuffers);

        numberOfCameras = Android.Hardware.Camera.NumberOfCameras;
        defaultCameraId = 0;
        Android.Hardware.Camera.CameraInfo cameraInfo = new Android.Hardware.Camera.CameraInfo();
        // Takes the index of the first back-facing camera, or keeps 0 when none faces back.
        for (int i = 0; i < numberOfCameras; i++)
        {
            Android.Hardware.Camera.GetCameraInfo(i, cameraInfo);
            if (cameraInfo.Facing == Android.Hardware.CameraFacing.Back)
            {
                defaultCameraId = i;
                break;
            }
        }

        // The switch button is shown for any count other than exactly one camera.
        btnSwitchCamera.Visibility = numberOfCameras != 1 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
        btnSwitchCamera.Click += BtnSwitchCamera_Click;
        btnTakePhoto.Click += BtnTakePhoto_Click;
        btnFocus.Click += BtnFocus_Click;
        btnUsePhoto.Click += BtnUsePhoto_Click;
        btnRetakePhoto.Click += BtnRetakePhoto_Click;

        outputPath = Intent.GetStringExtra("output");
    }

    private void BtnFocus_Click(object sender, System.EventArgs e)
    {
        if (theCamera != null)
        {
            // Starts one focus pass with no callback, so the result is not observed.
            theCamera.AutoFocus(null);
        }
    }

    protected override void OnResume()
    {
        base.OnResume();
        theCamera = Android.Hardware.Camera.Open();
        cameraCurrentlyLocked = defaultCameraId;
    }

    protected override void OnPause()
    {
        base.OnPause();
        if (theCamera != null)
        {
            theCamera.StopPreview();
            theCamera.Release();
            theCamera = null;
        }
    }

    public override void OnBackPressed()
    {
        SetResult(Android.App.Result.Canceled);
        base.OnBackPressed();
    }

    private void BtnSwitchCamera_Click(object sender, System.EventArgs e)
    {
        if (theCamera != null)
        {
            theCamera.StopPreview();
            theCamera.Release();
            theCamera = null;
        }
        // Steps to the next camera index and wraps around, e.g. with two cameras index 1 becomes
        // (1 + 1) % 2 = 0.
        theCamera = Android.Hardware.Camera.Open((cameraCurrentlyLocked + 1) % numberOfCameras);
        cameraCurrentlyLocked = (cameraCurrentlyLocked + 1) % numberOfCameras;
        // The new camera has default parameters, so sizes, orientation and focus are applied again
        // before the preview restarts.
        SetCameraProperties(theCamera);
        theCamera.SetPreviewDisplay(surfaceHolder);
        theCamera.StartPreview();
    }

    private void BtnTakePhoto_Click(object sender, System.EventArgs e)
    {
        if (theCamera != null)
        {
            // Only the JPEG callback is given; shutter, raw and postview callbacks are null, so
            // OnPictureTaken receives the compressed data.
            theCamera.TakePicture(null, null, null, this);
        }
    }

    private void BtnUsePhoto_Click(object sender, System.EventArgs e)
    {
        System.IO.File.WriteAllBytes(outputPath, theImage);
        SetResult(Android.App.Result.Ok);
        Finish();
    }

    private void BtnRetakePhoto_Click(object sender, System.EventArgs e)
    {
        theCamera.StartPreview();
        // Returns from the review page to the live preview page.
        switchView.ShowPrevious();
    }

    void Android.Hardware.Camera.IPictureCallback.OnPictureTaken(byte[] data, Android.Hardware.Camera camera)
    {
        // The preview stays stopped during review and is restarted only by the retake button.
        camera.StopPreview();
        Android.Graphics.Bitmap original = Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length);
        if (original.Width > original.Height)
        {
            int originalHeight = original.Height;
            int originalWidth = original.Width;
            // The larger factor makes the result cover both bounds: a 4000x3000 capture gives
            // max(2000/3000, 1125/4000) = 0.667, so it becomes 2667x2000 and small captures are
            // enlarged.
            double scale = System.Math.Max((double)IMAGE_MAX_HEIGHT / originalHeight, (double)IMAGE_MAX_WIDTH / originalWidth);
            int scaledHeight = (int)System.Math.Ceiling(scale * originalHeight);
            int scaledWidth = (int)System.Math.Ceiling(scale * originalWidth);

            Android.Graphics.Matrix rotation = new Android.Graphics.Matrix();
            rotation.PostRotate(pictureRotation);
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // The camera left this JPEG unturned, so it is turned like the preview below.
                using (Android.Graphics.Bitmap scaled = Android.Graphics.Bitmap.CreateScaledBitmap(original, scaledWidth, scaledHeight, false))
                using (Android.Graphics.Bitmap turned = Android.Graphics.Bitmap.CreateBitmap(scaled, 0, 0, scaled.Width, scaled.Height, rotation, true))
                {
                    turned.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 70, stream);
                }
                theImage = stream.ToArray();
            }

            // Takes the larger of the laid-out and measured size so that a view not laid out yet
            // can still give a size.
            int previewWidth = System.Math.Max(capturePreview.Width, capturePreview.MeasuredWidth);
            int previewHeight = System.Math.Max(capturePreview.Height, capturePreview.MeasuredHeight);
            // Picks the factor that fits the whole photo inside the view, e.g. 4000x3000 in a
            // 1080x1500 view gives min(0.27, 0.5) = 0.27.
            double previewScale = System.Math.Min((double)previewWidth / original.Width, (double)previewHeight / original.Height);
            // The preview factor is capped at 1, so the preview bitmap is never larger than the
            // decoded photo.
            if (previewScale > 1d)
            {
                previewScale = 1d;
            }

            using (Android.Graphics.Bitmap preview = Android.Graphics.Bitmap.CreateScaledBitmap(original, (int)(previewScale * original.Width), (int)(previewScale * original.Height), false))
            {
                capturePreview.SetImageBitmap(Android.Graphics.Bitmap.CreateBitmap(preview, 0, 0, preview.Width, preview.Height, rotation, true));
                preview.Recycle();
            }
        }
        else
        {
            int originalHeight = original.Height;
            int originalWidth = original.Width;
            // A portrait capture of 3000x4000 gives max(2000/4000, 1125/3000) = 0.5, so it becomes
            // 1500x2000.
            double scale = System.Math.Max((double)IMAGE_MAX_HEIGHT / originalHeight, (double)IMAGE_MAX_WIDTH / originalWidth);
            int scaledWidth = (int)System.Math.Ceiling(scale * originalWidth);
            int scaledHeight = (int)System.Math.Ceiling(scale * originalHeight);

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                using (Android.Graphics.Bitmap scaled = Android.Graphics.Bitmap.CreateScaledBitmap(original, scaledWidth, scaledHeight, false))
                {
                    // In this branch the saved JPEG is not turned, like the preview below.
                    scaled.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 70, stream);
                    scaled.Recycle();
                }
                theImage = stream.ToArray();
            }

            int previewWidth = System.Math.Max(capturePreview.Width, capturePreview.MeasuredWidth);
            int previewHeight = System.Math.Max(capturePreview.Height, capturePreview.MeasuredHeight);
            double previewScale = System.Math.Min((double)previewWidth / original.Width, (double)previewHeight / original.Height);
            if (previewScale > 1d)
            {
                previewScale = 1d;
            }
            capturePreview.SetImageBitmap(Android.Graphics.Bitmap.CreateScaledBitmap(original, (int)(previewScale * original.Width), (int)(previewScale * original.Height), false));
        }
        original.Dispose();
        // Moves the ViewSwitcher to the page that shows the captured photo.
        switchView.ShowNext();
    }

    /// <summary>
    /// Despite the names, these act as lower bounds on the saved image, and IMAGE_MAX_HEIGHT is
    /// also the minimum long side for a picture size.
    /// </summary>
    private const int IMAGE_MAX_WIDTH = 1125;

    private const int IMAGE_MAX_HEIGHT = 2000;

    public void SurfaceChanged(Android.Views.ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Android.Graphics.Format format, int width, int height)
    {
        surfaceHolder = holder;
        // The surface may have a new size or holder, so the preview is stopped and the camera set
        // up again.
        RefreshCamera();
    }

    public void RefreshCamera()
    {
        try
        {
            // Failures here, including a null camera or a preview that is not running, are
            // swallowed so the setup below still runs.
            theCamera.StopPreview();
        }
        catch
        {
        }
        try
        {
            SetCameraProperties(theCamera);
            theCamera.SetPreviewDisplay(surfaceHolder);
            theCamera.StartPreview();
        }
        catch
        {
        }
    }

    private void SetCameraProperties(Android.Hardware.Camera camera)
    {
        Android.Views.Display display = WindowManager.DefaultDisplay;
        Android.Graphics.Point screenSize = new Android.Graphics.Point();
        display.GetSize(screenSize);
        // Long side over short side, so the ratio does not depend on orientation, e.g. 1080x2340
        // gives 2.167.
        double screenRatio = (double)System.Math.Max(screenSize.X, screenSize.Y) / System.Math.Min(screenSize.X, screenSize.Y);

        Android.Hardware.Camera.Parameters parameters = camera.GetParameters();
        Android.Hardware.Camera.CameraInfo cameraInfo = new Android.Hardware.Camera.CameraInfo();
        Android.Hardware.Camera.GetCameraInfo(cameraCurrentlyLocked, cameraInfo);

        int degrees = 0;
        switch (WindowManager.DefaultDisplay.Rotation)
        {
            case Android.Views.SurfaceOrientation.Rotation0:
                degrees = 0;
                break;
            case Android.Views.SurfaceOrientation.Rotation90:
                degrees = 90;
                break;
            case Android.Views.SurfaceOrientation.Rotation180:
                degrees = 180;
                break;
            case Android.Views.SurfaceOrientation.Rotation270:
                degrees = 270;
                break;
        }

        // The first supported size is the fallback when no size passes the filter below.
        Android.Hardware.Camera.Size bestSize = System.Linq.Enumerable.First(parameters.SupportedPictureSizes);
        int bestLongSide = 65535;
        double bestRatioDiff = 99d;
        foreach (Android.Hardware.Camera.Size size in parameters.SupportedPictureSizes)
        {
            int longSide = System.Math.Max(size.Height, size.Width);
            double ratio = (double)longSide / System.Math.Min(size.Height, size.Width);
            // Keeps the smallest long side above 2000 whose ratio is no further from the screen
            // ratio than the best seen so far, so the result depends on the order of the list.
            if (longSide > IMAGE_MAX_HEIGHT && longSide < bestLongSide && System.Math.Abs(screenRatio - ratio) <= bestRatioDiff)
            {
                bestRatioDiff = System.Math.Abs(screenRatio - ratio);
                bestSize = size;
                bestLongSide = longSide;
            }
        }
        parameters.SetPictureSize(bestSize.Width, bestSize.Height);

        // bestLongSide and bestRatioDiff are not reset, so a preview size must have a shorter long
        // side than the chosen picture size and a ratio at least as close to the screen.
        bestSize = System.Linq.Enumerable.First(parameters.SupportedPreviewSizes);
        foreach (Android.Hardware.Camera.Size size in parameters.SupportedPreviewSizes)
        {
            int longSide = System.Math.Max(size.Height, size.Width);
            double ratio = (double)longSide / System.Math.Min(size.Height, size.Width);
            if (longSide > 1000 && longSide < bestLongSide && System.Math.Abs(screenRatio - ratio) <= bestRatioDiff)
            {
                bestRatioDiff = System.Math.Abs(screenRatio - ratio);
                bestSize = size;
                bestLongSide = longSide;
            }
        }
        parameters.SetPreviewSize(bestSize.Width, bestSize.Height);

        parameters.PictureFormat = Android.Graphics.ImageFormatType.Jpeg;
        parameters.JpegQuality = 70;

        if (cameraInfo.Facing == Android.Hardware.CameraFacing.Front)
        {
            // Front camera example: sensor orientation 270 and rotation 0 give (360 - 270) % 360 =
            // 90 degrees for the display.
            degrees = (360 - (cameraInfo.Orientation + degrees) % 360) % 360;
        }
        else
        {
            // Back camera example: sensor orientation 90 and display rotation 90 give (90 - 90 +
            // 360) % 360 = 0.
            degrees = (cameraInfo.Orientation - degrees + 360) % 360;
        }
        // A front camera's JPEG is not mirrored, so its rotation turns the other way.
        camera.SetDisplayOrientation(degrees);
        // For a front camera with display degrees 90 this gives (360 - 90) % 360 = 270; a back
        // camera keeps the display degrees.
        pictureRotation = cameraInfo.Facing == Android.Hardware.CameraFacing.Front ? (360 - degrees) % 360 : degrees;
        parameters.SetRotation(pictureRotation);

        if (parameters.SupportedFocusModes.Contains("auto"))
        {
            parameters.FocusMode = "auto";
        }
        // Checked after "auto", so continuous picture focus wins when a camera supports both
        // modes.
        if (parameters.SupportedFocusModes.Contains("continuous-picture"))
        {
            parameters.FocusMode = "continuous-picture";
        }
        // Parameters only take effect once written back to the camera here.
        camera.SetParameters(parameters);
    }

    public void SurfaceCreated(Android.Views.ISurfaceHolder holder)
    {
        try
        {
            // Opens the default camera without a camera index and configures it with
            // cameraCurrentlyLocked; any failure leaves the screen without a preview.
            theCamera = Android.Hardware.Camera.Open();
            SetCameraProperties(theCamera);
            theCamera.SetPreviewDisplay(surfaceHolder);
            theCamera.StartPreview();
        }
        catch
        {
        }
    }

    public void SurfaceDestroyed(Android.Views.ISurfaceHolder holder)
    {
        // OnPause does the same release, and the null check lets whichever runs second do nothing.
        if (theCamera != null)
        {
            theCamera.StopPreview();
            theCamera.Release();
            theCamera = null;
        }
    }
}
