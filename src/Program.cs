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
    /// Only transient HTTP failures are retried (network errors, 5xx and 408), three times with no
    /// delay, so one call makes at most four attempts.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .RetryAsync(3);
    }

    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");

        // The retry policy applies only to clients created under this name, not to other
        // HttpClient instances.
        builder.Services
            .AddHttpClient("JwtTokenHandler", httpClient => { })
            .AddPolicyHandler(GetRetryPolicy());

        builder.Services.AddSingleton<IPushMessageService, PushMessageService>();
        builder.Services.AddSingleton<IClientConfiguration, ClientConfiguration>();
        builder.Services.AddSingleton<IJsonClientFactory, JsonClientFactory>();

        // Scoped services live for the whole session in WebAssembly, so in practice they behave
        // like singletons per browser tab.
        builder.Services.AddScoped<IAuthRouterService, AuthRouterService>();
        builder.Services.AddScoped<IFido2AuthenticationHandler, JsFidoAuthenticationHandler>();
        builder.Services.AddScoped<IAuthService, AuthService>();
        builder.Services.AddScoped<IAuthServiceConfiguration, AuthServiceConfiguration>();
        
        builder.Services.AddScoped<LocalizationServiceFactory>();
        builder.Services.AddScoped<ILocalizationServiceFactoryConfiguration, LocalizationServiceFactoryConfiguration>();
        builder.Services.AddBlazoredToast();
        builder.Services.AddBlazoredLocalStorage();
        await builder.Build().RunAsync();
    }
    
}
