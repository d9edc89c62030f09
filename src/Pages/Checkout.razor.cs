/*
 * Drives a three-stage checkout wizard for a signed-in user, with the stage taken from the route
 * parameter and moved forward or back by navigating to /checkout/{n}. On first load it fetches
 * account info and the billing address, and replaces the session basket with the result of an
 * invalid-item cleanup. Its BasketChanged handler rebuilds everything derived from the basket: the
 * in-stock and out-of-stock split, delivery locations, postage charges and VAT. Button labels and
 * enabled flags are recomputed from the stage and these fields, and Next at stage 3 submits the
 * order. Dispose detaches the handler from the session.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Pages;

[Authorize]
[Layout(typeof(Shared.MainLayout))]
public partial class Checkout : IDisposable
{
    /// <summary>
    /// Copy of the session basket, re-read in the handler whenever the session reports a change.
    /// </summary>
    private BasketClient basket;
    /// <summary>
    /// Built from clones by GetInAndOutOfStockItems, so each basket line may be split between this
    /// list and the out-of-stock list.
    /// </summary>
    private List<BasketItem> inStockItems;
    private List<BasketItem> outOfStockItems;
    private string prevButtonMsg;
    private string nextButtonMsg;
    private bool prevButtonEnabled;
    private bool nextButtonEnabled;
    private List<CustomerLocation> customerLocations;
    private List<PostageCharge> postageCharges;
    private string sageAccount;
    private AccountInfo accountInfo;
    private decimal vat;
    private BillingAddress billingAddress;
    private bool billingAddressValid;
    private string poNum;
    private bool busy;
    private SubmitOrderResults results;
    /// <summary>
    /// These three counters only feed the console trace messages.
    /// </summary>
    private int paramsCount;
    private int initCount;
    private int basketCount;
    private bool termsAccepted;
    /// <summary>
    /// Cleared once OnParametersSetAsync has parsed a stage.
    /// </summary>
    private bool loading = true;

    private CustomerLocation SelectedLocation { get; set; }

    private PostageCharge SelectedPostageCharge { get; set; }

    /// <summary>
    /// Route text parsed with int.Parse, so a non-numeric value throws FormatException.
    /// </summary>
    [Parameter]
    public string Stage { get; set; }

    [Inject]
    private AuthenticationStateProvider asp { get; set; }

    [Inject]
    private NavigationManager nav { get; set; }

    [Inject]
    private SessionData session { get; set; }

    [Inject]
    private HttpClient http { get; set; }

    /// <summary>
    /// Defaults to 1 for the redirect when no stage is in the route; SubmitOrder sets it to 4.
    /// </summary>
    private int stage { get; set; } = 1;

    protected override async Task OnInitializedAsync()
    {
        Console.WriteLine($"Init called {++initCount} times.");
        basket = session.Basket;
        accountInfo = await http.GetFromJsonAsync<AccountInfo>("api/account/get_account_info");
        // The handler is attached before session.Basket is replaced, so a change raised by that
        // assignment reaches BasketChanged.
        session.BasketChanged += BasketChanged;
        session.Basket = await http.GetFromJsonAsync<BasketClient>("api/basket/remove_invalid_items");
        billingAddress = await http.GetFromJsonAsync<BillingAddress>("api/basket/get_billing_address");
        SetButtonState();
    }

    protected override async Task OnParametersSetAsync()
    {
        Console.WriteLine($"ParamsSet called {++paramsCount} times.");
        // With no stage in the route the page navigates to /checkout/1 and returns before parsing.
        if (Stage == null)
        {
            nav.NavigateTo($"/checkout/{stage}");
            return;
        }

        stage = int.Parse(Stage);

        if (basket == null)
        {
            basket = session.Basket;
        }

        loading = false;
        SetButtonState();
        StateHasChanged();
    }

    /// <summary>
    /// Maps stage plus basket and account flags to the two button tuples. Back is disabled only at
    /// stage 1. At stage 3 a proforma account needs a valid billing address and accepted terms,
    /// while other accounts need only accepted terms. For example, stage 3, proforma, valid
    /// address, terms unticked gives ("Back", true, "Pay Now", false). Any other stage value
    /// throws.
    /// </summary>
    private void SetButtonState()
    {
        bool hasInStock = inStockItems.Count > 0;
        bool hasOutOfStock = outOfStockItems.Count > 0;
        bool hasItems = hasInStock | hasOutOfStock;
        bool isProforma = accountInfo?.IsProforma ?? false;

        (prevButtonMsg, prevButtonEnabled, nextButtonMsg, nextButtonEnabled) = stage switch
        {
            1 when hasItems => ("Back", false, "Backorders", true),
            1 => ("Back", false, "Backorders", false),
            2 when hasItems => ("Back", true, "Delivery Options", true),
            2 => ("Back", true, "Delivery Options", false),
            3 when hasItems && isProforma && billingAddressValid && termsAccepted => ("Back", true, "Pay Now", true),
            3 when hasItems && isProforma && billingAddressValid => ("Back", true, "Pay Now", false),
            3 when hasItems && isProforma => ("Back", true, "Pay Now", false),
            3 when hasItems && termsAccepted => ("Back", true, "Place Order", true),
            3 => ("Back", true, "Place Order", false),
            _ => throw new Exception("Invalid state error")
        };
    }

    private void TermsChanged(ChangeEventArgs e)
    {
        // A null event or value is read as "false".
        termsAccepted = bool.Parse(e?.Value?.ToString() ?? "false");
        SetButtonState();
    }

    /// <summary>
    /// Items are split first because GetPostageCharges and CalcVat read inStockItems, and addresses
    /// come before postage because postage is fetched per selected location.
    /// </summary>
    private async void BasketChanged(object o, EventArgs e)
    {
        Console.WriteLine($"BasketChanged called {++basketCount} times.");
        basket = session.Basket;
        GetInAndOutOfStockItems();
        await GetAddresses();
        await GetPostageCharges();
        CalcVat();
        StateHasChanged();
    }

    public void Dispose()
    {
        // Detaching stops the session from calling back into this component after it is disposed.
        session.BasketChanged -= BasketChanged;
    }

    private async void LocationChanged()
    {
        await GetPostageCharges();
        CalcVat();
        StateHasChanged();
    }

    /// <summary>
    /// VAT is charged only for country code GB: each in-stock line's price times quantity times its
    /// rate, plus 20% of postage when any in-stock item exists. Example: one line at 10 × 3 with
    /// rate 0.2 gives 6, and postage 5 adds 1, so vat is 7. Otherwise vat is zero.
    /// </summary>
    private void CalcVat()
    {
        if (accountInfo != null && inStockItems != null && SelectedPostageCharge != null)
        {
            if (accountInfo.CountryCode2 == "GB")
            {
                vat = inStockItems.Sum(i => i.DiscountedPrice * i.Qty * i.VatRate)
                      + (inStockItems.Count > 0 ? SelectedPostageCharge.Price : decimal.Zero) * 0.2m;
                return;
            }

            vat = default;
            return;
        }

        vat = default;
    }

    /// <summary>
    /// Example: Stock 5, Qty 8 gives remaining −3, so an in-stock clone with Qty 5 and an
    /// out-of-stock clone with Qty 3. With Stock 0 only the out-of-stock clone with Qty 8 is added.
    /// </summary>
    private void GetInAndOutOfStockItems()
    {
        inStockItems = new List<BasketItem>();
        outOfStockItems = new List<BasketItem>();

        foreach (BasketItem item in basket.BasketItems)
        {
            int remaining = item.Stock - item.Qty;
            if (remaining >= 0)
            {
                inStockItems.Add(CloneBasketItem(item, item.Qty));
            }
            else
            {
                if (item.Stock > 0)
                {
                    inStockItems.Add(CloneBasketItem(item, item.Stock));
                }
                outOfStockItems.Add(CloneBasketItem(item, Math.Abs(remaining)));
            }
        }
    }

    /// <summary>
    /// Returns a new item so that changing the quantity leaves the session basket's item untouched.
    /// </summary>
    private BasketItem CloneBasketItem(BasketItem bi, int newQty)
    {
        return new BasketItem
        {
            Discount = bi.Discount,
            DiscountedPrice = bi.DiscountedPrice,
            Eta = bi.Eta,
            Id = bi.Id,
            ImageFilename = bi.ImageFilename,
            ItemCode = bi.ItemCode,
            ItemId = bi.ItemId,
            ItemName = bi.ItemName,
            ModelCodeSingle = bi.ModelCodeSingle,
            Url = bi.Url,
            Qty = newQty,
            Stock = bi.Stock,
            UnitPrice = bi.UnitPrice,
            UserId = bi.UserId,
            VatRate = bi.VatRate
        };
    }

    private void PrevButtonClicked()
    {
        if (stage == 1)
        {
            return;
        }
        // Only the URL changes; OnParametersSetAsync then parses the new stage.
        nav.NavigateTo($"/checkout/{stage - 1}");
    }

    private void NextButtonClicked()
    {
        // At the last stage Next submits instead of navigating.
        if (stage == 3)
        {
            SubmitOrder();
            return;
        }
        nav.NavigateTo($"/checkout/{stage + 1}");
    }

    private async Task ApplyVoucher()
    {
        // The code is escaped, with null sent as empty, and the server's basket replaces the
        // session one.
        BasketClient updated = await http.GetFromJsonAsync<BasketClient>("api/basket/apply_voucher/?code=" + Uri.EscapeDataString(basket.VoucherCode ?? string.Empty));
        Console.WriteLine($"Basket = UserId: {updated.UserId}, VoucherCode: {updated.VoucherCode}, VoucherDiscount: {updated.VoucherDiscount}");
        session.Basket = updated;
    }

    private async void SubmitOrder()
    {
        // Stage 4 and busy are rendered before any request is made.
        stage = 4;
        busy = true;
        StateHasChanged();

        await http.PostAsJsonAsync("api/basket/update_billing_address", billingAddress);

        // −1 is sent when nothing is in stock or no postage charge is selected.
        long postageId = inStockItems.Count == 0 ? -1L : SelectedPostageCharge?.Id ?? -1L;
        results = await http.GetFromJsonAsync<SubmitOrderResults>(
            $"api/basket/submit_order/?del_addr_id={SelectedLocation?.Id}&postage_id={postageId}&po_num={Uri.EscapeDataString(poNum ?? string.Empty)}");

        // The basket is reloaded from the server after submission.
        session.Basket = await http.GetFromJsonAsync<BasketClient>("api/basket/get_basket");

        if (!string.IsNullOrEmpty(results?.ExceptionMessage))
        {
            Console.WriteLine(results.ExceptionMessage);
        }

        busy = false;
        StateHasChanged();

        // Only a Redirect result navigates, to the URL the server returned.
        if (results.Result == SubmitPaymentResult.Redirect)
        {
            nav.NavigateTo(results.NextUrl);
        }
    }

    private void GoHome()
    {
        nav.NavigateTo("/");
    }

    private async Task GetAddresses()
    {
        AuthenticationState authState = await asp.GetAuthenticationStateAsync();
        // The account code comes from the "sageaccount" claim, and without it there are no
        // locations.
        Claim accountClaim = authState.User.Claims.FirstOrDefault(i => i.Type == "sageaccount");
        sageAccount = accountClaim?.Value;

        if (!string.IsNullOrEmpty(sageAccount))
        {
            customerLocations = await http.GetFromJsonAsync<List<CustomerLocation>>("api/account/get_customer_locations/?account_code=" + sageAccount);
        }
        else
        {
            customerLocations = null;
        }

        string defaultAddressId = await http.GetStringOrNull("api/account/get_default_address");
        // The default address is preferred, falling back to the first location.
        SelectedLocation = customerLocations?.FirstOrDefault(i => i.Id == defaultAddressId);
        if (SelectedLocation == null)
        {
            SelectedLocation = customerLocations?.FirstOrDefault();
        }

        // This is not awaited, so postage loading continues after this method returns.
        LocationChanged();
    }

    private async Task GetPostageCharges()
    {
        // With no in-stock items there is no postage, but a null list still proceeds to the fetch.
        if (inStockItems != null && inStockItems.Count == 0)
        {
            SelectedPostageCharge = null;
            return;
        }

        if (SelectedLocation != null)
        {
            try
            {
                postageCharges = await http.GetFromJsonAsync<List<PostageCharge>>("api/basket/get_postage_charges/?location_id=" + SelectedLocation.Id);
            }
            catch
            {
                Console.WriteLine("Error getting postage charges.");
                postageCharges = null;
            }

            // A failed fetch clears the selection, an existing choice is kept if its id is still
            // offered, and otherwise the first charge is taken.
            if (postageCharges == null)
            {
                SelectedPostageCharge = null;
            }
            else if (SelectedPostageCharge == null)
            {
                SelectedPostageCharge = postageCharges.First();
            }
            else if (postageCharges.Select(i => i.Id).Contains(SelectedPostageCharge.Id))
            {
                SelectedPostageCharge = postageCharges.First(i => i.Id == SelectedPostageCharge.Id);
            }
            else
            {
                SelectedPostageCharge = postageCharges.First();
            }

            CalcVat();
            StateHasChanged();
        }
    }
}
