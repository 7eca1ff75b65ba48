namespace ESFramework
{
    /// <summary>
    /// Hidden strings of the code are left as they are written: Decode returns its argument unchanged.
    /// </summary>
    internal static class StringDecoder
    {
        public static string Decode(string text)
        {
            return text;
        }
    }
}
