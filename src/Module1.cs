/// <summary>
/// The code's own string-hiding call. It hands its text back as it is: nothing here decodes it.
/// </summary>
public static class Module1
{
    public static string SERT(string text, int key) => text;
}

namespace Obsalin
{
    /// <summary>The code's other string-hiding call; it too hands its text back as it is.</summary>
    public static class JNokaa
    {
        public static string ESRT(string text) => text;
    }
}
