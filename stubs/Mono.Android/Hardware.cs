// Stand-in for Android: the camera service and the camera devices. The host installs the cameras
// in Devices before the start; a picture is drawn from the camera's scene image file.
using System.Collections.Generic;
using Android.Views;
using SkiaSharp;

namespace Android.Hardware;

public enum CameraFacing
{
    Back = 0,
    Front = 1
}

public class Camera
{
    public static readonly List<Camera> Devices = new List<Camera>();

    private readonly CameraFacing facing;

    private readonly int orientation;

    private readonly string scene;

    private Parameters applied;

    // Sizes are given as "4000x3000 1920x1080", focus modes as "auto continuous-picture". With no
    // scene, the camera sees a plain black frame.
    public Camera(CameraFacing facing, int orientation, string pictureSizes, string previewSizes, string focusModes, string scene)
    {
        this.facing = facing;
        this.orientation = orientation;
        this.scene = scene;
        applied = new Parameters(Sizes(pictureSizes), Sizes(previewSizes), focusModes.Split(' '));
    }

    public bool IsOpen { get; private set; }

    public bool Previewing { get; private set; }

    public bool Focused { get; private set; }

    public int DisplayOrientation { get; private set; }

    public ISurfaceHolder PreviewDisplay { get; private set; }

    public static int NumberOfCameras => Devices.Count;

    public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
    {
        cameraInfo.Facing = Devices[cameraId].facing;
        cameraInfo.Orientation = Devices[cameraId].orientation;
    }

    public static Camera Open()
    {
        // As on Android, this opens the first back-facing camera and gives null when there is none.
        int cameraId = Devices.FindIndex(camera => camera.facing == CameraFacing.Back);
        return cameraId < 0 ? null : Open(cameraId);
    }

    public static Camera Open(int cameraId)
    {
        Camera camera = Devices[cameraId];
        if (camera.IsOpen)
        {
            // The camera service refuses a camera that is open already.
            throw new System.InvalidOperationException("Fail to connect to camera service");
        }
        camera.IsOpen = true;
        camera.Log("opened");
        return camera;
    }

    public Parameters GetParameters()
    {
        return applied.Copy();
    }

    public void SetParameters(Parameters parameters)
    {
        // No value is checked against the supported lists here, unlike Android, where a value the
        // driver rejects makes this call throw.
        applied = parameters.Copy();
        Log($"configured: picture {applied.PictureSize}, preview {applied.PreviewSize}, JPEG rotation {applied.Rotation} and quality {applied.JpegQuality}, focus {applied.FocusMode}");
    }

    public void SetDisplayOrientation(int degrees)
    {
        DisplayOrientation = degrees;
    }

    public void SetPreviewDisplay(ISurfaceHolder holder)
    {
        PreviewDisplay = holder;
    }

    public void StartPreview()
    {
        Previewing = true;
        Log($"preview started at {applied.PreviewSize}, turned {DisplayOrientation} degrees");
    }

    public void StopPreview()
    {
        Previewing = false;
        Log("preview stopped");
    }

    public void Release()
    {
        IsOpen = false;
        Previewing = false;
        Log("released");
    }

    public void AutoFocus(IAutoFocusCallback cb)
    {
        // Focus always succeeds here and the callback runs before this returns, whereas Android
        // reports later and can report failure.
        Focused = true;
        Log("focused");
        cb?.OnAutoFocus(true, this);
    }

    public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback postview, IPictureCallback jpeg)
    {
        byte[] data;
        // Like many drivers, this does not turn the pixels: the requested rotation stays a parameter.
        using (SKBitmap frame = new SKBitmap(applied.PictureSize.Width, applied.PictureSize.Height))
        {
            using (SKCanvas canvas = new SKCanvas(frame))
            {
                canvas.Clear(SKColors.Black);
                if (scene != null)
                {
                    using (SKImage image = SKImage.FromEncodedData(scene))
                    {
                        canvas.DrawImage(image, new SKRect(0, 0, frame.Width, frame.Height), new SKSamplingOptions(SKFilterMode.Linear));
                    }
                }
            }
            data = frame.Encode(SKEncodedImageFormat.Jpeg, applied.JpegQuality).ToArray();
        }
        Log($"took a {applied.PictureSize} picture");
        // Only the JPEG callback is called here and Previewing stays as it was, whereas Android
        // also calls the shutter, raw and postview callbacks and stops the preview once a picture
        // is taken.
        jpeg?.OnPictureTaken(data, this);
    }

    private void Log(string what)
    {
        System.Console.WriteLine($"android: camera {Devices.IndexOf(this)} {what}");
    }

    private static Size[] Sizes(string sizes)
    {
        return System.Array.ConvertAll(sizes.Split(' '), size => new Size(int.Parse(size.Split('x')[0]), int.Parse(size.Split('x')[1])));
    }

    public interface IPictureCallback
    {
        void OnPictureTaken(byte[] data, Camera camera);
    }

    public interface IAutoFocusCallback
    {
        void OnAutoFocus(bool success, Camera camera);
    }

    public interface IShutterCallback
    {
    }

    public class CameraInfo
    {
        public CameraFacing Facing;

        public int Orientation;
    }

    public record Size(int Width, int Height)
    {
        public override string ToString()
        {
            return $"{Width}x{Height}";
        }
    }

    public class Parameters
    {
        internal Parameters(Size[] pictureSizes, Size[] previewSizes, string[] focusModes)
        {
            SupportedPictureSizes = pictureSizes;
            SupportedPreviewSizes = previewSizes;
            SupportedFocusModes = focusModes;
            PictureSize = pictureSizes[0];
            PreviewSize = previewSizes[0];
            FocusMode = focusModes[0];
        }

        public IList<Size> SupportedPictureSizes { get; }

        public IList<Size> SupportedPreviewSizes { get; }

        public IList<string> SupportedFocusModes { get; }

        public Size PictureSize { get; private set; }

        public Size PreviewSize { get; private set; }

        public int Rotation { get; private set; }

        public Android.Graphics.ImageFormatType PictureFormat { get; set; }

        public int JpegQuality { get; set; }

        public string FocusMode { get; set; }

        public void SetPictureSize(int width, int height)
        {
            PictureSize = new Size(width, height);
        }

        public void SetPreviewSize(int width, int height)
        {
            PreviewSize = new Size(width, height);
        }

        public void SetRotation(int rotation)
        {
            Rotation = rotation;
        }

        internal Parameters Copy()
        {
            return (Parameters)MemberwiseClone();
        }
    }
}
