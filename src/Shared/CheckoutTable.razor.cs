/*
 * Renders a basket as rows showing a product thumbnail, a linked name, the item code, stock status
 * and prices, with an optional ETA and optional quantity controls. Typed quantities go into
 * tempQuantities, a copy keyed by item Id that OnParametersSet rebuilds from Items, and rendering
 * reads that copy. Values are clamped on change or focus loss. The refresh icon sends only the
 * changed quantities to the basket API, and the delete icon removes one item. Both store the
 * returned basket in the injected session. Totals use the saved quantities in Items, not the
 * pending ones.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    public partial class CheckoutTable : ComponentBase
    {
        /// <summary>
        /// Attribute name added with no value to every element rendered here, including the tags
        /// inside raw markup strings, so all of this component's markup carries the same marker.
        /// </summary>
        private const string Scope = "b-agtfjd8gqg";

        [Inject]
        private HttpClient? http { get; set; }

        [Inject]
        private SessionData? session { get; set; }

        /// <summary>
        /// Rows to render, one per entry. Must be non-null when parameters are set and when
        /// rendering. Each Id must be unique, because tempQuantities is filled with Dictionary.Add,
        /// which throws on a repeated key.
        /// </summary>
        [Parameter]
        public List<BasketItem> Items { get; set; }

        /// <summary>
        /// When true, the input and icons are replaced by a read-only quantity, so no edit or API
        /// call can start from a row.
        /// </summary>
        [Parameter]
        public bool HideControls { get; set; }

        /// <summary>
        /// Adds an ETA line to each item and also turns every stock bullet red.
        /// </summary>
        [Parameter]
        public bool ShowEta { get; set; }

        /// <summary>
        /// Pending quantity per item Id, written by the inputs and compared with each item's saved
        /// Qty. It is replaced wholesale on every parameter set, so unsaved edits are dropped when
        /// the parent supplies parameters again.
        /// </summary>
        Dictionary<long, int> tempQuantities = new Dictionary<long, int>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, Scope);

            // Sequence numbers repeat on each pass of the loop and no key is set, so the renderer
            // matches rows to items by position.
            foreach (var item in Items)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "item");
                builder.AddAttribute(5, Scope);

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "thumb");
                builder.AddAttribute(8, Scope);
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "src", "content/images/micro/" + item.ImageFilename);
                builder.AddAttribute(11, "title", item.ItemName);
                builder.AddAttribute(12, Scope);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(13, "\r\n        ");

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "details");
                builder.AddAttribute(16, Scope);
                builder.OpenElement(17, "a");
                builder.AddAttribute(18, "href", $"/product/{item.Url}/{item.ItemId}");
                builder.AddAttribute(19, Scope);
                builder.OpenElement(20, "h1");
                builder.AddAttribute(21, Scope);
                builder.AddContent(22, item.ItemName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, "\r\n            ");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, Scope);
                builder.AddContent(26, item.ItemCode);
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n            ");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "stock");
                builder.AddAttribute(30, Scope);
                builder.OpenElement(31, "div");
                // Green only when stock covers the basket quantity and no ETA is shown. Stock 5
                // with Qty 3 gives bgc-green. Stock 2 with Qty 3 gives bgc-red, and so does any
                // item while ShowEta is true.
                builder.AddAttribute(32, "class", "bullet " + (item.Stock >= item.Qty && !ShowEta ? "bgc-green" : "bgc-red"));
                builder.AddAttribute(33, Scope);
                builder.AddContent(34, "\u00A0");
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n                ");
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, Scope);
                builder.AddContent(38, $"{item.Stock} in stock");
                builder.CloseElement();
                builder.CloseElement();
                if (ShowEta)
                {
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, Scope);
                    builder.AddContent(41, "ETA: ");
                    // A missing Eta prints TBA; otherwise the date prints as day/month/four-digit
                    // year.
                    builder.AddContent(42, item.Eta.HasValue ? $"{item.Eta:dd/MM/yyyy}" : "TBA");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n        ");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "values");
                builder.AddAttribute(46, Scope);
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "value-row");
                builder.AddAttribute(49, Scope);
                if (!HideControls)
                {
                    builder.OpenElement(50, "input");
                    // Highlights the input while its pending value differs from the saved
                    // quantity. For example, Qty 2 with 5 typed shows bgc-light-red until an
                    // update makes Qty 5. The indexer throws on a missing key, so this relies on
                    // OnParametersSet having filled an entry for every current item.
                    builder.AddAttribute(51, "class", tempQuantities[item.Id] != item.Qty ? "bgc-light-red" : "");
                    builder.AddAttribute(52, "style", "width: 40px");
                    builder.AddAttribute(53, "type", "number");
                    builder.AddAttribute(54, "min", "1");
                    builder.AddAttribute(55, "max", "9999");
                    // Both change and focus loss run the clamp, which pulls the pending value back
                    // into the 1 to 9999 range that min and max only suggest to the browser.
                    builder.AddAttribute(56, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, e => QtyChanged(item)));
                    builder.AddAttribute(57, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => QtyChanged(item)));
                    builder.AddAttribute(58, "value", BindConverter.FormatValue(tempQuantities[item.Id], CultureInfo.InvariantCulture));
                    // Two-way binding: each input event parses the text as an int in the invariant
                    // culture and stores it in tempQuantities. SetUpdatesAttributeName tells the
                    // renderer that this handler updates value.
                    builder.AddAttribute(59, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => tempQuantities[item.Id] = value, tempQuantities[item.Id], CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(60, Scope);
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\r\n                    ");

                    builder.OpenComponent<Icon>(62);
                    builder.AddAttribute(63, "Name", Icons.Refresh);
                    builder.AddAttribute(64, "Focusable", true);
                    builder.AddAttribute(65, "Fill", "var(--dark-grey)");
                    builder.AddAttribute(66, "Label", "Update");
                    builder.AddAttribute(67, "Class", "hover-pointer hover-blue");
                    builder.AddAttribute(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => RefreshClicked()));
                    builder.CloseComponent();
                    builder.AddMarkupContent(69, "\r\n                    ");

                    builder.OpenComponent<Icon>(70);
                    builder.AddAttribute(71, "Name", Icons.Delete);
                    builder.AddAttribute(72, "Focusable", true);
                    builder.AddAttribute(73, "Fill", "var(--dark-grey)");
                    builder.AddAttribute(74, "Label", "Delete");
                    builder.AddAttribute(75, "Class", "hover-pointer hover-blue");
                    builder.AddAttribute(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => DeleteClicked(item)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(77, $"<div style=\"display: inline;\" {Scope}>Qty:</div>\r\n                    ");
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "style", "display: inline;");
                    builder.AddAttribute(80, Scope);
                    // Read-only view of the saved quantity.
                    builder.AddContent(81, item.Qty);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(82, "\r\n            ");

                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "value-row");
                builder.AddAttribute(85, Scope);
                builder.AddMarkupContent(86, $"<span {Scope}>Price:</span>\r\n                ");
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "bold");
                builder.AddAttribute(89, Scope);
                builder.AddContent(90, $"£{item.DiscountedPrice:#,##0.00}");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(91, "\r\n            ");

                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "value-row");
                builder.AddAttribute(94, Scope);
                builder.AddMarkupContent(95, $"<span {Scope}>Total:</span>\r\n                ");
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "bold");
                builder.AddAttribute(98, Scope);
                // The line total uses the saved Qty, not the pending input. A price of 12.50 with
                // Qty 3 prints £37.50; a total of 1234.5 prints £1,234.50.
                builder.AddContent(99, $"£{item.DiscountedPrice * item.Qty:#,##0.00}");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Runs each time the parent supplies parameters, before the next render reads
            // tempQuantities.
            UpdateTempQuantities();
        }

        private void UpdateTempQuantities()
        {
            tempQuantities = new Dictionary<long, int>();
            Items.ForEach(i => tempQuantities.Add(i.Id, i.Qty));
        }

        /// <summary>
        /// Clamps only the pending value into 1 to 9999, so 0 becomes 1 and 12000 becomes 9999. The
        /// saved Qty is untouched and nothing is sent.
        /// </summary>
        private void QtyChanged(BasketItem bi)
        {
            if (tempQuantities[bi.Id] < 1)
            {
                tempQuantities[bi.Id] = 1;
            }
            else if (tempQuantities[bi.Id] > 9999)
            {
                tempQuantities[bi.Id] = 9999;
            }
        }

        private async void RefreshClicked()
        {
            string id_list = string.Empty, qty_list = string.Empty;

            // Both lists are built in the same pass, so the nth id lines up with the nth quantity.
            foreach (KeyValuePair<long, int> kvp in tempQuantities)
            {
                // Only items whose pending value differs from the saved Qty are sent, and item.Qty
                // plus the difference equals the pending value. Example: ItemId 10 is saved at 2
                // with 5 typed, and ItemId 11 is unchanged. The lists become "10," and "5,", each
                // ending in a comma.
                var difference = kvp.Value - Items.First(i => i.Id == kvp.Key).Qty;
                if (difference != 0)
                {
                    var item = Items.First(i => i.Id == kvp.Key);
                    id_list += item.ItemId.ToString() + ",";
                    qty_list += (item.Qty + difference).ToString() + ",";
                }
            }

            // No changed items means no request.
            if (id_list != string.Empty && qty_list != string.Empty)
            {
                // The server returns the whole basket, which replaces session.Basket. This method
                // leaves Items and tempQuantities as they are.
                session.Basket = await http.GetFromJsonAsync<BasketClient>(
                    $"api/basket/update_basket_qty?item_id_list={id_list}&qty_list={qty_list}");
            }
        }

        private async void DeleteClicked(BasketItem bi)
        {
            // Deletes by ItemId, not by the Id that keys tempQuantities, and stores the returned
            // basket in the session.
            session.Basket = await http.GetFromJsonAsync<BasketClient>($"api/basket/delete_from_basket?item_id={bi.ItemId}");
        }
    }

}
