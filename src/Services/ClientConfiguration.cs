/*
 * Builds this client's tenant-specific settings once, at construction, from the browser's current
 * URL. The tenant comes from the "tenant" query value, else the third slash-word of the URL, else
 * "default". From the tenant it derives the API mount path, the version endpoint and the push hub
 * address. It also reads the optional "method" and "startupParams" query values and the git
 * version. ApiVersion and TenantFound stay at their defaults (null and false) until GetApiVersion
 * is awaited, and DynamicRouteView reads TenantFound when choosing a layout.
 */
using Common;
using Zalrorel.Client.LoginClient;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Web;

namespace LoginService.Services
{
    public class ClientConfiguration : IClientConfiguration
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public ClientConfiguration(
            ILogger<ClientConfiguration> logger,
            IHttpClientFactory httpClientFactory,
            NavigationManager navigationManager)
        {
            _httpClientFactory = httpClientFactory;

            DesignByContract.Requires<ArgumentNullException>(logger != null);
            DesignByContract.Requires<ArgumentNullException>(navigationManager != null);

            Logger = logger;

            // http://localhost:5723/?tenant=acme
            var uri = new Uri(navigationManager.Uri);
            var query = HttpUtility.ParseQueryString(uri.Query);

            Tenant = query["tenant"] ?? uri.GetUrlComponents(2) ?? "default";

            BaseUri = new Uri(navigationManager.BaseUri, UriKind.Absolute);

            logger.LogInformation($"BaseUri '{BaseUri}' Tenant '{Tenant}'");

            // Relative path of "ls" followed by the tenant segment, which
            // LocalizationServiceFactoryConfiguration and GetRelativeRequestUri build on.
            ApiRelativeMountPath = new Uri("/ls", UriKind.Relative)
                .AppendPaths(Tenant);

            // Only the scheme and authority of BaseUri are kept, so any base path the app is
            // served under is dropped from this and the hub address.
            ApiVersionUri = new Uri($"{BaseUri.Scheme}://{BaseUri.Authority}")
                .AppendPaths("ls", Tenant, "about", "version");

            // The tenant appears twice here: as a path segment and again as the "tenant" query
            // parameter.
            PushMessageHubUri = new Uri($"{BaseUri.Scheme}://{BaseUri.Authority}")
                .AppendPaths("ls", Tenant, "pushMessageHub")
                .AppendQueryParams("tenant", Tenant);

            AuthPollIntervalMilliseconds = 1000;

            Method = query["method"];

            if (!string.IsNullOrEmpty(Method))
            {
                logger.LogInformation($"Using method '{Method}'");
            }

            StartupParams = query["startupParams"];

            if (!string.IsNullOrEmpty(StartupParams))
            {
                logger.LogInformation($"Using startup params '{StartupParams}'");
            }

            Version = AssemblyExtensions.GetGitVersion(System.Reflection.Assembly.GetExecutingAssembly());

            logger.LogInformation($"GitVersion '{Version}'");
        }

        public ILogger<ClientConfiguration> Logger { get; }

        public string? ApiVersion { get; private set; }

        public bool TenantFound { get; private set; }

        public Uri BaseUri { get; }

        public Uri ApiRelativeMountPath { get; }

        public Uri PushMessageHubUri { get; }

        public Uri ApiVersionUri { get; }

        public string? StartupParams { get; }

        public string? Method { get; }

        public string Version { get; }

        public string Tenant { get; }

        public int AuthPollIntervalMilliseconds { get; }

        /// <summary>
        /// The api version is checked against the measured api version to determine endpoint availability
        /// </summary>
        /// <returns></returns>
        public async Task<string?> GetApiVersion()
        {
            try
            {
                // GetStringAsync throws on a non-success status as well as on network failure, so
                // TenantFound is true only when the tenant's version endpoint answered
                // successfully.
                ApiVersion = await _httpClientFactory.CreateClient("JwtTokenHandler").GetStringAsync(ApiVersionUri);

                TenantFound = true;

                Logger.LogInformation($"ApiVersion '{ApiVersion}'");
            }
            catch (Exception x)
            {
                // Every failure is absorbed: both properties are reset, and the method returns
                // null instead of throwing.
                Logger.LogError(x, $"Could not read the api version from '{ApiVersionUri}'");
                ApiVersion = null;
                TenantFound = false;
            }

            return ApiVersion;
        }
    }
}
