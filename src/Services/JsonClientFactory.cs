/*
 * Each call produces a new JsonClient over a "JwtTokenHandler" named HttpClient, with its base
 * address set to the app base URI plus "ls".
 */
using Common;
using Zalrorel.Client.LoginClient;
using Microsoft.AspNetCore.Components;

namespace LoginService.Services
{
    public class JsonClientFactory : IJsonClientFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly NavigationManager _navigationManager;

        public JsonClientFactory(IHttpClientFactory httpClientFactory, NavigationManager navigationManager)
        {
            DesignByContract.Requires<ArgumentNullException>(httpClientFactory != null);
            DesignByContract.Requires<ArgumentNullException>(navigationManager != null);

            _httpClientFactory = httpClientFactory;
            _navigationManager = navigationManager;
        }

        public IJsonClient CreateClient()
        {
            var httpClient = _httpClientFactory.CreateClient("JwtTokenHandler");

            // Unlike the version and hub addresses, this keeps the app's base path and adds no
            // tenant segment.
            var baseUri = new Uri(_navigationManager.BaseUri, UriKind.Absolute).AppendPaths("ls");

            // The base address is set on every newly created client, so clients from the factory
            // never share it.
            httpClient.BaseAddress = baseUri;

            return new JsonClient(httpClient);
        }
    }
}
