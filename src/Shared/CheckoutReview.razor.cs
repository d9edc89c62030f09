/*
 * Shows the basket items in a CheckoutTable once the parent supplies them, and a loader with a top
 * margin while the list is still null. An empty but non-null list is still passed to the table.
 * The component keeps no state.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Website.Shared;

namespace Website.Client.Shared
{
    public class CheckoutReview : ComponentBase
    {
        [Parameter]
        public List<BasketItem> BasketItems { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (BasketItems != null)
            {
                __builder.OpenComponent<Website.Client.Shared.CheckoutTable>(0);
                __builder.AddAttribute(1, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Website.Shared.BasketItem>>(BasketItems));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "style", "margin-top: 3rem;");
                __builder.OpenComponent<Website.Client.Shared.Loader>(4);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour; parameters have already been applied when this runs.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
        }
    }
}
