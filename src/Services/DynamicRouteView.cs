/*
 * Replaces the standard route view so that routed pages render inside a LayoutView. For pages
 * marked with DynamicLayoutAttribute, the layout is switched at render time based on whether
 * GetApiVersion found the tenant. A found tenant gets MainLayout plus the tenant's branding
 * stylesheets. Otherwise the page gets MinimalLayout and no stylesheets.
 */
using LoginService.Shared;
using Zalrorel.Client.LoginClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace LoginService.Services
{
    public class DynamicRouteView : RouteView
    {
        [Inject] protected ILogger<DynamicRouteView> Logger { get; set; }
        [Inject] protected IClientConfiguration ClientConfiguration { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }

        protected override void Render(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // A page's own LayoutAttribute wins, and DefaultLayout applies otherwise; the dynamic
            // branch below overrides both.
            var pageLayoutType = RouteData.PageType.GetCustomAttribute<LayoutAttribute>()?.LayoutType ?? DefaultLayout;

            string? selectedCSS = null;

            // provide an alternative for certain pages
            if (RouteData.PageType.GetCustomAttribute<DynamicLayoutAttribute>() != null)
            {
                // any tenant
                if (ClientConfiguration.TenantFound == true)
                {
                    pageLayoutType = typeof(MainLayout);

                    // For tenant "acme", the links point to ../_shared/branding/acme/branding.css
                    // and ../_shared/branding/acme/branding-fonts.css.
                    selectedCSS = $@"branding/{Uri.EscapeDataString(ClientConfiguration.Tenant)}/branding";
                }
                else
                {
                    // selectedCSS stays null in this branch, so rendering stops after the layout
                    // without adding any link tags.
                    pageLayoutType = typeof(MinimalLayout);
                }

                Logger.LogInformation($"pageLayoutTypeName: '{pageLayoutType.FullName}' selectedCSS: '{selectedCSS}'");
            }

            var renderPageDelegate = this.GetRendersViewDelegate();

            // local layout
            builder.OpenComponent(0, typeof(LayoutView));
            // Render-tree sequence numbers 0 to 4 are constants, as the diffing of the render tree
            // expects.
            builder.AddAttribute(1, nameof(LayoutView.Layout), pageLayoutType);
            builder.AddAttribute(2, nameof(LayoutView.ChildContent), renderPageDelegate);
            builder.CloseComponent();

            if (string.IsNullOrEmpty(selectedCSS))
            {
                return;
            }

            // The stylesheet links are emitted as siblings after the layout component, not inside
            // it.
            builder.AddMarkupContent(3, $"<link href=\"../_shared/{selectedCSS}.css\" rel=\"stylesheet\">\r\n\r\n");
            builder.AddMarkupContent(4, $"<link href=\"../_shared/{selectedCSS}-fonts.css\" rel=\"stylesheet\">\r\n\r\n");
        }
    }
}
