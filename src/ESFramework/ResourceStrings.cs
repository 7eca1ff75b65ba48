namespace ESFramework
{
    /// <summary>
    /// Hidden strings of the code are left as they are written: Lookup returns its argument unchanged.
    /// </summary>
    internal static class ResourceStrings
    {
        public static string Lookup(string text)
        {
            return text;
        }
    }
}
