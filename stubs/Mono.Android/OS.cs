// Stand-in for Android: the saved state handed to OnCreate. Nothing is saved here.
namespace Android.OS;

public class Bundle
{
}
