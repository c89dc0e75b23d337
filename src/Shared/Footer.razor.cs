/*
 * Builds footer content from localized strings. When the tenant is found, OnInitializedAsync
 * fetches a localization service and probes numbered keys to fill Links and Columns for the
 * markup. FooterColumn holds a header, an image and rows, and FooterLink holds a name and a URI.
 */
using System.Collections.Generic;
using Zalrorel.Client.LoginClient;
using Zalrorel.Client.LoginClient.Localization;
using LoginService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LoginService.Shared;

public class FooterColumn
{
    public FooterLink Image { get; set; }
    public string Header { get; set; }
    public List<FooterLink> Rows { get; } = new();
}
    
public class FooterLink
{
    public string Name { get; set; }
    public string Uri { get; set; }
}

public partial class Footer
{
    public List<FooterLink> Links = new();

    public List<FooterColumn> Columns = new();

    /// <summary>
    /// LegalDisclaimer needs LocalizationService, and that is set only when Render is true.
    /// </summary>
    public bool Render => Configuration.TenantFound;

    [Inject]
    public LocalizationServiceFactory LocalizationServiceFactory { get; set; }

    [Inject]
    public IClientConfiguration Configuration { get; set; }

    public ILocalizationService LocalizationService { get; set; }

    public string LegalDisclaimer => LocalizationService.GetString("footer-disclaimer");

    public string GitVersion => Configuration.Version;
        
    public string BackendApiVersion => Configuration.ApiVersion;

    [Inject]
    public ILogger<Footer> Logger { get; set; }

    protected override async Task OnInitializedAsync()
    {
        Logger.LogInformation("Footer::OnInitializedAsync");

        if (!Render) return;

        LocalizationService = await LocalizationServiceFactory.GetLocalizationService();

        // Each group is probed at fixed indexes 1 to 8, so keys above 8 are ignored. A gap does
        // not end the search: link 3 still appears when link 2 is missing.
        const int maxLinkRows = 8, maxColumns = 8, maxColumnRows = 8;

        for (var i = 1; i <= maxLinkRows; i++)
        {
            var text = LocalizationService.GetString($"footer-link{i}-text", string.Empty);
            var src = LocalizationService.GetString($"footer-link{i}-src", string.Empty);
            // A link needs both text and a source. Text with an empty source is dropped.
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(src))
            {
                Links.Add(new FooterLink{Name = text, Uri = src});
            }
        }
        
        for (var i = 1; i <= maxColumns; i++)
        {
            var header = LocalizationService.GetString($"footer-column{i}-header", string.Empty);
            var imgSrc = LocalizationService.GetString($"footer-column{i}-image-src", string.Empty);
            var imgAlt = LocalizationService.GetString($"footer-column{i}-image-alt", string.Empty);

            // A column with no header is skipped even if its rows have text. The image is attached
            // even when its source and alt are empty.
            if (string.IsNullOrEmpty(header)) continue;

            var column = new FooterColumn
            {
                Header = header,
                Image = new FooterLink { Uri = imgSrc, Name = imgAlt }
            };

            for (var j = 1; j <= maxColumnRows; j++)
            {
                var text = LocalizationService.GetString($"footer-column{i}-row{j}-text", string.Empty);
                var src = LocalizationService.GetString($"footer-column{i}-row{j}-src", string.Empty);
                 
                // A row needs only text, so it can keep an empty Uri.
                if (string.IsNullOrEmpty(text)) continue;
                        
                column.Rows.Add(new FooterLink{Name = text, Uri = src});
            }
            
            Columns.Add(column);
        }
    }
}
