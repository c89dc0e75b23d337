/*
 * Renders the app's pages and shared components with bUnit against the fake backend, checking what
 * each one sends, shows, stores and where it navigates. Tests queue backend answers in the order
 * the page will request them, render the component, and then wait with WaitForAssertion or
 * Eventually, because the components load data and navigate after their first render. The tenant
 * is found first where the header, footer or layout depends on it.
 */
using Bunit;
using LoginService.Pages;
using LoginService.Services;
using LoginService.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Zalrorel.Client.LoginClient.Localization;
using Zalrorel.Client.LoginClient.Authentication;

namespace LoginService.Tests;

public class PageTests : AppTestContext
{
    /// <summary>
    /// Builds a backend answer for a method; the default Ok state keeps the page on its form, and
    /// the attributes become the challenge inputs.
    /// </summary>
    static AuthResponse Answer(string method, AuthState state = AuthState.Ok, params AuthAttribute[] attributes) =>
        new() { SelectedMethodAndPath = method, AuthState = state, ChallengeAttributes = attributes.ToList() };

    static AuthAttribute Attribute(string name, string? value = null) => new() { Name = name, Value = value };

    /// <summary>
    /// The auth page posts once on load, so the first queued answer in each test is used up here;
    /// the wait ensures its attributes are in place before callers look for inputs and buttons.
    /// </summary>
    IRenderedComponent<Auth> RenderAuth(string method)
    {
        // As in the app, the header has loaded the texts before the page starts.
        Task.Run(() => Services.GetRequiredService<LocalizationServiceFactory>().GetLocalizationService()).Wait();
        var cut = Render<Auth>(p => p.Add(a => a.SelectedMethodAndPath, method));
        cut.WaitForState(() => cut.Instance.AuthModel?.ChallengeAttributes != null);
        return cut;
    }

    [Fact]
    public void Auth_submits_what_the_user_typed_shows_the_servers_messages_and_follows_success()
    {
        // Answers in request order: the initial form, then a rejection carrying a message and a
        // field validation error, then success.
        Backend.AuthAnswers.Enqueue(Answer("pwd", AuthState.Ok, Attribute("attr-pwd-username"), Attribute("attr-pwd-password")));
        var wrong = Answer("pwd", AuthState.Ok, Attribute("attr-pwd-username", "anna"), new AuthAttribute { Name = "attr-pwd-password", ValidationError = "empty" });
        wrong.Message = new UserMessage { MessageType = UserMessageType.Error, Message = "wrong" };
        Backend.AuthAnswers.Enqueue(wrong);
        Backend.AuthAnswers.Enqueue(Answer("pwd", AuthState.Success));

        var cut = RenderAuth("pwd");
        // On load, focus goes to the first challenge attribute, passed by element id.
        Assert.Equal("attr-pwd-username", Calls("blazorFocusElement").Last()[0]);
        cut.Find("#attr-pwd-username").Input("anna");
        cut.Find("[id='auth.submitButton']").Click();

        // The message key "wrong" and the validation key "empty" are shown through the localized
        // texts; the second p.error is read, which matches the password, the second attribute.
        cut.WaitForAssertion(() => Assert.Equal("Fel lösenord", cut.Find(".user-message-error").TextContent));
        Assert.Equal("Fyll i", cut.FindAll("p.error")[1].TextContent);
        // Request 0 is the initial load, so index 1 is the submit that carries the typed username.
        Assert.Equal("anna", Backend.AuthRequests[1].ChallengeAttributes![0].Value);
        // The method is saved in local storage as the last login method.
        Eventually(() => Calls("localStorage.setItem").Any(args => Equals(args[0], "last-login-method") && Equals(args[1], "pwd")));

        // Waits until the button is enabled again before the second submit, which receives the
        // Success answer and leads to /user.
        cut.WaitForAssertion(() => Assert.False(cut.Find("[id='auth.submitButton']").HasAttribute("disabled")));
        cut.Find("[id='auth.submitButton']").Click();
        Eventually(() => Navigation.Uri == "http://localhost/user");
    }

