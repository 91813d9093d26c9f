// Stand-in for Android: the Java peer interface that the activity names. No Java VM runs here.
namespace Java.Interop;

public interface IJavaPeerable
{
}
