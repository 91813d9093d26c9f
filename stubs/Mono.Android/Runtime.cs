// Stand-in for Android: the Mono.Android runtime types that the activity names. No Java VM runs
// here, so a Java object is a plain .NET object.
namespace Android.Runtime;

public interface IJavaObject
{
}

public sealed class GeneratedEnumAttribute : System.Attribute
{
}
