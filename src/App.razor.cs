/*
 * Root component code-behind that checks the backend at startup: it asks the client configuration
 * for the API version and logs the value that comes back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using LoginService.Services;
using Zalrorel.Client.LoginClient;

namespace LoginService;

public partial class App
{
    [Inject]
    public ILogger<App> Logger { get; set; }

    [Inject]
    public IClientConfiguration ClientConfiguration { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; }
    protected override async Task OnInitializedAsync()
    {
        var apiVersion = await ClientConfiguration.GetApiVersion();
        // A null or empty version sends the user to the not-found route and skips the log line.
        if (string.IsNullOrEmpty(apiVersion))
        {
            NavigationManager.NavigateTo("not-found");
            return;
        }
        Logger.LogInformation($"Connected to backend API version: '{apiVersion}'");
    }
}
