/*
 * A thin JSON layer over one HttpClient, reached through IJsonClientFactory. GET deserializes a
 * body, and POST serializes a request and deserializes the reply.
 */
namespace Zalrorel.Client.LoginClient
{
    public interface IJsonClientFactory
    {
        IJsonClient CreateClient();
    }

    public interface IJsonClient
    {
        Task<T> GetAsync<T>(Uri uri);

        Task<TResponse> PostAsync<TRequest, TResponse>(Uri uri, TRequest request);
    }

    /// <summary>
    /// JSON requests through one HttpClient; an unsuccessful status throws HttpRequestException.
    /// </summary>
    public class JsonClient : IJsonClient
    {
        private readonly HttpClient _httpClient;

        public JsonClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<T> GetAsync<T>(Uri uri)
        {
            return await _httpClient.GetFromJsonAsync<T>(uri);
        }

        public async Task<TResponse> PostAsync<TRequest, TResponse>(Uri uri, TRequest request)
        {
            var response = await _httpClient.PostAsJsonAsync(uri, request);
            // A non-success status throws HttpRequestException before the body is read, so an
            // error body is never parsed as TResponse.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<TResponse>();
        }
    }
}
