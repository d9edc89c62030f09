/*
 * Renders a basket panel as a Blazor component, building its markup by hand in BuildRenderTree
 * rather than from a template. The item list comes from the injected SessionData, and each item's
 * quantity is copied into tempQuantities so the user can edit it locally. Clicking Update sends
 * only the changed quantities to the basket API and replaces sessionData.Basket with the basket
 * the server returns. SessionData's BasketChanged event reloads the items and total, and a 300 ms
 * one-shot timer then copies the new total into the value shown by the NumberSpinner. Every exit
 * path (Close button, blocker overlay, product link, Upload CSV, Checkout and the main-menu event)
 * goes through the RequestClose callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.Net.Http;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    /// <summary>
    /// Implements IDisposable so the handlers it attaches to the longer-lived SessionData are
    /// detached when the component is removed.
    /// </summary>
    public class BasketView : ComponentBase, IDisposable
    {
        /// <summary>
        /// This scope token is added to every element so the component's scoped CSS selectors
        /// match. The same token is also written literally inside the markup strings below, so all
        /// of them must change together.
        /// </summary>
        private const string CssScope = "b-r723izli4z";

        [Inject]
        NavigationManager nav { get; set; }
        [Inject]
        AuthenticationStateProvider asp { get; set; }
        [Inject]
        HttpClient http { get; set; }
        [Inject]
        SessionData sessionData { get; set; }
        [Parameter]
        public EventCallback RequestClose { get; set; }

        List<BasketItem> basketItems = new List<BasketItem>();
        /// <summary>
        /// Holds the quantities being edited, keyed by ItemId. BuildBasketItem indexes it directly,
        /// so every item in basketItems needs an entry or rendering throws KeyNotFoundException;
        /// UpdateTempQuantities keeps the two in step.
        /// </summary>
        Dictionary<long, int> tempQuantities = new Dictionary<long, int>();
        /// <summary>
        /// basketTotal is the real sum, while basketTotalDisplay is the value actually passed to
        /// the NumberSpinner. After a basket change the displayed value catches up only when the
        /// timer fires.
        /// </summary>
        decimal basketTotal = 0;
        decimal basketTotalDisplay = 0;
        System.Timers.Timer basketTimer;
        /// <summary>
        /// Keeps the lambda handed to MainMenuOpened so Dispose can unsubscribe that exact delegate
        /// instance.
        /// </summary>
        EventHandler mainMenuOpened;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals that Blazor uses to diff renders. Each must stay
            // unique and unchanged across renders, including the 16 to 78 range used inside
            // BuildBasketItem.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "basket-view-container");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "basket-view");
            builder.AddAttribute(5, CssScope);

            if (basketItems.Count > 0)
            {
                builder.AddMarkupContent(6, "<h5 style=\"border-bottom: 1px solid var(--grey); margin-bottom: 0; padding-bottom: 0.5rem;\" b-r723izli4z>Basket</h5>\r\n        ");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "basket-view-table-container");
                builder.AddAttribute(9, CssScope);
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "basket-view-table-list");
                builder.AddAttribute(12, CssScope);
                // Virtualize renders only the rows in view, and it builds each row through
                // BuildBasketItem.
                builder.OpenComponent<Virtualize<BasketItem>>(13);
                builder.AddAttribute(14, "Items", basketItems);
                builder.AddAttribute(15, "ChildContent", (RenderFragment<BasketItem>)(bi => itemBuilder => BuildBasketItem(itemBuilder, bi)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // This markup is numbered 79 so that it follows the range taken by the item
                // fragment.
                builder.AddMarkupContent(79, "<p b-r723izli4z>There're no items in your basket</p>");
            }

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "style", "text-align: right; margin-top: 0.5rem; font-weight: 500; height: 24px; display: flex;");
            builder.AddAttribute(82, CssScope);
            builder.AddMarkupContent(83, "<div style=\"flex-grow: 1\" b-r723izli4z></div>\r\n            ");
            builder.AddMarkupContent(84, "<span b-r723izli4z>Basket Total:&nbsp;</span>\r\n            ");
            builder.OpenComponent<NumberSpinner>(85);
            // The spinner is bound to the lagging display value, not to basketTotal.
            builder.AddAttribute(86, "Number", basketTotalDisplay);
            builder.AddAttribute(87, "NumberPrefix", "£");
            builder.AddAttribute(88, "NumberFormat", "#,##0.00");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n\r\n        ");

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "basket-view-controls");
            builder.AddAttribute(92, CssScope);
            builder.OpenComponent<Icon>(93);
            builder.AddAttribute(94, "Name", Icons.Upload);
            builder.AddAttribute(95, "Focusable", true);
            builder.AddAttribute(96, "Fill", "var(--dark-grey)");
            builder.AddAttribute(97, "Class", "hover-pointer");
            // Both the icon and the text next to it call UploadCsv, so either one closes the panel
            // and navigates.
            builder.AddAttribute(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => UploadCsv()));
            builder.CloseComponent();
            builder.AddMarkupContent(99, "\r\n            ");
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "hover-pointer");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => UploadCsv()));
            builder.AddAttribute(103, CssScope);
            builder.AddContent(104, "Upload CSV");
            builder.CloseElement();
            builder.AddMarkupContent(105, "\r\n            <div style=\"flex-grow: 1\" b-r723izli4z></div>\r\n            ");
            builder.OpenElement(106, "button");
            builder.AddAttribute(107, "class", "bgc-red");
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Close()));
            builder.AddAttribute(109, CssScope);
            builder.AddContent(110, "Close");
            builder.CloseElement();

            // Update and Checkout appear only when the basket has items. Both buttons share
            // isBusy, so one running request marks both as busy.
            if (basketItems.Count > 0)
            {
                builder.OpenComponent<BusyButton>(111);
                builder.AddAttribute(112, "Text", "Update");
                builder.AddAttribute(113, "ButtonStyle", "bgc-blue");
                builder.AddAttribute(114, "IsBusy", isBusy);
                builder.AddAttribute(115, "Click", EventCallback.Factory.Create(this, UpdateBasket));
                builder.CloseComponent();
                builder.AddMarkupContent(116, "\r\n                ");
                builder.OpenComponent<BusyButton>(117);
                builder.AddAttribute(118, "Text", "Checkout");
                builder.AddAttribute(119, "ButtonStyle", "bgc-green");
                builder.AddAttribute(120, "IsBusy", isBusy);
                builder.AddAttribute(121, "Click", EventCallback.Factory.Create(this, Checkout));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n");

            // The blocker sits outside the panel container, so a click anywhere off the panel
            // closes it.
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "basket-view-blocker");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Close()));
            builder.AddAttribute(126, CssScope);
            builder.CloseElement();
        }

        private void BuildBasketItem(RenderTreeBuilder builder, BasketItem bi)
        {
            builder.OpenElement(16, "li");
            builder.AddAttribute(17, CssScope);
            builder.OpenElement(18, "ul");
            builder.AddAttribute(19, "class", "basket-view-table-item");
            builder.AddAttribute(20, CssScope);

            builder.OpenElement(21, "li");
            builder.AddAttribute(22, "style", "justify-self: flex-start;");
            builder.AddAttribute(23, CssScope);
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "basket-view-table-div");
            // The image filename is placed directly into a CSS url() under content/images/micro/.
            builder.AddAttribute(26, "style", "background-image: url('content/images/micro/" + bi.ImageFilename + "');");
            builder.AddAttribute(27, CssScope);
            builder.AddMarkupContent(28, "\r\n                                    &nbsp;\r\n                                ");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                            ");

            builder.OpenElement(30, "li");
            builder.AddAttribute(31, "style", "flex-grow: 1; flex-shrink: 1; width: calc(100% - 40px - 150px - 1rem);");
            builder.AddAttribute(32, CssScope);
            builder.OpenElement(33, "p");
            builder.AddAttribute(34, CssScope);
            builder.OpenElement(35, "a");
            builder.AddAttribute(36, "href", $"/product/{bi.Url}/{bi.ItemId}");
            // Clicking the product link closes the panel while the normal link navigation goes
            // ahead.
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Close()));
            builder.AddAttribute(38, CssScope);
            builder.AddContent(39, bi.ItemName);
            builder.CloseElement();
            builder.AddMarkupContent(40, "<br b-r723izli4z>");
            builder.AddContent(41, bi.ItemCode);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                            ");

            builder.OpenElement(43, "li");
            builder.AddAttribute(44, "style", "justify-self: flex-end;");
            builder.AddAttribute(45, CssScope);
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "style", "display: flex; flex-wrap: nowrap; gap: 0.5rem; align-items: center;");
            builder.AddAttribute(48, CssScope);

            builder.OpenComponent<Icon>(49);
            builder.AddAttribute(50, "Name", Icons.Remove);
            builder.AddAttribute(51, "Fill", "var(--dark-grey)");
            builder.AddAttribute(52, "Focusable", true);
            builder.AddAttribute(53, "Class", "hover-pointer hover-blue");
            // Minus, plus and typed edits change only tempQuantities. Nothing is sent until Update
            // is clicked.
            builder.AddAttribute(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ReduceItemQty(bi.ItemId)));
            builder.CloseComponent();
            builder.AddMarkupContent(55, "\r\n                                    ");

            builder.OpenElement(56, "input");
            // The input is highlighted while the edited quantity differs from the stored one. For
            // example, with Qty 3 and an edited value of 5 it stays red until the basket reloads
            // with 5.
            builder.AddAttribute(57, "class", tempQuantities[bi.ItemId] != bi.Qty ? "bgc-light-red" : "");
            builder.AddAttribute(58, "type", "number");
            // oninput stores each typed value as it arrives, and onchange then clamps it. For
            // example, typing 2500 stores 2500, and on change CheckQuantities sets it to 2000.
            builder.AddAttribute(59, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CheckQuantities(bi)));
            builder.AddAttribute(60, "min", "1");
            builder.AddAttribute(61, "max", "2000");
            builder.AddAttribute(62, "value", BindConverter.FormatValue(tempQuantities[bi.ItemId], CultureInfo.InvariantCulture));
            builder.AddAttribute(63, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => tempQuantities[bi.ItemId] = value, tempQuantities[bi.ItemId], CultureInfo.InvariantCulture));
            // Tells the renderer that the input itself updates value, so the binding above and the
            // browser's edits stay consistent.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(64, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                                    ");

            builder.OpenComponent<Icon>(66);
            builder.AddAttribute(67, "Name", Icons.Add);
            builder.AddAttribute(68, "Fill", "var(--dark-grey)");
            builder.AddAttribute(69, "Focusable", true);
            builder.AddAttribute(70, "Class", "hover-pointer hover-blue");
            builder.AddAttribute(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => IncreaseItemQty(bi.ItemId)));
            builder.CloseComponent();
            builder.AddMarkupContent(72, "\r\n                                    ");

            builder.OpenComponent<Icon>(73);
            builder.AddAttribute(74, "Name", Icons.Delete);
            builder.AddAttribute(75, "Fill", "var(--dark-grey)");
            builder.AddAttribute(76, "Focusable", true);
            builder.AddAttribute(77, "Class", "hover-pointer hover-blue");
            // Delete, unlike the quantity controls, calls the API at once.
            builder.AddAttribute(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => DeleteFromBasket(bi)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // AutoReset is false, so each Start produces a single Elapsed event 300 ms later.
            basketTimer = new System.Timers.Timer(300);
            basketTimer.AutoReset = false;
            // Copies the true total into the displayed value and re-renders, which lets the
            // spinner show the change after the list has already updated.
            basketTimer.Elapsed += (o, e) =>
            {
                basketTotalDisplay = basketTotal;
                StateHasChanged();
            };

            basketItems = sessionData.Basket.BasketItems;
            UpdateTempQuantities();

            // The total is the sum of DiscountedPrice times Qty. For example, items at 2.50 × 4
            // and 10.00 × 1 give 20.00.
            basketTotal = basketItems.Sum(i => i.DiscountedPrice * i.Qty);
            basketTotalDisplay = basketTotal;

            // The assignment expression both stores the lambda in the field and subscribes it in
            // one step.
            sessionData.MainMenuOpened += mainMenuOpened = (o, e) => Close();
            // OnInitializedAsync must run before BasketChanged can fire, because the handler calls
            // basketTimer.Start and the timer is only created there.
            sessionData.BasketChanged += BasketChanged;
        }

        private void BasketChanged(object o, EventArgs e)
        {
            // The null-conditional guards only sessionData, not Basket. If
            // sessionData.Basket.BasketItems is null, an empty list is used instead.
            basketItems = sessionData?.Basket.BasketItems ?? new List<BasketItem>();
            basketTotal = basketItems.Sum(i => i.DiscountedPrice * i.Qty);

            // Rebuilding from the reloaded items discards any quantity edits not yet sent.
            UpdateTempQuantities();

            StateHasChanged();

            // The list re-renders at once, and the displayed total follows when the timer fires.
            basketTimer.Start();
        }

        public void Dispose()
        {
            // Detaches both SessionData handlers so that later basket or menu events no longer
            // reach this disposed component, then disposes the timer.
            sessionData.BasketChanged -= BasketChanged;
            sessionData.MainMenuOpened -= mainMenuOpened;
            basketTimer.Dispose();
        }

        private void UploadCsv()
        {
            Close();
            nav.NavigateTo("/upload-csv");
        }

        /// <summary>
        /// Does nothing for an unknown id, and never goes below 1, matching the input's min.
        /// </summary>
        private void ReduceItemQty(long itemId)
        {
            if (tempQuantities.ContainsKey(itemId))
            {
                tempQuantities[itemId]--;
                if (tempQuantities[itemId] < 1) tempQuantities[itemId] = 1;
            }
        }

        /// <summary>
        /// Stops at 2000, matching the input's max and CheckQuantities.
        /// </summary>
        private void IncreaseItemQty(long itemId)
        {
            if (tempQuantities.ContainsKey(itemId)) 
            {
                tempQuantities[itemId]++;
                if (tempQuantities[itemId] > 2000) tempQuantities[itemId] = 2000;
            }
        }

        /// <summary>
        /// A new dictionary replaces the old one, so stale ids drop out. Dictionary.Add throws
        /// ArgumentException if two items share an ItemId.
        /// </summary>
        private void UpdateTempQuantities()
        {
            tempQuantities = new Dictionary<long, int>();
            basketItems.ForEach(i => tempQuantities.Add(i.ItemId, i.Qty));
        }

        private void Close()
        {
            // The task from the callback is not awaited, so Close returns before the parent has
            // handled the request.
            RequestClose.InvokeAsync(this);
        }

        bool isBusy = false;
        /// <summary>
        /// Only users in the Admin or TradeUser role reach the API. Anyone else just sees the busy
        /// state set and then cleared.
        /// </summary>
        private async Task UpdateBasket()
        {
            isBusy = true;
            StateHasChanged();
            var authstate = await asp.GetAuthenticationStateAsync();

            if (authstate.User.IsInRole("Admin") || authstate.User.IsInRole("TradeUser"))
            {
                // This is a deferred query over items whose edited quantity differs from the
                // stored one; it is enumerated by Count and again by Select.
                var updatedItems = basketItems.Where(i => i.Qty != tempQuantities[i.ItemId]);

                // When nothing has changed, the busy state is cleared and no request is made.
                if (updatedItems.Count() == 0)
                {
                    isBusy = false;
                    StateHasChanged();
                    return;
                }

                var updatedItemIds = updatedItems.Select(i => i.ItemId).ToList();

                string itemIdString = string.Empty;
                string qtyString = string.Empty;
                // Both lists are built from the same updatedItemIds, so ids and quantities stay
                // aligned by position and each ends with a trailing comma. For example, ids 12 and
                // 40 with quantities 3 and 7 give item_id_list=12,40, and qty_list=3,7,.
                updatedItemIds.ForEach(i => itemIdString += i.ToString() + ",");
                updatedItemIds.ForEach(i => qtyString += tempQuantities[i].ToString() + ",");

                try
                {
                    // The server's reply replaces the whole session basket. If the HTTP request
                    // fails, the basket is left as it was and a notification is shown, and isBusy
                    // is cleared below either way.
                    sessionData.Basket = await http.GetFromJsonAsync<BasketClient>("api/basket/update_basket_qty/?item_id_list=" + itemIdString + "&qty_list=" + qtyString);
                }
                catch (HttpRequestException)
                {
                    sessionData.ShowNotifiction("Error", "The basket could not be updated.");
                }
            }

            isBusy = false;
            StateHasChanged();
        }

        private async Task RemoveFromBasket(BasketItem bi)
        {
            isBusy = true;
            StateHasChanged();
            var authstate = await asp.GetAuthenticationStateAsync();

            if (authstate.User.IsInRole("Admin") || authstate.User.IsInRole("TradeUser"))
            {
                sessionData.Basket = await http.GetFromJsonAsync<BasketClient>($"api/basket/remove_from_basket/?item_id={bi.ItemId}&qty=1");
            }

            isBusy = false;
            StateHasChanged();
        }

        private async Task AddToBasket(BasketItem bi)
        {
            isBusy = true;
            StateHasChanged();
            var authstate = await asp.GetAuthenticationStateAsync();

            if (authstate.User.IsInRole("Admin") || authstate.User.IsInRole("TradeUser"))
            {
                sessionData.Basket = await http.GetFromJsonAsync<BasketClient>($"api/basket/add_to_basket/?item_id={bi.ItemId}&qty=1");
            }

            isBusy = false;
            StateHasChanged();
        }

        /// <summary>
        /// Removes the whole line through the API rather than lowering its quantity, and replaces
        /// the session basket with the reply.
        /// </summary>
        private async Task DeleteFromBasket(BasketItem bi)
        {
            isBusy = true;
            StateHasChanged();

            var authstate = await asp.GetAuthenticationStateAsync();
            if (authstate.User.IsInRole("Admin") || authstate.User.IsInRole("TradeUser"))
            {
                sessionData.Basket = await http.GetFromJsonAsync<BasketClient>($"api/basket/delete_from_basket/?item_id={bi.ItemId}");
            }

            isBusy = false;
            StateHasChanged();
        }

        /// <summary>
        /// Closes the panel before navigating to the first checkout step.
        /// </summary>
        private void Checkout()
        {
            Close();
            nav.NavigateTo("/checkout/1");
        }

        /// <summary>
        /// Runs on the input's change event and pulls a typed value back into the 1 to 2000 range.
        /// For example, 0 becomes 1 and 2001 becomes 2000.
        /// </summary>
        private void CheckQuantities(BasketItem bi)
        {
            if (tempQuantities[bi.ItemId] < 1)
            {
                tempQuantities[bi.ItemId] = 1;
            }
            else if (tempQuantities[bi.ItemId] > 2000) tempQuantities[bi.ItemId] = 2000;
        }
    }
}
