/*
 * Renders the Title supplied by the parent in bold, followed by fixed text inviting the reader to
 * take a brief survey through a link that opens in a new tab. It has no state or behaviour beyond
 * that parameter.
 */
using Microsoft.AspNetCore.Components;

namespace Website.Client.Shared
{
    public class SurveyPrompt : ComponentBase
    {
        // Demonstrates how a parent component can supply parameters
        [Parameter]
        public string Title { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "mt");
            __builder.OpenElement(2, "strong");
            __builder.AddContent(3, Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(4, "\r\n\r\n    ");
            __builder.AddMarkupContent(5, "<span class=\"mt\">\r\n        Please take our\r\n        <a target=\"_blank\" class=\"font-weight-bold\" href=\"https://go.microsoft.com/fwlink/?linkid=2127996\">brief survey</a></span>\r\n    and tell us what you think.\r\n");
            __builder.CloseElement();
        }
    }
}
