/*
 * URL helpers: one picks a lower-cased path word by position, and the other turns a
 * slash-separated path into a URI under the tenant mount path.
 */
using Common;
using Zalrorel.Client.LoginClient;

namespace LoginService.Services
{
    public static class ClientConfigurationExtensions
    {
        public static string? GetUrlComponents(this Uri url, int index)
        {
            if (url == null)
            {
                return null;
            }

            // Each match is a slash followed by letters, digits or underscores, so the host name
            // counts as index 0 and a port such as ":5723" is skipped.
            var regEx = new System.Text.RegularExpressions.Regex(@"\/(\w+)");

            if (!regEx.IsMatch(url.AbsoluteUri))
            {
                return null;
            }

            var parameters = regEx.Matches(url.AbsoluteUri)
                .Select(g => g.Groups[1].Value.ToLowerInvariant())
                .ToArray();

            if (index >= parameters.Length)
            {
                return null;
            }

            return parameters[index];
        }

        public static Uri GetRelativeRequestUri(this IClientConfiguration configuration, string path)
        {
            // Leading and trailing slashes are trimmed, so "/a/b/" becomes segments a and b.
            var pathParams = path.Trim('/').Split('/');

            return configuration.ApiRelativeMountPath.AppendPaths(pathParams);
        }
    }
}