    [Fact]
    public void Auth_polls_while_the_server_asks_and_stops_when_it_ends()
    {
        // The same polling answer is queued twice, so requests go: load, submit, poll, poll; the
        // second poll receives Success, which makes four in all.
        Backend.AuthAnswers.Enqueue(Answer("bankid", AuthState.Ok, Attribute("attr-bankid-pnr")));
        var polling = Answer("bankid", AuthState.Started, Attribute("attr-bankid-pnr", "1990"), Attribute("attr-bankid-qr", "assets/images/qr.svg"));
        polling.PollServer = true;
        Backend.AuthAnswers.Enqueue(polling);
        Backend.AuthAnswers.Enqueue(polling);
        Backend.AuthAnswers.Enqueue(Answer("bankid", AuthState.Success));

        var cut = RenderAuth("bankid");
        cut.Find("[id='auth.submitButton']").Click();

        // The relative QR path is served under the tenant mount path.
        Assert.Equal("/ls/acme/assets/images/qr.svg", cut.WaitForElement("img").GetAttribute("src"));
        Assert.True(cut.Instance.InProgress);
        Eventually(() => Navigation.Uri == "http://localhost/user");
        Assert.Equal(4, Backend.AuthRequests.Count);
        // After success the poll timer is off, so no further requests go out.
        Assert.False(cut.Instance.PollTimer.Enabled);
    }

    [Fact]
    public void Auth_cancel_tells_the_server_and_stays_on_the_method()
    {
        Backend.AuthAnswers.Enqueue(Answer("pwd", AuthState.Ok, Attribute("attr-pwd-username")));
        var cut = RenderAuth("pwd");

        // Cancel sends a request with Cancel set, clears the stored last method and leaves the
        // address as it was.
        cut.Find("[id='auth.cancelButton']").Click();

        Eventually(() => Calls("localStorage.removeItem").Any(args => Equals(args[0], "last-login-method")));
        Assert.True(Backend.AuthRequests.Last().Cancel);
        Assert.Equal("http://localhost/?tenant=acme", Navigation.Uri);
    }

    [Fact]
    public void Auth_back_tells_the_server_and_returns_to_the_method_list()
    {
        Backend.AuthAnswers.Enqueue(Answer("pwd", AuthState.Ok, Attribute("attr-pwd-username")));
        var cut = RenderAuth("pwd");

        // The back link in the form header also cancels on the server, but it navigates to the
        // root method list.
        cut.Find(".form-header-panel a").Click();

        Eventually(() => Navigation.Uri == "http://localhost/");
        Assert.True(Backend.AuthRequests.Last().Cancel);
    }

    [Fact]
    public void Auth_answers_a_FIDO_challenge_through_the_browser_before_rendering()
    {
        // The second answer carries a login challenge; the page passes it to the browser and posts
        // the credential back as the third request, at index 2.
        JSInterop.Setup<string>("handleFidoLogin", "options").SetResult("credential");
        Backend.AuthAnswers.Enqueue(Answer("fido2", AuthState.Ok, Attribute("attr-fido2-username")));
        var challenge = Answer("fido2", AuthState.Ok, Attribute("attr-fido2-username", "anna"));
        challenge.FidoLoginChallenge = "options";
        Backend.AuthAnswers.Enqueue(challenge);
        Backend.AuthAnswers.Enqueue(Answer("fido2", AuthState.Success));

        var cut = RenderAuth("fido2");
        cut.Find("[id='auth.submitButton']").Click();

        Eventually(() => Navigation.Uri == "http://localhost/user");
        Assert.Equal("credential", Backend.AuthRequests[2].FidoAnswer);
    }

    [Fact]
    public void Auth_sends_the_startup_params_and_launches_the_external_address()
    {
        // startupParams from the address go with the first post, and a LaunchExternal answer makes
        // the page force-load its LaunchUri.
        Navigation.NavigateTo("/?tenant=acme&startupParams=https%3A%2F%2Fsp.example%2Freturn");
        var launch = Answer("pwd", AuthState.FedSuccess);
        launch.LaunchExternal = true;
        launch.LaunchUri = "https://sp.example/return";
        Backend.AuthAnswers.Enqueue(launch);

        RenderAuth("pwd");

        Eventually(() => Navigation.Uri == "https://sp.example/return");
        Assert.Equal("https://sp.example/return", Backend.AuthRequests[0].StartupParams);
        // History.First() is the latest navigation; ForceLoad marks a full browser load instead of
        // in-app routing.
        Assert.True(Navigation.History.First().Options.ForceLoad);
    }

    /// <summary>
    /// With no method in the address, the stored last method, bankid, gets focus; a method given in
    /// the address takes precedence over it.
    /// </summary>
    [Theory]
    [InlineData("/?tenant=acme", "method-bankid")]
    [InlineData("/?tenant=acme&method=pwd", "method-pwd")]
    public void MethodList_links_each_method_and_focuses_the_chosen_one(string address, string focused)
    {
        Navigation.NavigateTo(address);
        Stored("last-login-method", "bankid");

        var cut = Render<MethodList>();

        // Each method is a link whose href is relative, of the form auth/{method}.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("a").Count));
        Assert.Equal("auth/pwd", cut.Find("#method-pwd").GetAttribute("href"));
        Assert.Equal("Lösenord", cut.Find("#method-pwd").TextContent);
        Eventually(() => Calls("blazorFocusElement").Any());
        // Single proves that focus is set exactly once.
        Assert.Equal(focused, Calls("blazorFocusElement").Single()[0]);
    }

