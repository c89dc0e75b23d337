/*
 * Drives the page header. When the tenant is found, it loads localized strings, sets the browser
 * title through the blazorSetTitle JavaScript function, picks a logo and restores the locale saved
 * in local storage. Choosing another language saves the locale Id and reloads the page with the
 * tenant in the query string, so localized text is read again on a fresh start.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Localization;
using LoginService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace LoginService.Shared;

public partial class Header
{
    public bool Render => Configuration.TenantFound;

    [Inject]
    public IClientConfiguration Configuration { get; set; }

    [Inject]
    public ILocalStorageService LocalStore { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; }

    [Inject]
    public LocalizationServiceFactory LocalizationServiceFactory { get; set; }

    [Inject]
    public IJSRuntime JsRuntime { get; set; }

    public ILocalizationService LocalizationService { get; set; }


    public string LogoUri { get; set; }

    public string LogoAlt => LocalizationService.GetString("header-logo-alt");
    public string SelectLanguageTitle => LocalizationService.GetString("header-select-language");
    
    /// <summary>
    /// Locale Ids must be unique, because ChangeLocale takes the first match and
    /// GetOtherLocalizations filters by Id.
    /// </summary>
    public List<Locale> Localizations = new()
    {
        new Locale { Name = "Svenska", Id = "default" },
        new Locale { Name = "English", Id = "en" }
    };
    public Locale SelectedLocale { get; set; } = new Locale{ Name = "Svenska", Id = "default" };
    [Inject]
    public ILogger<Header> Logger { get; set; }

    protected override async Task OnInitializedAsync()
    {
        Logger.LogInformation("Header::OnInitializedAsync");

        if (!Render) return;

        LocalizationService = await LocalizationServiceFactory.GetLocalizationService();

        var pageTitle = LocalizationService.GetString("page-title");
        await JsRuntime.InvokeVoidAsync("blazorSetTitle", pageTitle);
            
        var logoUri = LocalizationService.GetString("header-logo-uri", string.Empty);
        // An empty or missing header-logo-uri falls back to the bundled logo.
        LogoUri = !string.IsNullOrEmpty(logoUri) ? logoUri : "assets/images/logo.svg";
        
        var locale = await LocalStore.GetItemAsStringAsync("logon-service-current-locale") ?? "default";
        // An unknown or empty stored Id keeps the default SelectedLocale, since the markup and
        // GetOtherLocalizations both read SelectedLocale.Id.
        SelectedLocale = await ChangeLocale(locale) ?? SelectedLocale;
    }

    /// <summary>
    /// The forced load restarts the app, so the stored Id carries the choice, not SelectedLocale.
    /// For example, choosing en stores en and then loads ?tenant= followed by the tenant.
    /// </summary>
    async void OnLocaleChanged(ChangeEventArgs e)
    {
        var locale = e.Value?.ToString();
        SelectedLocale = await ChangeLocale(locale);
        var route = $"?tenant={Configuration.Tenant}";
        NavigationManager.NavigateTo(route, forceLoad: true);
    }

    async Task<Locale> ChangeLocale(string locale)
    {
        Logger.LogInformation("Header::ChangeLocale " + locale);

        // Null or empty input stores nothing and returns null.
        if (string.IsNullOrEmpty(locale)) return null;

        var selectedLocale = Localizations.FirstOrDefault(l => l.Id == locale);
        // The Id is stored even when no Locale matches it; in that case the method returns null.
        await LocalStore.SetItemAsStringAsync("logon-service-current-locale", locale);
        return selectedLocale;
    }

    List<Locale> GetOtherLocalizations()
    {
        // With the default Id selected, this returns only English.
        return Localizations.Where(l => l.Id != SelectedLocale.Id).ToList();
    }
}

public class Locale
{
    public string Name { get; set; }
    public string Id { get; set; }
}
