/*
 * Exercises the login client library against the test context's fake backend, browser interop and
 * navigation: posting auth models, handing FIDO challenges to the browser, loading localized
 * texts, reading configuration from the address, probing the API version, retrying the push hub
 * and routing by auth state. Each test sets up what the backend or browser will return, resolves
 * the real service from the container, and then checks both the returned value and what was sent,
 * stored or navigated.
 */
using System.Net;
using System.Net.Sockets;
using Bunit;
using LoginService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;
using Zalrorel.Client.LoginClient.Localization;

namespace LoginService.Tests;

public class ClientLibraryTests : AppTestContext
{
    /// <summary>
    /// Resolves from the test context's container, so each test uses the app's own registrations;
    /// GetRequiredService throws if the type is not registered.
    /// </summary>
    T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    [Fact]
    public async Task AuthService_posts_the_model_to_the_tenants_auth_endpoint_and_returns_the_answer()
    {
        // The queued answer is what the fake backend returns for the next auth post; the test
        // checks that the service hands it back as received and records the request it sent.
        Backend.AuthAnswers.Enqueue(new AuthResponse { SelectedMethodAndPath = "pwd", AuthState = AuthState.Failure, Message = new UserMessage { Message = "locked", IncidentId = "42" } });

        var answer = await Get<IAuthService>().AuthAsync(new AuthResponse
        {
            SelectedMethodAndPath = "pwd",
            ChallengeAttributes = [new AuthAttribute { Name = "attr-pwd-username", Value = "anna", Persisted = true }]
        });

        Assert.Equal(AuthState.Failure, answer.AuthState);
        Assert.Equal("42", answer.Message!.IncidentId);
        // Assert.Single also proves that one AuthAsync call makes exactly one post.
        var sent = Assert.Single(Backend.AuthRequests);
        Assert.Equal("anna", sent.ChallengeAttributes!.Single().Value);
        Assert.True(sent.ChallengeAttributes!.Single().Persisted);
    }

    [Fact]
    public async Task AuthService_hands_each_FIDO_challenge_to_the_browser_and_keeps_its_answer()
    {
        // Each setup matches only its exact argument, so the test proves that login and
        // attestation challenges reach different browser functions, each with its own options.
        JSInterop.Setup<string>("handleFidoLogin", "login-options").SetResult("login-credential");
        JSInterop.Setup<string>("handleFidoAttestation", "create-options").SetResult("new-credential");
        var service = Get<IAuthService>();

        var login = new AuthResponse { FidoLoginChallenge = "login-options" };
        var attestation = new AuthResponse { FidoAttestationChallenge = "create-options" };
        var plain = new AuthResponse();

        Assert.True(await service.HandleFidoCommands(login));
        Assert.Equal("login-credential", login.FidoAnswer);
        Assert.True(await service.HandleFidoCommands(attestation));
        Assert.Equal("new-credential", attestation.FidoAnswer);
        // With neither challenge set, the call reports false and leaves FidoAnswer null.
        Assert.False(await service.HandleFidoCommands(plain));
        Assert.Null(plain.FidoAnswer);
    }

    [Fact]
    public async Task Localization_loads_the_stored_locale_once_and_looks_texts_up_by_method_and_attribute()
    {
        // With no locale stored, the expected texts are the Swedish ones.
        var factory = Get<LocalizationServiceFactory>();
        var texts = await factory.GetLocalizationService();
        // The expected texts are the same as those for plain pwd in other tests, so the part after
        // the slash does not change the lookup.
        var pwd = new AuthMethod("pwd/second");

        // Assert.Same proves that the second call returns the cached instance instead of loading
        // again.
        Assert.Same(texts, await factory.GetLocalizationService());
        Assert.Equal("Lösenord", texts.GetMethodTitle(pwd));
        Assert.Equal("Tillbaka", texts.GetMethodBackButton(pwd));
        Assert.Equal("password", texts.GetAttributeInputType(pwd, new AuthAttribute { Name = "attr-pwd-password" }));
        Assert.Equal("Användarnamn", texts.GetAttributeName(pwd, new AuthAttribute { Name = "attr-pwd-username" }));
        Assert.Equal("Fel lösenord", texts.GetLocalizedAuthMethodMessage(pwd, "wrong"));
        // An unknown message key comes back as the key itself, a null key becomes an empty string,
        // and a method without cancel text gives an empty string instead of throwing; GetString
        // returns the caller's fallback for a missing key.
        Assert.Equal("unknown-message", texts.GetLocalizedAuthMethodMessage(pwd, "unknown-message"));
        Assert.Equal(string.Empty, texts.GetLocalizedAuthMethodMessage(pwd, null));
        Assert.Equal(string.Empty, texts.GetMethodCancelButton(new AuthMethod("bankid")));
        Assert.Equal("fallback", texts.GetString("missing", "fallback"));
    }