    [Fact]
    public void Error_page_shows_the_last_server_message_and_its_incident()
    {
        // LastError holds the server message as JSON; MessageType 2 renders with the error style,
        // and the incident id appears inside localized text.
        Stored("LastError", """{"MessageType":2,"Message":"För många försök","IncidentId":"abc123"}""");

        var cut = Render<Error>();

        cut.WaitForAssertion(() => Assert.Equal("För många försök", cut.Find(".user-message-error").TextContent));
        Assert.Contains("Ärende abc123", cut.Markup);
    }

    [Fact]
    public void PushMessage_shows_the_latest_message_for_the_method_until_disposed()
    {
        var cut = Render<Pages.PushMessage>(p => p.Add(m => m.SelectedMethodAndPath, "bankid"));
        // Waits for the subscription before pushing, so the message does not arrive before the
        // page listens.
        cut.WaitForState(() => PushMessages.HasSubscribers);

        PushMessages.Push("signing");

        // The pushed key is shown localized, and disposing the component must drop its
        // subscription.
        cut.WaitForAssertion(() => Assert.Equal("Signerar", cut.Find(".push-message").TextContent));
        DisposeComponentsAsync().Wait();
        Assert.False(PushMessages.HasSubscribers);
    }

    [Fact]
    public async Task Header_stores_the_chosen_locale_and_reloads_the_tenant()
    {
        await FindTenant();
        var cut = Render<Header>();
        cut.WaitForElement("select");

        // Choosing a locale stores it and force-reloads the tenant address, so the texts are
        // loaded again.
        cut.Find("select").Change("en");

        Eventually(() => Navigation.History.First().Options.ForceLoad);
        Assert.Equal("?tenant=acme", Navigation.History.First().Uri);
        Assert.Contains(Calls("localStorage.setItem"), args => Equals(args[0], "logon-service-current-locale") && Equals(args[1], "en"));
    }

    [Fact]
    public async Task Header_shows_the_default_locale_when_the_stored_one_is_unknown()
    {
        // An unknown stored locale is not added to the choices; the options stay "default" and
        // "en".
        Stored("logon-service-current-locale", "xx");
        await FindTenant();
        var cut = Render<Header>();

        cut.WaitForAssertion(() => Assert.Equal(["default", "en"], cut.FindAll("option").Select(o => o.GetAttribute("value"))));
    }

    [Fact]
    public async Task Footer_shows_complete_links_and_the_columns_that_have_a_header()
    {
        await FindTenant();
        var cut = Render<Footer>();

        cut.WaitForElement(".footer-links");

        // A single link is expected, so incomplete links are left out, and only columns that have
        // a header are shown.
        var link = Assert.Single(cut.FindAll(".footer-links a"));
        Assert.Equal("Kakor", link.TextContent);
        Assert.Equal("/cookies", link.GetAttribute("href"));
        Assert.Equal("Kundtjänst", Assert.Single(cut.FindAll(".footer-column h3")).TextContent);
        Assert.Equal("Ring oss", cut.Find(".footer-column-row p").TextContent);
    }

    [Fact]
    public async Task DynamicRouteView_renders_the_page_in_the_main_layout_with_branding_once_the_tenant_is_found()
    {
        // Route data for the User page with no parameters; until the tenant is found, neither the
        // layout content nor the branding renders.
        var routeData = new RouteData(typeof(User), new Dictionary<string, object?>());
        var cut = Render<DynamicRouteView>(p => p.Add(v => v.RouteData, routeData).Add(v => v.DefaultLayout, typeof(MainLayout)));
        Assert.Empty(cut.FindAll(".user-panel"));
        Assert.Empty(cut.FindAll("link"));

        await FindTenant();
        // Renders again so that the view picks up the found tenant.
        cut.Render();

        cut.WaitForElement(".user-panel");
        // The branding stylesheet path is relative and includes the tenant.
        Assert.Equal("../_shared/branding/acme/branding.css", cut.FindAll("link")[0].GetAttribute("href"));
    }

    [Fact]
    public void App_sends_an_unknown_tenant_to_not_found()
    {
        // Without the version file the tenant is not found, and the app navigates to /not-found.
        Backend.Files.Remove("/ls/acme/about/version");

        var cut = Render<App>();

        Eventually(() => Navigation.Uri == "http://localhost/not-found");
    }
}
