/*
 * A kit-builder page: it loads builder items, stage names and account info, then fetches a
 * discount for the first item's product group and works out a discounted "from" trade price for
 * each of the two kit types. Picking a kit in KitChanged narrows items and stages to that kit type
 * and seeds basketItems with its mandatory items; each ClassifiedKitStage reports clicks through
 * SelectionChanged, which rebuilds basketItems and its price. AddToBasket checks roles, dealer
 * codes and the one-pick-per-stage rule in Verify, posts one unit of each item code, and replaces
 * the session basket with the server's reply. GetDiscount must run before CalcPrices and
 * CalcBasketPrice, since both read productGroupDiscount.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages {
    [Authorize(Roles = "Admin,TradeUser")]
    [Route("/classified-builder")]
    [Layout(typeof(MainLayout))]
    public class ClassifiedBuilder : ComponentBase {
        /// <summary>
        /// Added as a bare attribute to every element built here, matching the same attribute
        /// inside the markup strings, so all of the page's markup carries the same scope marker.
        /// </summary>
        private const string CssScope = "b-wnokot030m";

        /// <summary>
        /// Awaited in AddToBasket, but the role checks there read the state from the injected
        /// provider instead.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState> AuthStateTask { get; set; } = null!;

        [Inject]
        private SessionData sd { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider asp { get; set; } = null!;

        [Inject]
        private HttpClient client { get; set; } = null!;

        /// <summary>
        /// Every item for both kit types as the server returned it; Reset clears Selected on each
        /// one.
        /// </summary>
        private List<ClassifiedBuilderItem> builderItems = new();
        private List<ClassifiedBuilderStageName> stageNames = new();
        /// <summary>
        /// The items the kit will contain: the mandatory items of the current kit type plus every
        /// selected item. It feeds ClassifiedBasket, the basket prices and the post in AddToBasket.
        /// </summary>
        private List<ClassifiedBuilderItem> basketItems = new();
        /// <summary>
        /// All builder items of the chosen kit type, selected or not, handed to each stage
        /// component.
        /// </summary>
        private List<ClassifiedBuilderItem> selectedItems = new();
        /// <summary>
        /// The stages of the chosen kit type; each one renders a stage component and is checked by
        /// Verify.
        /// </summary>
        private List<ClassifiedBuilderStageName> selectedStageNames = new();
        private ClassifiedBuilderStageName stageName = new();
        /// <summary>
        /// Null when the account request fails; passed as is to Helpers.DealerCodeMatch for every
        /// basket item.
        /// </summary>
        private AccountInfo? accountInfo;
        /// <summary>
        /// Null until a kit is chosen and again after Reset; while null, no stages or Reset/Add
        /// buttons render.
        /// </summary>
        private ClassifiedKitType? kitType;
        private bool valid = false;
        private bool kitComplete = false;
        /// <summary>
        /// Used as a fraction off trade prices: 0.1 multiplies them by 0.9. Retail prices never use
        /// it.
        /// </summary>
        private decimal productGroupDiscount = 0;
        private decimal hubKitTradePrice = 0m;
        private decimal wheelsKitTradePrice = 0m;
        private decimal hubKitRetailPrice = 0m;
        private decimal wheelsKitRetailPrice = 0m;
        private decimal basketTradePrice = 0;
        private decimal basketRetailPrice = 0;
        /// <summary>
        /// Set only once OnParametersSetAsync has loaded data and computed prices; until then only
        /// the loader renders.
        /// </summary>
        private bool loaded = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            if (!loaded) {
                // Sequence numbers must stay fixed for each call site so the renderer can diff
                // frames; the loader uses a number that appears nowhere else.
                builder.OpenComponent<Loader>(53);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page page-shadow pad2");
            builder.AddAttribute(2, "style", "height: calc(100% - var(--page-top)); background-color: white;");
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");
            builder.AddAttribute(6, CssScope);
            builder.AddMarkupContent(7, "<img class=\"title\" src=\"content/site-images/classified_parts_picker.svg\" title=\"Classified Parts Picker\" b-wnokot030m>\r\n        ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "item-div");
            builder.AddAttribute(10, CssScope);
            builder.OpenComponent<ClassifiedBasket>(11);
            builder.AddAttribute(12, "BasketItems", basketItems);
            builder.AddAttribute(13, "TradePrice", basketTradePrice);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "stage-container");
            builder.AddAttribute(17, CssScope);
            builder.AddMarkupContent(18, "<h2 b-wnokot030m>Choose Kit</h2>\r\n            ");
            builder.AddMarkupContent(19, "<div class=\"kit-buttons\" b-wnokot030m><img src=\"content/site-images/classified_hub_only_kit.jpg\" b-wnokot030m>\r\n                <img src=\"content/site-images/classified_wheels_kit.jpg\" b-wnokot030m></div>\r\n            ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "kit-buttons");
            builder.AddAttribute(22, CssScope);

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KitChanged(ClassifiedKitType.Personal)));
            // Each kit button is disabled once the other kit is chosen, so moving from one kit to
            // the other takes a Reset, which sets kitType back to null and enables both.
            builder.AddAttribute(25, "disabled", kitType == ClassifiedKitType.Professional);
            builder.AddAttribute(26, CssScope);
            builder.AddMarkupContent(27, "\r\n                    Hub Only Kit - From ");
            // Shows the discounted trade price from CalcPrices, not the retail price.
            builder.AddContent(28, $"£{hubKitTradePrice:#,##0.00}");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                ");

            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KitChanged(ClassifiedKitType.Professional)));
            builder.AddAttribute(32, "disabled", kitType == ClassifiedKitType.Personal);
            builder.AddAttribute(33, CssScope);
            builder.AddMarkupContent(34, "\r\n                    Wheels Kit - From ");
            builder.AddContent(35, $"£{wheelsKitTradePrice:#,##0.00}");
            builder.CloseElement();

            builder.CloseElement();

            if (kitType.HasValue) {
                foreach (var stage in selectedStageNames) {
                    builder.OpenComponent<ClassifiedKitStage>(36);
                    builder.AddAttribute(37, "KitType", kitType);
                    builder.AddAttribute(38, "BuilderItems", selectedItems);
                    builder.AddAttribute(39, "StageName", stage);
                    // SelectionChanged takes no argument, so the clicked item is ignored and the
                    // basket is rebuilt from the Selected flags instead.
                    builder.AddAttribute(40, "ClickCallback", EventCallback.Factory.Create<ClassifiedBuilderItem>(this, SelectionChanged));
                    builder.CloseComponent();
                }

                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "button-group");
                builder.AddAttribute(43, CssScope);

                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
                builder.AddAttribute(46, CssScope);
                builder.AddContent(47, "Reset");
                builder.CloseElement();
                builder.AddMarkupContent(48, "\r\n                    ");

                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToBasket));
                builder.AddAttribute(51, CssScope);
                builder.AddContent(52, "Add to Basket");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs on every parameter set, reloading all data from the server. The discount is fetched
        /// before CalcPrices because both the kit prices and the basket price read it.
        /// </summary>
        protected override async Task OnParametersSetAsync() {
            (builderItems, stageNames, accountInfo) = await GetItems();
            productGroupDiscount = await GetDiscount();
            (hubKitTradePrice, hubKitRetailPrice, wheelsKitTradePrice, wheelsKitRetailPrice) = CalcPrices();
            CalcBasketPrice();
            SetRequiredItems();
            loaded = true;
        }

        /// <summary>
        /// Rebuilds the basket from scratch so that deselected items drop out: it starts from the
        /// mandatory items of the current kit and adds each item in selectedItems whose Selected
        /// flag is set.
        /// </summary>
        private void SelectionChanged() {
            basketItems.Clear();
            SetRequiredItems();
            selectedItems.Where(i => i.Selected).ToList().ForEach(i => basketItems.Add(i));
            CalcBasketPrice();
            StateHasChanged();
        }

        private async Task AddToBasket() {
            var user = (await AuthStateTask).User;
            var res = await asp.GetAuthenticationStateAsync();
            if (!res.User.IsInRole("Admin") && !res.User.IsInRole("TradeUser")) {
                sd.ShowNotifiction("Not Authorized", "Item could not be added to basket.");
                return;
            }
            // A dealer-code mismatch on any single item blocks the whole kit, not just that item.
            if (basketItems.Select(i => i.StockItem).Any(i => !Helpers.DealerCodeMatch(accountInfo, i))) {
                sd.ShowNotifiction("Not Authorized", "Item could not be added to basket.");
                return;
            }

            // Runs after the role and dealer checks, so a user who fails those sees no stage
            // errors.
            var (verified, errMsg) = Verify();

            if (!verified) {
                sd.ShowModalDialog("Error", errMsg, Services.DialogButtons.Ok);
                return;
            }

            // A snapshot of the basket's total quantity, compared with the server's reply to tell
            // whether anything was added.
            var basketQty = sd.Basket.BasketItems.Sum(i => i.Qty);
            List<CodeQtyPair> codeQtyPairs = new();
            // Each item goes in once; the kit never asks for a quantity above one.
            basketItems.ForEach(i => codeQtyPairs.Add(new CodeQtyPair() { Code = i.StockItem.Code, Qty = 1 }));

            if (res.User.IsInRole("Admin") || res.User.IsInRole("TradeUser")) {
                var result = await client.PostAsJsonAsync("api/basket/add_many_to_basket", codeQtyPairs);
                // On a failed status the method returns without any notice, and the builder keeps
                // its state.
                if (!result.IsSuccessStatusCode) {
                    return;
                }
                try {
                    sd.Basket = await result.Content.ReadFromJsonAsync<BasketClient>();
                    // The success notice and Reset happen only when the total quantity has
                    // changed; if it is unchanged, nothing is shown and the selections stay.
                    if (sd.Basket.BasketItems.Sum(i => i.Qty) != basketQty) {
                        sd.ShowNotifiction("Classified Kit", "Has been added to your basket.");
                        Reset();
                    }
                } catch (Exception) {
                    sd.ShowNotifiction("Error", "An error has occurred while adding the kit to you basket.");
                }
            }
        }

        /// <summary>
        /// Only the first item's product group is looked up, and that one discount is applied to
        /// every price on the page. With no items, or a failed request, the discount is 0.
        /// </summary>
        private async Task<decimal> GetDiscount() {
            var firstItem = builderItems.FirstOrDefault();
            if (firstItem == null) {
                return 0m;
            }
            var res = await client.GetJsonResult<ProductGroupDiscount>($"api/account/get_product_group_discount?product_group_id={firstItem.StockItem.ProductGroupID}");
            return res.Match(d => d.Discount, e => 0m);
        }

        /// <summary>
        /// A kit's "from" price is the sum of its mandatory items plus the cheapest non-mandatory
        /// item in each stage. For example, mandatory trade prices 100 and 50, stage 2 options 30
        /// and 20, and a stage 3 option of 40 give 150 + 20 + 40 = 210. Trade and retail minimums
        /// are found separately, so they may come from different items.
        /// </summary>
        private (decimal, decimal, decimal, decimal) CalcPrices() {
            var hubRP = builderItems
                .Where(i => i.KitType == ClassifiedKitType.Personal && i.ItemType == ClassifiedItemType.Mandatory)
                .Sum(i => i.StockItem.RetailPrice) +
                builderItems
                .Where(i => i.KitType == ClassifiedKitType.Personal && i.ItemType != ClassifiedItemType.Mandatory)
                .GroupBy(i => i.Stage, (k, g) => g.OrderBy(j => j.StockItem.RetailPrice).First())
                .Sum(i => i.StockItem.RetailPrice);
            var hubTP = builderItems
                .Where(i => i.KitType == ClassifiedKitType.Personal && i.ItemType == ClassifiedItemType.Mandatory)
                .Sum(i => i.StockItem.TradePrice) +
                builderItems
                .Where(i => i.KitType == ClassifiedKitType.Personal && i.ItemType != ClassifiedItemType.Mandatory)
                .GroupBy(i => i.Stage, (k, g) => g.OrderBy(j => j.StockItem.TradePrice).First())
                .Sum(i => i.StockItem.TradePrice);
            var wheelsRP = builderItems
                .Where(i => i.KitType == ClassifiedKitType.Professional && i.ItemType == ClassifiedItemType.Mandatory)
                .Sum(i => i.StockItem.RetailPrice) +
                builderItems
                .Where(i => i.KitType == ClassifiedKitType.Professional && i.ItemType != ClassifiedItemType.Mandatory)
                .GroupBy(i => i.Stage, (k, g) => g.OrderBy(j => j.StockItem.RetailPrice).First())
                .Sum(i => i.StockItem.RetailPrice); 
            var wheelsTP = builderItems
                .Where(i => i.KitType == ClassifiedKitType.Professional && i.ItemType == ClassifiedItemType.Mandatory)
                .Sum(i => i.StockItem.TradePrice) +
                builderItems
                .Where(i => i.KitType == ClassifiedKitType.Professional && i.ItemType != ClassifiedItemType.Mandatory)
                .GroupBy(i => i.Stage, (k, g) => g.OrderBy(j => j.StockItem.TradePrice).First())
                .Sum(i => i.StockItem.TradePrice); 
            // Only trade totals take the discount: 210 at 0.1 gives 189.00. Math.Round on decimal
            // rounds halves to even, so 0.125 becomes 0.12.
            hubTP = Math.Round(hubTP * (1 - productGroupDiscount), 2);
            wheelsTP = Math.Round(wheelsTP * (1 - productGroupDiscount), 2);
            return (hubTP, hubRP, wheelsTP, wheelsRP);
        }

        private void CalcBasketPrice() {
            // Each item is discounted and rounded before summing, so the total can differ from
            // rounding the discounted sum. Two items at 1.05 with a 0.5 discount give 0.52 + 0.52
            // = 1.04, not 1.05.
            basketTradePrice = basketItems.Sum(i => Math.Round(i.StockItem.TradePrice * (1 - productGroupDiscount), 2));
            basketRetailPrice = basketItems.Sum(i => i.StockItem.RetailPrice);
        }

        /// <summary>
        /// Three requests made in turn; any one that fails gives an empty list or a null account
        /// rather than an exception, so the page still loads.
        /// </summary>
        private async Task<(List<ClassifiedBuilderItem>, List<ClassifiedBuilderStageName>, AccountInfo)> GetItems() {
            var itemsResult = await client.GetJsonResult<List<ClassifiedBuilderItem>>("api/classified_builder/get_items");
            var builderItems = itemsResult.Match(i => i, e => new List<ClassifiedBuilderItem>());
            var stageNamesResult = await client.GetJsonResult<List<ClassifiedBuilderStageName>>("api/classified_builder/get_stage_names");
            var stageNames = stageNamesResult.Match(i => i, e => new List<ClassifiedBuilderStageName>());
            var accountInfoResult = await client.GetJsonResult<AccountInfo>("api/account/get_account_info");
            AccountInfo? accountInfo = accountInfoResult.Match(i => i, e => null);

            return (builderItems, stageNames, accountInfo);
        }

        private void SetRequiredItems() {
            basketItems.Clear();
            // Clears first, so the basket holds only the mandatory items of the current kit type.
            basketItems.AddRange(builderItems.Where(i => i.ItemType == ClassifiedItemType.Mandatory && i.KitType == kitType));
        }

        /// <summary>
        /// Setting kitType to null hides the stages and enables both kit buttons. selectedItems and
        /// selectedStageNames are left as they are, because KitChanged replaces them before they
        /// render again.
        /// </summary>
        private void Reset() {
            kitType = null;
            builderItems.ForEach(i => i.Selected = false);
            basketItems.Clear();
            CalcBasketPrice();
            StateHasChanged();
        }

        private void KitChanged(ClassifiedKitType selectedType) {
            // Picking the kit that is already chosen does nothing, so the current selections are
            // kept.
            if (selectedType == kitType) {
                return;
            }
            kitType = selectedType;
            SetRequiredItems();
            selectedItems = builderItems.Where(i => i.KitType == selectedType).ToList();
            selectedStageNames = stageNames.Where(i => i.KitType == selectedType).ToList();
            CalcBasketPrice();
            StateHasChanged();
        }

        /// <summary>
        /// Each stage of the chosen kit must have exactly one selected SinglePick item; a stage
        /// with no SinglePick items therefore always fails. The messages are joined with
        /// &lt;br/&gt; inside one &lt;p&gt; for the error dialog.
        /// </summary>
        private (bool, string) Verify() {
            bool isValid = true;
            List<string> errMsgs = new();

            foreach (var stage in selectedStageNames) {
                // The three patterns cover every int count, so the switch always yields a result;
                // the valid case gives a null message, which the join below filters out.
                var (verified, errMsg) = builderItems.Where(i => i.KitType == kitType && i.Stage == stage.Stage).Where(i => i.ItemType == ClassifiedItemType.SinglePick && i.Selected == true).Count() switch {
                    < 1 => (false, $"Stage {stage.Stage}: no item selected"),
                    1 => (true, null),
                    > 1 => (false, $"Stage {stage.Stage}: error too many items selected in this stage."),
                };
                // Combining with &= keeps the loop going, so errors from every stage are
                // collected, not only the first.
                isValid &= verified;
                errMsgs.Add(errMsg);
            }

            string errMsgList = $"<p>{string.Join("<br/>", errMsgs.Where(i => !string.IsNullOrEmpty(i)))}</p>";

            return (isValid, errMsgList);

        }

    }

}
