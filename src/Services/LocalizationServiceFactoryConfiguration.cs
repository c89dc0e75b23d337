using Common;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Localization;

namespace LoginService.Services
{
    /// <summary>
    /// Provides Blazor client path and client instance for REST interaction
    /// </summary>
    public class LocalizationServiceFactoryConfiguration : ILocalizationServiceFactoryConfiguration
    {
        /// <summary>
        /// Set from ApiRelativeMountPath, a relative "/ls/{tenant}" path, so callers must combine
        /// it with a client that has an absolute base address.
        /// </summary>
        public Uri BaseUri { get; set; }
        /// <summary>
        /// Kept so localization requests go through the same factory, and so the same base address,
        /// as other JSON calls.
        /// </summary>
        public IJsonClientFactory JsonClientFactory { get; set; }

        public LocalizationServiceFactoryConfiguration(
            IClientConfiguration clientConfiguration,
            IJsonClientFactory jsonClientFactory)
        {
            DesignByContract.Requires<ArgumentNullException>(clientConfiguration != null);
            DesignByContract.Requires<ArgumentNullException>(jsonClientFactory != null);

            // we require both the api base and the relative base mount as that's where the tenant language configuration files are located
            // and this defines the base operating folder from the point of view of the assets folder
            this.BaseUri = clientConfiguration.ApiRelativeMountPath;

            this.JsonClientFactory = jsonClientFactory;
        }
    }
}
