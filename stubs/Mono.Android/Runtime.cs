// Stand-in for Android: the Mono.Android runtime attribute that the activity names.
namespace Android.Runtime;

public sealed class GeneratedEnumAttribute : System.Attribute
{
}
