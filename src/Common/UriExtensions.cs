namespace Common
{
    public static class UriExtensions
    {
        /// <summary>
        /// Appends each path as an escaped segment, keeping the URI absolute or relative as it was.
        /// </summary>
        public static Uri AppendPaths(this Uri uri, params string[] paths)
        {
            var text = uri.OriginalString.TrimEnd('/');

            foreach (var path in paths)
            {
                text += "/" + Uri.EscapeDataString(path.Trim('/'));
            }

            return new Uri(text, uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
        }

        public static Uri AppendQueryParams(this Uri uri, string name, string value)
        {
            var separator = uri.OriginalString.Contains('?') ? "&" : "?";

            return new Uri($"{uri.OriginalString}{separator}{Uri.EscapeDataString(name)}={Uri.EscapeDataString(value)}",
                uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
        }

        /// <summary>
        /// The path of an absolute URI, or the text of a relative one.
        /// </summary>
        public static string ToAbsolutePath(this Uri uri)
        {
            return uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
        }
    }
}
