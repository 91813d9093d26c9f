// Stand-in for Android: an Intent that carries string extras.
namespace Android.Content;

public class Intent
{
    /// <summary>
    /// Only string extras are kept, unlike Android's Intent.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();

    public Intent PutExtra(string name, string value)
    {
        extras[name] = value;
        return this;
    }

    public string GetStringExtra(string name)
    {
        return extras.TryGetValue(name, out string value) ? value : null;
    }
}
