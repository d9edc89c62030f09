/*
 * Splits a basket into an in-stock section and a back-order section. Each section has a heading
 * and a read-only CheckoutTable, or a message when its list is empty. Only the back-order table
 * shows the ETA column. While either list is null, only a Loader is rendered, so a parent can pass
 * null to mean the data is still loading.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Shared;

namespace Website.Client.Shared
{
    public class CheckoutBackOrders : ComponentBase
    {
        [Parameter]
        public List<BasketItem> InStockItems { get; set; }

        [Parameter]
        public List<BasketItem> OutOfStockItems { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both lists must be non-null, so a parent that supplies one list before the other
            // still sees the loader.
            if (InStockItems != null && OutOfStockItems != null)
            {
                builder.AddMarkupContent(0, "<h3>In Stock Items</h3>");
                builder.AddMarkupContent(1, "<p>The following items are in stock and ready to ship.</p>");

                if (InStockItems.Count > 0)
                {
                    builder.OpenComponent<CheckoutTable>(2);
                    builder.AddAttribute(3, "Items", InStockItems);
                    // Both tables pass HideControls true; they differ only in their items and in
                    // ShowEta.
                    builder.AddAttribute(4, "HideControls", true);
                    builder.AddAttribute(5, "ShowEta", false);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(6, "<p>There're no in stock items in your basket.</p>");
                }

                builder.AddMarkupContent(7, "<h3 style=\"margin-top: 1.5rem;\">Back Order Items</h3>");
                builder.AddMarkupContent(8, "<p>The following items are not in stock and will be dispatched as soon as possible.</p>");

                // An empty list replaces only its own table with a message, and both headings are
                // still rendered.
                if (OutOfStockItems.Count > 0)
                {
                    builder.OpenComponent<CheckoutTable>(9);
                    builder.AddAttribute(10, "Items", OutOfStockItems);
                    builder.AddAttribute(11, "HideControls", true);
                    builder.AddAttribute(12, "ShowEta", true);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(13, "<p>There're no out of stock items in your basket.</p>");
                }
            }
            else
            {
                builder.OpenComponent<Loader>(14);
                builder.CloseComponent();
            }
        }
    }
}
