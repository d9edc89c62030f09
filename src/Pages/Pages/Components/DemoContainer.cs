/*
 * Renders whatever markup the parent supplies as ChildContent, and only for authorized users.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public partial class DemoContainer
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
    }
}
