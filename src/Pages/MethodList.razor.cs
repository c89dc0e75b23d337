/*
 * Code behind the page that lists the tenant's sign-in methods. Initialization loads the texts,
 * picks the method to focus and fetches the list. After a render, once the list holds that method,
 * the element with id method-{name} is focused through JavaScript. The choice is then cleared, so
 * focus is set only once.
 */
using Blazored.LocalStorage;
using LoginService.Services;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Authentication;
using Zalrorel.Client.LoginClient.Localization;
using Microsoft.AspNetCore.Components;

namespace LoginService.Pages;

/// <summary>
/// The tenant's sign-in methods, each linking to its form.
/// </summary>
public partial class MethodList
{
    [Inject]
    public IAuthService AuthService { get; set; }

    [Inject]
    public IClientConfiguration ClientConfiguration { get; set; }

    [Inject]
    public LocalizationServiceFactory LocalizationServiceFactory { get; set; }

    [Inject]
    public ILocalStorageService LocalStore { get; set; }

    [Inject]
    public IJSRuntime JsRuntime { get; set; }

    public ILocalizationService LocalizationService { get; set; }

    public string[] Methods { get; set; }

    /// <summary>
    /// The method named in the address, else the one used last.
    /// </summary>
    public string SelectedMethod { get; set; }

    protected override async Task OnInitializedAsync()
    {
        LocalizationService = await LocalizationServiceFactory.GetLocalizationService();
        // A method from the client configuration wins over the one kept in browser storage under
        // last-login-method.
        SelectedMethod = ClientConfiguration.Method ?? await LocalStore.GetItemAsStringAsync("last-login-method");
        Methods = await AuthService.GetMethodsAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Methods != null && Methods.Contains(SelectedMethod))
        {
            await JsRuntime.InvokeVoidAsync("blazorFocusElement", $"method-{SelectedMethod}");
            // Clearing it stops later renders from pulling focus back.
            SelectedMethod = null;
        }
    }
}
