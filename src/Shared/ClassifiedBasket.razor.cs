/*
 * Lists the parts of a classified build under a heading that shows TradePrice with thousands
 * separators and two decimals. It renders one ClassifiedItem child per entry of BasketItems, in
 * list order.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using Website.Shared;

namespace Website.Client.Shared
{
    public partial class ClassifiedBasket : ComponentBase
    {
        private const string Scope = "b-vugej3kjko";

        [Parameter]
        public List<ClassifiedBuilderItem> BasketItems { get; set; }

        [Parameter]
        public decimal TradePrice { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "items");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "title");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6, $"<h3 {Scope}>Parts</h3>\r\n        ");
            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, Scope);
            // For example, 1234.5 shows as £1,234.50.
            builder.AddContent(9, $"£{TradePrice:#,##0.00}");
            builder.CloseElement();
            builder.CloseElement();

            // BasketItems must be non-null here. No key is set, so on re-render the children are
            // matched to entries by position.
            foreach (var basketItem in BasketItems)
            {
                builder.OpenComponent<ClassifiedItem>(10);
                builder.AddAttribute(11, "Item", basketItem);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
