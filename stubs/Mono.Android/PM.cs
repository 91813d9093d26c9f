// Stand-in for Android: the manifest values that the activity attribute names.
namespace Android.Content.PM;

public enum ScreenOrientation
{
    SensorPortrait = 7
}

[System.Flags]
public enum ConfigChanges
{
    KeyboardHidden = 32,
    Orientation = 128
}
