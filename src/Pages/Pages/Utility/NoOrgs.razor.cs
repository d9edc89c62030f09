/*
 * Renders a page at /norgs, for authorized users only, whose whole content is one heading saying
 * the user can reach no orgs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Net.Http.Json;
using Website.Shared;

namespace Website.Client.Pages.Pages.Utility
{
    [Authorize]
    [Route("/norgs")]
    public class NoOrgs : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 and 1 stay fixed literals so Blazor's diffing matches this
            // heading across renders.
            builder.OpenElement(0, "H1");
            builder.AddContent(1, "You dont have access to any galium enabled orgs");
            builder.CloseElement();
        }
    }
}
