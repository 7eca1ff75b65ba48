namespace ESFramework
{
    /// <summary>
    /// Hidden strings of the code are left as they are written: bq returns its argument unchanged.
    /// </summary>
    internal static class StringDecoder
    {
        public static string bq(string text)
        {
            return text;
        }
    }
}
