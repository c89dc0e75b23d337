using System.Reflection;

namespace LoginService.Services
{
    public static class DynamicRouteViewExtensions
    {
        /// <summary>
        /// Reads a private field of RouteView by reflection; returns null if that field name is
        /// absent from the running framework version.
        /// </summary>
        public static object? GetRendersViewDelegate(this DynamicRouteView routeView)
        {
            return typeof(Microsoft.AspNetCore.Components.RouteView).GetField("_renderPageWithParametersDelegate", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.GetValue(routeView);
        }
    }
}
