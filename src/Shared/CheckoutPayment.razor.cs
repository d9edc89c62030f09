/*
 * Renders only a fixed heading; it has no parameters, state or behaviour of its own.
 */
using Microsoft.AspNetCore.Components;

namespace Website.Client.Shared
{
    public class CheckoutPayment : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>CheckoutPayment</h3>");
        }
    }
}
