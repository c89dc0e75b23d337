using Microsoft.AspNetCore.Components;

namespace LoginService.Shared;

public partial class MinimalLayout : LayoutComponentBase
{
}
