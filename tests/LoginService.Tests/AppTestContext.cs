/*
 * Base for component tests that run the app's own service setup under bUnit. HTTP to the login
 * service is answered by FakeBackend, and push messages are raised by FakePushMessages. The
 * constructor registers the app's services, swaps in the fakes and navigates to the acme tenant.
 * Tests then stub storage reads and inspect the recorded JavaScript calls.
 */
using System.Net;
using System.Net.Http.Json;
using Bunit;
using Bunit.TestDoubles;
using LoginService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;

namespace LoginService.Tests;

/// <summary>
/// The app's own services as Program joins them, at http://localhost/?tenant=acme, with only the
/// login service faked behind the app's HttpClient, and the push hub behind IPushMessageService.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    /// <summary>
    /// Files are keyed by request path without the query. The acme locale files there feed the
    /// localization factory.
    /// </summary>
    protected FakeBackend Backend { get; } = new();

    protected FakePushMessages PushMessages { get; } = new();

    protected BunitNavigationManager Navigation => Services.GetRequiredService<BunitNavigationManager>();

    protected AppTestContext()
    {
        // In loose mode, JavaScript calls with no setup return default values instead of failing
        // the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Program.ConfigureServices(Services);
        // Added after Program.ConfigureServices, so the named client's primary handler is the
        // fake. Likewise, the push service registered last is the one that gets resolved.
        Services.AddHttpClient("JwtTokenHandler").ConfigurePrimaryHttpMessageHandler(() => Backend);
        Services.AddSingleton<IPushMessageService>(PushMessages);
        // Every test starts at /?tenant=acme, matching the /ls/acme paths that FakeBackend
        // answers.
        Navigation.NavigateTo("/?tenant=acme");
    }

    protected Task<string?> FindTenant() => Services.GetRequiredService<IClientConfiguration>().GetApiVersion();

    /// <summary>
    /// Makes localStorage.getItem for this key return the value, for example
    /// logon-service-current-locale.
    /// </summary>
    protected void Stored(string key, string value) => JSInterop.Setup<string>("localStorage.getItem", key).SetResult(value);

    /// <summary>
    /// Returns each recorded call with this identifier as its argument array, in call order.
    /// </summary>
    protected IEnumerable<object?[]> Calls(string identifier) =>
        JSInterop.Invocations.Where(i => i.Identifier == identifier).Select(i => i.Arguments.ToArray());

    /// <summary>
    /// Navigation, storage and the hub render nothing, so waits on them look at them directly.
    /// </summary>
    protected static void Eventually(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
}

/// <summary>
/// The login service: files by path, and the auth endpoint answering from a queue whose last
/// answer repeats.
/// </summary>
public class FakeBackend : HttpMessageHandler
{
    public Dictionary<string, string> Files { get; } = new()
    {
        ["/ls/acme/about/version"] = "2.1",
        ["/ls/acme/methods"] = """["pwd", "bankid"]""",
        ["/ls/acme/assets/localization/default.json"] = """
            {
              "method-list-title": "Välj", "method-pwd-title": "Lösenord", "method-bankid-title": "BankID",
              "method-pwd-back": "Tillbaka", "method-pwd-submit": "Logga in", "method-pwd-cancel": "Avbryt",
              "method-bankid-submit": "Starta", "method-fido2-submit": "Fortsätt",
              "attr-pwd-username-type": "text", "attr-pwd-username-name": "Användarnamn",
              "attr-pwd-password-type": "password", "attr-bankid-qr-type": "image",
              "method-pwd-message-wrong": "Fel lösenord", "method-pwd-message-empty": "Fyll i",
              "method-bankid-message-signing": "Signerar", "error-page-incident": "Ärende",
              "footer-link1-text": "Kakor", "footer-link1-src": "/cookies", "footer-link2-text": "Halv",
              "footer-column3-header": "Kundtjänst", "footer-column3-row2-text": "Ring oss",
              "header-select-language": "Välj språk"
            }
            """,
        ["/ls/acme/assets/localization/en.json"] = """{ "method-pwd-title": "Password" }""",
    };

    public List<AuthResponse> AuthRequests { get; } = new();

    public Queue<AuthResponse> AuthAnswers { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Without this yield, each reply would complete synchronously, unlike a network call.
        await Task.Yield(); // an answer comes later, as over the network
        var path = request.RequestUri!.AbsolutePath;
        if (request.Method == HttpMethod.Post && path == "/ls/acme/auth")
        {
            // Each posted model is recorded before the answer goes out, so a test can check what
            // the app sent.
            AuthRequests.Add((await request.Content!.ReadFromJsonAsync<AuthResponse>(cancellationToken))!);
            // With answers A and B queued, posts get A, then B, then B again. An empty queue makes
            // Peek throw InvalidOperationException.
            var answer = AuthAnswers.Count > 1 ? AuthAnswers.Dequeue() : AuthAnswers.Peek();
            return new HttpResponseMessage { Content = JsonContent.Create(answer) };
        }
        // Any other request, GET or POST, is answered from Files by exact path, or else with a
        // 404.
        return Files.TryGetValue(path, out var body)
            ? new HttpResponseMessage { Content = new StringContent(body) }
            : new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}

public class FakePushMessages : IPushMessageService
{
    public bool IsConnected => true;

    public event Action<OnPushMessageReceived>? OnPushMessageReceived;

    /// <summary>
    /// Raises the event synchronously on the caller's thread, with a message that has no Source.
    /// </summary>
    public void Push(string message) => OnPushMessageReceived?.Invoke(new OnPushMessageReceived { PushMessage = new PushMessage { Message = message } });

    /// <summary>
    /// Lets a test wait until a component has subscribed before it pushes.
    /// </summary>
    public bool HasSubscribers => OnPushMessageReceived != null;
}
