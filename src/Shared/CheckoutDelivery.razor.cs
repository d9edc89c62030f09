/*
 * Lets a checkout user pick a delivery address and a postage service, enter a PO number and, for
 * proforma accounts, edit a billing address, reporting each choice back to the parent through
 * event callbacks. The parent supplies the lists and current selections as parameters.
 * OnParametersSet copies the selected objects' ids into two private id properties, whose setters
 * look up the matching object and raise the change callback. Picking a postage charge also
 * computes an estimated delivery date by skipping weekends and holidays fetched from the server.
 * The dropdowns bind to the same id properties, so user choices and parameter syncs take one path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    public class CheckoutDelivery : ComponentBase
    {
        [Parameter]
        public List<CustomerLocation> CustomerLocations { get; set; }
        [Parameter]
        public List<PostageCharge> PostageCharges { get; set; }
        [Parameter]
        public CustomerLocation SelectedLocation { get; set; }
        [Parameter]
        public PostageCharge SelectedPostageCharge { get; set; }
        [Parameter]
        public EventCallback<CustomerLocation> SelectedLocationChanged { get; set; }
        [Parameter]
        public EventCallback<PostageCharge> SelectedPostageChargeChanged { get; set; }
        [Parameter]
        public EventCallback<string> PoNumChanged { get; set; }
        [Parameter]
        public AccountInfo AccountInfo { get; set; }
        [Parameter]
        public List<BasketItem> InStockItems { get; set; }

        [Parameter]
        public string PoNum { get; set; }

        [Parameter]
        public BillingAddress BillingAddress { get; set; }
        [Parameter]
        public EventCallback<bool> ValidStateChanged { get; set; }
        
        [Inject]
        private Settings settings { get; set; }
        [Inject]
        private SessionData session { get; set; }
        [Inject]
        private AuthenticationStateProvider asp { get; set; }
        [Inject] 
        private HttpClient http { get; set; }

        /// <summary>
        /// Backing fields for the bound dropdown ids. A value of -1 means no postage charge has
        /// been synced yet, and OnParametersSet checks for it before defaulting to the first
        /// charge.
        /// </summary>
        private string _selectedLocationId;
        private long _selectedPostageChargeId = -1;
        /// <summary>
        /// Setting the id, from the dropdown binder or from OnParametersSet, immediately resolves
        /// SelectedLocation and notifies the parent. The id must match some location's Id, or the
        /// First lookup in LocationChanged throws.
        /// </summary>
        private string SelectedLocationId
        {
            get => _selectedLocationId;
            set
            {
                _selectedLocationId = value;
                LocationChanged();
            }
        }
        
        /// <summary>
        /// Works like SelectedLocationId, but setting it also starts a new delivery-date estimate
        /// before the parent is told about the new charge.
        /// </summary>
        private long SelectedPostageChargeId
        {
            get => _selectedPostageChargeId;
            set
            {
                _selectedPostageChargeId = value;
                PostageChanged();
            }
        }

        /// <summary>
        /// DateTime.MinValue means no estimate. The render hides the estimate line while it holds
        /// this value, and a failed date lookup resets it to this value.
        /// </summary>
        private DateTime deliveryDate = DateTime.MinValue;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "display: flex; flex-wrap: wrap; justify-content: space-between;");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "style", "width: 50%; min-width: 300px; justify-self: flex-start; padding-right: 1rem;");

            // The address column renders only after a location id has been synced, so the dropdown
            // always has a value to show.
            if (CustomerLocations != null && SelectedLocationId != null)
            {
                __builder.AddMarkupContent(4, "<h3>Delivery Address</h3>\r\n            ");
                __builder.AddMarkupContent(5, "<p>Please select your delivery address.</p>\r\n            ");
                __builder.OpenElement(6, "select");
                __builder.AddAttribute(7, "class", "checkout-delivery-select");
                __builder.AddAttribute(8, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(SelectedLocationId));
                // The onchange binder writes through the SelectedLocationId setter, so choosing an
                // address runs LocationChanged.
                __builder.AddAttribute(9, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => SelectedLocationId = __value, SelectedLocationId));
                __builder.SetUpdatesAttributeName("value");
                foreach (var location in CustomerLocations)
                {
                    __builder.OpenElement(10, "option");
                    __builder.AddAttribute(11, "value", location.Id);
                    __builder.AddContent(12, location.Description);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n            ");
                __builder.OpenElement(14, "p");

                // Each address part gets its own line only when it is non-empty, so blank fields
                // leave no empty lines.
                if (!string.IsNullOrEmpty(SelectedLocation.Name))
                {
                    __builder.OpenElement(15, "span");
                    __builder.AddAttribute(16, "style", "font-weight: 500;");
                    __builder.AddContent(17, SelectedLocation.Name);
                    __builder.AddMarkupContent(18, "<br>");
                    __builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(SelectedLocation.Addr1))
                {
                    __builder.AddContent(19, SelectedLocation.Addr1);
                    __builder.AddMarkupContent(20, "<br>");
                }

                if (!string.IsNullOrEmpty(SelectedLocation.Addr2))
                {
                    __builder.AddContent(21, SelectedLocation.Addr2);
                    __builder.AddMarkupContent(22, "<br>");
                }

                if (!string.IsNullOrEmpty(SelectedLocation.Addr3))
                {
                    __builder.AddContent(23, SelectedLocation.Addr3);
                    __builder.AddMarkupContent(24, "<br>");
                }

                if (!string.IsNullOrEmpty(SelectedLocation.Addr4))
                {
                    __builder.AddContent(25, SelectedLocation.Addr4);
                    __builder.AddMarkupContent(26, "<br>");
                }

                if (!string.IsNullOrEmpty(SelectedLocation.PostCode))
                {
                    __builder.AddContent(27, SelectedLocation.PostCode);
                    __builder.AddMarkupContent(28, "<br>");
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n            ");
                __builder.AddMarkupContent(30, "<h3>PO Number/Ref</h3>\r\n            ");
                __builder.OpenElement(31, "input");
                __builder.AddAttribute(32, "style", "margin-bottom: 1.5rem;");
                __builder.AddAttribute(33, "type", "text");
                __builder.AddAttribute(34, "maxlength", "20");
                // PoNum is updated on every keystroke by the oninput binder below. The parent is
                // told only on change, which fires after those inputs, so it receives the value
                // already typed.
                __builder.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, e => PoNumChanged.InvokeAsync(PoNum)));
                __builder.AddAttribute(36, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(PoNum));
                __builder.AddAttribute(37, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => PoNum = __value, PoNum));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                
                // Billing address editing appears only for proforma accounts. The editor's
                // validity flag is passed straight to the parent through ValidStateChanged.
                if (AccountInfo.IsProforma)
                {
                    __builder.AddMarkupContent(38, "<h3>Billing Address</h3>\r\n                ");
                    __builder.AddMarkupContent(39, "<p>Please make sure your billing address is correct before proceeding to payment.</p>\r\n                ");
                    __builder.OpenComponent<Website.Client.Shared.BillingAddressEditor>(40);
                    __builder.AddAttribute(41, "BillingAddress", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Website.Shared.BillingAddress>(BillingAddress));
                    __builder.AddAttribute(42, "ValidChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, ValidStateChanged)));
                    __builder.CloseComponent();
                }
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\r\n    ");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "style", "width: 50%; min-width: 300px; justify-self: flex-end;");

            // The delivery service column needs both a postage charge list and at least one
            // in-stock basket item.
            if (PostageCharges != null && InStockItems.Count > 0)
            {
                __builder.AddMarkupContent(46, "<h3>Delivery Service</h3>\r\n            ");
                __builder.AddMarkupContent(47, "<p>Please select your delivery service options.</p>\r\n            ");
                __builder.OpenElement(48, "select");
                __builder.AddAttribute(49, "class", "checkout-delivery-select");
                __builder.AddAttribute(50, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(SelectedPostageChargeId));
                // The binder converts the chosen option value to long and assigns it through
                // SelectedPostageChargeId, which reruns PostageChanged.
                __builder.AddAttribute(51, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<long>(this, __value => SelectedPostageChargeId = __value, SelectedPostageChargeId));
                __builder.SetUpdatesAttributeName("value");
                foreach (var pCharge in PostageCharges)
                {
                    __builder.OpenElement(52, "option");
                    __builder.AddAttribute(53, "value", pCharge.Id);
                    // Shows the service and its price with thousands separators and two decimals;
                    // for example, a price of 1234.5 shows as £1,234.50.
                    __builder.AddContent(54, $"{pCharge.Service} - £{pCharge.Price:#,##0.00}");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(55, "\r\n            ");
                __builder.AddMarkupContent(56, "<p>Same day dispatch cut-off is 12:30pm. Orders placed after this time are not guaranteed to leave us the same day.</p>");

                if (!string.IsNullOrEmpty(SelectedPostageCharge.Description))
                {
                    __builder.OpenElement(57, "p");
                    __builder.AddContent(58, SelectedPostageCharge.Description);
                    __builder.CloseElement();
                }

                // The estimate line appears only after GetDeliveryDate has stored a date.
                if (deliveryDate != DateTime.MinValue)
                {
                    __builder.OpenElement(59, "p");
                    __builder.AddContent(60, "Delivery Estimate: ");
                    __builder.AddContent(61, $"{deliveryDate:dd/MM/yyyy}");
                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Resolves the id to its location object and raises SelectedLocationChanged. First throws
        /// when no location has that id. The callback's task is not awaited here.
        /// </summary>
        private void LocationChanged()
        {
            SelectedLocation = CustomerLocations.First(i => i.Id == _selectedLocationId);
            SelectedLocationChanged.InvokeAsync(SelectedLocation);
        }
        
        /// <summary>
        /// Resolves the postage charge, recomputes the delivery estimate, then notifies the parent.
        /// Any exception from the date lookup, such as a failed request, clears the estimate to
        /// MinValue instead of propagating, and the parent is notified in both cases. Callers of
        /// the setter do not wait for this to finish.
        /// </summary>
        private async void PostageChanged()
        {
            SelectedPostageCharge = PostageCharges.First(i => i.Id == _selectedPostageChargeId);
            try
            {
                await GetDeliveryDate();
            }
            catch (Exception)
            {
                deliveryDate = DateTime.MinValue;
            }
            await SelectedPostageChargeChanged.InvokeAsync(SelectedPostageCharge);
        }

        /// <summary>
        /// Works in whole days from today. Dispatch moves forward past weekends and holidays. If
        /// dispatch is still today but the cut-off has passed, it moves to the next working day.
        /// Delivery then adds ServiceDays and rolls past any weekend or holiday it lands on. For
        /// example, on a Friday after the cut-off with one service day and no holidays, dispatch
        /// becomes Monday and delivery Tuesday.
        /// </summary>
        private async Task GetDeliveryDate()
        {
            // With no charge selected it returns early and leaves any earlier estimate in place.
            if (SelectedPostageCharge == null)
            {
                return;
            }
            
            var now = DateTime.Today;
            // Holidays are requested for today's date. Contains matches exact DateTime values, so
            // a holiday counts only if its Date equals midnight of that day, as the Today-based
            // dates here are.
            var holidays = (await http.GetFromJsonAsync<List<Holiday>>($"api/basket/get_holidays/?date={now:yyyy-MM-dd}"))!.Select(i => i.Date).ToList();
            var day = new TimeSpan(1, 0, 0, 0);
            var dispatchDate = now;
            while (dispatchDate.DayOfWeek == DayOfWeek.Saturday || dispatchDate.DayOfWeek == DayOfWeek.Sunday || holidays.Contains(dispatchDate))
            {
                dispatchDate += day;
            }

            // The cut-off is checked only when dispatch would be today. A weekend or holiday start
            // has already pushed dispatch to a later day, so the cut-off no longer matters then.
            if (!settings.IsBeforeNextDayCutOff() && dispatchDate == now)
            {
                dispatchDate += day;
                
                while (dispatchDate.DayOfWeek == DayOfWeek.Saturday || dispatchDate.DayOfWeek == DayOfWeek.Sunday || holidays.Contains(dispatchDate))
                {
                    dispatchDate += day;
                }
            }

            // ServiceDays are calendar days, and only the day delivery lands on is checked. For
            // example, a Friday dispatch with two service days lands on Sunday, which then rolls
            // forward to Monday.
            var deliveryDate = dispatchDate + new TimeSpan(SelectedPostageCharge.ServiceDays, 0, 0, 0);

            while (deliveryDate.DayOfWeek == DayOfWeek.Saturday || deliveryDate.DayOfWeek == DayOfWeek.Sunday || holidays.Contains(deliveryDate))
            {
                deliveryDate += day;
            }
            
            // The local variable shadows the field, so the result is written through this.
            this.deliveryDate = deliveryDate;
        }

        /// <summary>
        /// Keeps the private ids in step with the selections the parent passes, so the dropdowns
        /// show them. The id setters then send the resolved objects back to the parent through the
        /// change callbacks.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (CustomerLocations != null && SelectedLocation != null && SelectedLocationId != SelectedLocation.Id)
            {
                // The ?? falls back to the first location when the selected location has no Id.
                // First throws if the list is empty.
                SelectedLocationId = SelectedLocation.Id ?? CustomerLocations.First().Id;
            }
            
            if (PostageCharges != null && SelectedPostageCharge != null && SelectedPostageChargeId != SelectedPostageCharge.Id)
            {
                SelectedPostageChargeId = SelectedPostageCharge.Id;
            }

            // When the parent has no postage charge selected yet, the first charge is picked. This
            // happens only while the id is still -1: with SelectedPostageCharge null, the
            // right-hand side is always -1. The setter then reports the default to the parent.
            if (PostageCharges != null && SelectedPostageCharge == null)
            {
                if (SelectedPostageChargeId == (SelectedPostageCharge?.Id ?? -1))
                {
                    SelectedPostageChargeId = PostageCharges.First().Id;
                }
            }
        }
    }
}
