/*
 * Renders a page at /unauthorized, reachable only by signed-in users, that shows one fixed heading
 * and nothing interactive.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Website.Client.Services;

namespace Website.Client.Pages.Personal;

[Authorize]
[Route("/unauthorized")]
public class Unauthorized : ComponentBase
{

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ClientUserProvider UserProvider { get; set; } = null!;

    [Inject] private HttpClient httpClient { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence number 0 marks the only frame for the renderer's diffing, so the output is the
        // same on every render.
        builder.AddMarkupContent(0, "<h1>You do not have permission to access this orgs panel</h1>");
    }
}