    [Fact]
    public async Task Localization_reads_the_locale_from_local_storage_and_survives_a_missing_file()
    {
        // Seeds browser local storage under the key from which the factory reads the chosen
        // locale.
        Stored("logon-service-current-locale", "en");
        Assert.Equal("Password", (await Get<LocalizationServiceFactory>().GetLocalizationService()).GetMethodTitle(new AuthMethod("pwd")));

        // A new factory is built because the container's instance has already cached the English
        // texts; removing the file makes its fetch fail.
        Backend.Files.Remove("/ls/acme/assets/localization/en.json");
        var missing = await new LocalizationServiceFactory(Get<ILocalizationServiceFactoryConfiguration>(), Get<Blazored.LocalStorage.ILocalStorageService>()).GetLocalizationService();
        // A failed load still yields a usable service whose lookups return the fallback or an
        // empty string.
        Assert.Equal("Loading...", missing.GetString("auth-loading-message", "Loading..."));
        Assert.Equal(string.Empty, missing.GetMethodTitle(new AuthMethod("pwd")));
    }

    [Fact]
    public void ClientConfiguration_takes_tenant_method_and_startup_params_from_the_address()
    {
        // startupParams is URL-encoded in the address and is expected back decoded.
        Navigation.NavigateTo("/?tenant=acme&method=bankid&startupParams=https%3A%2F%2Fsp.example%2Freturn");
        var configuration = Get<IClientConfiguration>();

        Assert.Equal("acme", configuration.Tenant);
        Assert.Equal("bankid", configuration.Method);
        Assert.Equal("https://sp.example/return", configuration.StartupParams);
        // The API is mounted under /ls/{tenant}, while the push hub URI is absolute on the
        // navigation base and repeats the tenant as a query value.
        Assert.Equal("/ls/acme", configuration.ApiRelativeMountPath.ToString());
        Assert.Equal("http://localhost/ls/acme/pushMessageHub?tenant=acme", configuration.PushMessageHubUri.ToString());
        // The argument's trailing slash is dropped and the path is appended to the mount path, so
        // "/assets/images/qr.svg/" becomes "/ls/acme/assets/images/qr.svg".
        Assert.Equal("/ls/acme/assets/images/qr.svg", Get<IClientConfiguration>().GetRelativeRequestUri("/assets/images/qr.svg/").ToString());
    }

    [Fact]
    public async Task GetApiVersion_finds_the_tenant_only_when_the_version_is_served()
    {
        var configuration = Get<IClientConfiguration>();

        Assert.Equal("2.1", await configuration.GetApiVersion());
        Assert.True(configuration.TenantFound);

        // Once the file is removed, the next probe returns null and resets both TenantFound and
        // ApiVersion, so these flags follow the latest probe rather than the first.
        Backend.Files.Remove("/ls/acme/about/version");
        Assert.Null(await configuration.GetApiVersion());
        Assert.False(configuration.TenantFound);
        Assert.Null(configuration.ApiVersion);
    }

    [Fact]
    public void PushMessageService_retries_a_hub_that_fails_to_start_once()
    {
        // Port 0 lets the OS pick a free loopback port, which is read back below to build the hub
        // address.
        var hub = new TcpListener(IPAddress.Loopback, 0);
        hub.Start();
        var attempts = 0;
        // A minimal HTTP server that reads one request per connection, counts it and answers 500,
        // so every hub start attempt fails.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await hub.AcceptTcpClientAsync();
                await client.GetStream().ReadAsync(new byte[4096]);
                attempts++;
                await client.GetStream().WriteAsync("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
            }
        });
        // A custom NavigationManager points ClientConfiguration's base at the listener, so the
        // push hub URI targets it.
        var address = new Address($"http://127.0.0.1:{((IPEndPoint)hub.LocalEndpoint).Port}/");

        var service = new PushMessageService(NullLogger<PushMessageService>.Instance, new ClientConfiguration(NullLogger<ClientConfiguration>.Instance, Get<IHttpClientFactory>(), address));

        // Waits for the first start and one retry; afterwards the service still reports that it is
        // not connected.
        Eventually(() => attempts == 2);
        Assert.False(service.IsConnected);
        hub.Stop();
    }

    class Address : NavigationManager
    {
        /// <summary>
        /// Initialize needs both a base URI and a current URI; the current one carries the tenant
        /// query.
        /// </summary>
        public Address(string baseUri) => Initialize(baseUri, baseUri + "?tenant=acme");
    }

    /// <summary>
    /// Handled states navigate: Success goes to /user, Failure to /error, and the method list and
    /// error plugin go to the root; Started and Ok return false and leave the address unchanged.
    /// </summary>
    [Theory]
    [InlineData(AuthState.Success, true, "http://localhost/user")]
    [InlineData(AuthState.Failure, true, "http://localhost/error")]
    [InlineData(AuthState.AuthMethodList, true, "http://localhost/")]
    [InlineData(AuthState.ErrorPlugin, true, "http://localhost/")]
    [InlineData(AuthState.Started, false, "http://localhost/?tenant=acme")]
    [InlineData(AuthState.Ok, false, "http://localhost/?tenant=acme")]
    public void AuthRouterService_routes_by_auth_state(AuthState state, bool handled, string address)
    {
        Assert.Equal(handled, Get<IAuthRouterService>().HandleAuthState(state));
        Assert.Equal(address, Get<NavigationManager>().Uri);
    }
}
