namespace Intel.DSA.CommonCore.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the text without its carriage returns and line feeds.
        /// </summary>
        public static string RemoveNewLines(this string value)
        {
            return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// Returns the text cut to at most maxLength characters.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
