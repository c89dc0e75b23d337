namespace LoginService.Services
{
    /// <summary>
    /// When this attribute is present on a routed page, the <see cref="DynamicRouteView"/> will provide additional layout features. These include the ability to supply branding CSS and at runtime,
    /// select the main layout or minimal layout based on the runtime condition of tenant detection.
    ///
    /// This attribute should be employed when the routed page is expected to be first-page in the error case, for example '404' and '500' pages are typical examples.      
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false,
       Inherited = true)]
    public sealed class DynamicLayoutAttribute : Attribute
    {
        /// <summary>
        /// Nothing here ever sets this, so it stays null; DynamicRouteView reads only the presence
        /// of the attribute.
        /// </summary>
        public Type LayoutType { get; private set; }

        public DynamicLayoutAttribute()
        {
        }
    }
}
