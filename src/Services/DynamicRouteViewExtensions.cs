using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace LoginService.Services
{
    public static class DynamicRouteViewExtensions
    {
        /// <summary>
        /// Binds RouteView's private method RenderPageWithParameters(RenderTreeBuilder) by reflection
        /// as the RenderFragment that renders the page; returns null if that method is absent from
        /// the running framework version.
        /// </summary>
        public static object? GetRendersViewDelegate(this DynamicRouteView routeView)
        {
            return typeof(Microsoft.AspNetCore.Components.RouteView).GetMethod("RenderPageWithParameters", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.CreateDelegate<RenderFragment>(routeView);
        }
    }
}
