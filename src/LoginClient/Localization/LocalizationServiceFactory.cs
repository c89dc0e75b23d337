/*
 * Builds the one localization service the app shares. The first request reads the locale from
 * browser storage, fetches assets/localization/{locale}.json under the base URI and wraps its
 * key-to-text table. The pending task is cached, so later and concurrent callers await the same
 * load. A failed fetch still yields a service, with an empty table.
 */
using Blazored.LocalStorage;
using Common;

namespace Zalrorel.Client.LoginClient.Localization
{
    public interface ILocalizationServiceFactoryConfiguration
    {
        Uri BaseUri { get; }

        IJsonClientFactory JsonClientFactory { get; }
    }

    /// <summary>
    /// Loads the tenant's language file for the stored locale once, and hands the same service to
    /// every caller.
    /// </summary>
    public class LocalizationServiceFactory
    {
        private readonly ILocalizationServiceFactoryConfiguration _configuration;
        private readonly ILocalStorageService _localStore;
        /// <summary>
        /// Null until the first GetLocalizationService call, then the same task for the factory's
        /// lifetime, so a locale stored later is not picked up.
        /// </summary>
        private Task<ILocalizationService>? _service;

        public LocalizationServiceFactory(ILocalizationServiceFactoryConfiguration configuration, ILocalStorageService localStore)
        {
            DesignByContract.Requires<ArgumentNullException>(configuration != null);
            DesignByContract.Requires<ArgumentNullException>(localStore != null);

            _configuration = configuration;
            _localStore = localStore;
        }

        public Task<ILocalizationService> GetLocalizationService() => _service ??= LoadAsync();

        private async Task<ILocalizationService> LoadAsync()
        {
            // With nothing stored, the file fetched is default.json; a stored en fetches
            // assets/localization/en.json.
            var locale = await _localStore.GetItemAsStringAsync("logon-service-current-locale") ?? "default";
            var uri = _configuration.BaseUri.AppendPaths("assets", "localization", $"{locale}.json");

            try
            {
                var texts = await _configuration.JsonClientFactory.CreateClient().GetAsync<Dictionary<string, string>>(uri);
                return new LocalizationService(texts ?? new());
            }
            catch (Exception)
            {
                // A missing or broken language file leaves every text to its fallback.
                return new LocalizationService(new());
            }
        }
    }
}
