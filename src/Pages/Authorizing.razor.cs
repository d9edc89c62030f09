/*
 * Renders a full-page layout holding a text message followed by a loader span. The Message
 * parameter supplies the text and defaults to empty, so without it only the loader shows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Website.Client.Pages;

public class Authorizing : ComponentBase {
    [Parameter]
    public string Message { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-full");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "layout");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "layout-content");
        builder.OpenElement(6, "span");
        // AddContent escapes text, so any markup in Message is shown literally.
        builder.AddContent(7, Message);
        builder.CloseElement();
        builder.AddMarkupContent(8, "<span class=\"loader\"></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
