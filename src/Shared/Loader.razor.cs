/*
 * Renders a fixed "Loading..." message next to an empty loader span, written as one static markup
 * block with no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Website.Client.Shared;

public class Loader : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"layout\" b-qanvjh7dds><div class=\"layout-content\" b-qanvjh7dds><span b-qanvjh7dds>Loading...</span>\r\n        <span class=\"loader\" b-qanvjh7dds></span></div></div>");
    }
}
