using Microsoft.AspNetCore.Components;

namespace LoginService.Shared;

public partial class MainLayout : LayoutComponentBase
{
}
