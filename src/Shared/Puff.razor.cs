/*
 * Supplies the puff title and text from localized strings. Both are null until OnInitializedAsync
 * has fetched the localization service, because the null-conditional calls skip the lookup before
 * then.
 */
using Zalrorel.Client.LoginClient.Localization;
using Microsoft.AspNetCore.Components;

namespace LoginService.Shared;

public partial class Puff
{
    [Inject]
    public LocalizationServiceFactory LocalizationServiceFactory { get; set; }

    public ILocalizationService LocalizationService { get; set; }

    string PuffTitle => LocalizationService?.GetString("puff-content-title");
    string PuffText => LocalizationService?.GetString("puff-content-text");

    protected override async Task OnInitializedAsync()
    {
        LocalizationService = await LocalizationServiceFactory.GetLocalizationService();
    }
}
