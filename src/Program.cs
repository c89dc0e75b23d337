/*
 * Entry point of the Blazor WebAssembly client. Main creates the host builder, mounts App on the
 * #app element, has ConfigureServices fill the service collection, then builds and runs the host.
 * ConfigureServices must run before Build, because the container is fixed once it is built.
 */
using Blazored.LocalStorage;
using Blazored.Toast;
using LoginService.Services;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;
using Zalrorel.Client.LoginClient.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;

namespace LoginService;

public class Program
{
    /// <summary>
    /// The policy retries up to three more times, for at most four attempts, with no delay between
    /// them. It applies when a request throws HttpRequestException or returns a 5xx or 408 status.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .RetryAsync(3);
    }

    /// <summary>
    /// The app's services, as Main registers them.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services)
    {
        // This named client has an empty setup delegate. The retry policy wraps every request sent
        // by clients created under this name.
        services
            .AddHttpClient("JwtTokenHandler", httpClient => { })
            .AddPolicyHandler(GetRetryPolicy());

        services.AddSingleton<IPushMessageService, PushMessageService>();
        services.AddSingleton<IClientConfiguration, ClientConfiguration>();
        services.AddSingleton<IJsonClientFactory, JsonClientFactory>();

        // In WebAssembly a scope lasts as long as the app, so these scoped services act much like
        // singletons.
        services.AddScoped<IAuthRouterService, AuthRouterService>();
        services.AddScoped<IFido2AuthenticationHandler, JsFidoAuthenticationHandler>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IAuthServiceConfiguration, AuthServiceConfiguration>();
        
        services.AddScoped<LocalizationServiceFactory>();
        services.AddScoped<ILocalizationServiceFactoryConfiguration, LocalizationServiceFactoryConfiguration>();
        services.AddBlazoredToast();
        services.AddBlazoredLocalStorage();
    }

    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");

        ConfigureServices(builder.Services);
        await builder.Build().RunAsync();
    }
    
}
