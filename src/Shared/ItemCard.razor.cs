/*
 * Renders one product tile: a linked thumbnail, the retail price, trade or offer prices for
 * signed-in dealers whose code matches, the product name and a line summarising the available
 * options. OnParametersSet turns the StockItem parameter into display strings, an image path and a
 * dealer match flag. BuildRenderTree then reads those fields together with Authorized and the
 * stock flags, so StockItem has to be set before the component renders. SetWidth lets a holder of
 * the component change WidthPc outside the parameter flow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Shared;
using Website.Client.Services;

namespace Website.Client.Shared
{
    // This item card presumes that the key features displayed on the card will not be updated while it is in view.
    // If we have background processing that updated the stock levels we would need to validate this assumption.
    public class ItemCard : ComponentBase
    {
        private const string CssScope = "b-ruzkj3cjjo";

        /// <summary>
        /// This is treated as required: both OnParametersSet and BuildRenderTree dereference it
        /// with the null-forgiving operator.
        /// </summary>
        [Parameter] public StockItemSR? StockItem { get; set; }
        /// <summary>
        /// When true, a card whose item has no stock on any SKU gets imageEffectStyle added to its
        /// thumbnail wrapper.
        /// </summary>
        [Parameter] public bool IndicateNoStock { get; set; } = true;
        [Parameter] public string? Id { get; set; }
        [Parameter] public bool Authorized { get; set; }
        /// <summary>
        /// Percentage of the row that this card takes; 25 renders as width: calc(25% - 0.1px).
        /// </summary>
        [Parameter] public float WidthPc { get; set; }
        [Parameter] public AccountInfo? AccountInfo { get; set; }

        /// <summary>
        /// Class appended to the thumbnail wrapper for out-of-stock items.
        /// </summary>
        private string imageEffectStyle = "thumbnail-oos";
        private string imgClass = "";
        private string imgGoodClass = "image";
        private string imgErrorClass = "image-error";

        /// <summary>
        /// These display fields are assigned in OnParametersSet, which runs before each render, so
        /// the null! initialisers are not read as null.
        /// </summary>
        private string imgPath = null!;
        private string price = null!;
        private string trade = null!;
        private string offer = null!;
        private string offerDiscount = null!;
        private string name = null!;
        private string url = null!;
        /// <summary>
        /// True only when AccountInfo is present and Helpers.DealerCodeMatch accepts it for this
        /// item; combined with Authorized, it controls both the sale banner and the trade price
        /// row.
        /// </summary>
        private bool dealerCodeMatch;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "item-card");
            // Interpolation uses the current culture, so the number is written with that culture's
            // decimal separator.
            builder.AddAttribute(2, "style", $"width: calc({WidthPc}% - 0.1px)");
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "class", "item-link");
            // Relative link built in OnParametersSet as product/{Url}/.
            builder.AddAttribute(6, "href", url);
            builder.AddAttribute(7, "id", Id);
            builder.AddAttribute(8, CssScope);

            builder.OpenElement(9, "div");
            // When no class is added, the class value keeps a trailing space.
            builder.AddAttribute(10, "class", "searchresult-thumbnail " + (IndicateNoStock && !StockItem!.AnySkuHasStock ? imageEffectStyle : string.Empty));
            builder.AddAttribute(11, CssScope);
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "class", imgClass);
            builder.AddAttribute(14, "src", imgPath);
            builder.AddAttribute(15, CssScope);
            builder.CloseElement();
            // The sale banner appears only when the item has an offer and the viewer is a
            // signed-in dealer whose code matches.
            if (StockItem!.AnySkuHasOffer && Authorized && dealerCodeMatch)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "sale-banner-container");
                builder.AddAttribute(18, CssScope);
                builder.OpenComponent<Icon>(19);
                builder.AddAttribute(20, "Name", Icons.Sale);
                builder.AddAttribute(21, "Fill", "var(--red)");
                builder.AddAttribute(22, "Label", "Sale");
                builder.AddAttribute(23, "Width", "48px");
                builder.AddAttribute(24, "Height", "48px");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(25, " ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "mt");
            builder.AddAttribute(28, CssScope);
            // Viewers who will not get the trade price row below get a blank spacer div here
            // instead.
            if (!Authorized || !dealerCodeMatch)
            {
                // AddMarkupContent cannot take AddAttribute calls, so the raw markup strings carry
                // the same scope attribute written out by hand.
                builder.AddMarkupContent(29, "<div style=\"margin-top: 0.5rem;\" b-ruzkj3cjjo>&nbsp;</div>");
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "retail-price");
            builder.AddAttribute(32, CssScope);
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, CssScope);
            builder.AddContent(35, price);
            builder.CloseElement();
            builder.AddMarkupContent(36, " ");
            builder.AddMarkupContent(37, "<span style=\"font-variant: small-caps;\" b-ruzkj3cjjo>ssp</span>");
            builder.CloseElement();

            // The same two conditions as the spacer above, inverted, so exactly one of the spacer
            // or the trade row is rendered.
            if (Authorized && dealerCodeMatch)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "trade-price");
                builder.AddAttribute(40, CssScope);
                // With an offer, the row shows the offer price, then the normal trade price struck
                // through, then the saving; without one, it shows only the trade price labelled
                // trade.
                if (StockItem.MinTradeOffer.HasValue)
                {
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, CssScope);
                    builder.AddContent(43, offer);
                    builder.CloseElement();
                    builder.AddMarkupContent(44, " ");
                    builder.OpenElement(45, "span");
                    builder.AddAttribute(46, "class", "price-strikethrough");
                    builder.AddAttribute(47, CssScope);
                    builder.AddContent(48, trade);
                    builder.CloseElement();
                    builder.AddMarkupContent(49, " ");
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "price-offer");
                    builder.AddAttribute(52, CssScope);
                    builder.AddMarkupContent(53, "Save&#32;");
                    builder.AddContent(54, offerDiscount);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, CssScope);
                    builder.AddContent(57, trade);
                    builder.CloseElement();
                    builder.AddMarkupContent(58, " ");
                    builder.AddMarkupContent(59, "<span style=\"font-variant: small-caps;\" b-ruzkj3cjjo>trade</span>");
                }
                builder.CloseElement();
            }

            builder.AddMarkupContent(60, "<hr b-ruzkj3cjjo> ");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "search-result-name");
            builder.AddAttribute(63, CssScope);
            builder.AddContent(64, name);
            builder.CloseElement();

            // The first matching case wins: colours with sizes, then colours, then flavours with
            // sizes, then flavours, then SKU count as sizes. For example, 3 colours and 1 size
            // shows "3 Colours", while 1 colour, 1 flavour and 4 SKUs falls through to "4 Sizes".
            // Counts of 1 or less never qualify, and the last branch emits a blank span so the
            // line still takes up space.
            if (StockItem.ColoursAvailable > 1 && StockItem.SizesAvailable > 1)
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "opt-text mt1");
                builder.AddAttribute(67, CssScope);
                builder.OpenComponent<Icon>(68);
                builder.AddAttribute(69, "Name", Icons.Colours);
                builder.AddAttribute(70, "Focusable", false);
                builder.CloseComponent();
                builder.AddMarkupContent(71, " ");
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, CssScope);
                builder.AddContent(74, StockItem.ColoursAvailable);
                builder.AddContent(75, " Colours, ");
                builder.AddContent(76, StockItem.SizesAvailable);
                builder.AddContent(77, " Sizes");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (StockItem.ColoursAvailable > 1)
            {
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "opt-text mt1");
                builder.AddAttribute(80, CssScope);
                builder.OpenComponent<Icon>(81);
                builder.AddAttribute(82, "Name", Icons.Colours);
                builder.AddAttribute(83, "Focusable", false);
                builder.CloseComponent();
                builder.AddMarkupContent(84, " ");
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, CssScope);
                builder.AddContent(87, StockItem.ColoursAvailable);
                builder.AddContent(88, " Colours");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (StockItem.FlavoursAvailable > 1 && StockItem.SizesAvailable > 1)
            {
                builder.OpenElement(89, "span");
                builder.AddAttribute(90, "class", "opt-text mt1");
                builder.AddAttribute(91, CssScope);
                builder.AddContent(92, StockItem.FlavoursAvailable);
                builder.AddContent(93, " Flavours, ");
                builder.AddContent(94, StockItem.SizesAvailable);
                builder.AddContent(95, " Sizes");
                builder.CloseElement();
            }
            else if (StockItem.FlavoursAvailable > 1)
            {
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "opt-text mt1");
                builder.AddAttribute(98, CssScope);
                builder.AddContent(99, StockItem.FlavoursAvailable);
                builder.AddContent(100, " Flavours");
                builder.CloseElement();
            }
            else if (StockItem.NumSkus > 1)
            {
                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "class", "opt-text mt1");
                builder.AddAttribute(103, CssScope);
                builder.AddContent(104, StockItem.NumSkus);
                builder.AddContent(105, " Sizes");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(106, "<span class=\"opt-text mt1\" b-ruzkj3cjjo>&nbsp;</span>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Pound sign, thousands separators and two decimals, so 1234.5 becomes £1,234.50; the
            // separator characters follow the current culture.
            price = $"£{StockItem!.RetailPrice:#,##0.00}";
            trade = $"£{StockItem!.TradePrice:#,##0.00}";
            // Items with no offer get £0.00 here, but offer is only rendered when MinTradeOffer
            // has a value.
            offer = $"£{StockItem!.MinTradeOffer ?? 0m:#,##0.00}";
            // Saving as a share of the trade price, formatted with P0: a trade price of 20 and an
            // offer of 15 gives 1 - 0.75 = 0.25, shown as a whole percentage such as 25%. A zero
            // trade price short-circuits to 0% instead of dividing by zero.
            offerDiscount = StockItem.TradePrice == 0m
                ? "0%"
                : (1m - ((StockItem.MinTradeOffer ?? 0m) / StockItem.TradePrice)).ToString("P0");
            // The brand is prefixed only when the model name does not already contain it;
            // string.Contains is an ordinal, case-sensitive match here.
            name = StockItem.ModelName.Contains(StockItem.Brand)
                ? StockItem.ModelName
                : $"{StockItem.Brand} {StockItem.ModelName}";
            url = $"product/{StockItem.Url}/";
            // With no main image, the card shows a camera icon with the error class instead of a
            // thumbnail path.
            if (StockItem?.MainImage == null)
            {
                imgPath = "content/icons/photo_camera_black_48dp.svg";
                imgClass = imgErrorClass;
            }
            else
            {
                imgPath = $"content/images/thumb/{StockItem!.MainImage}";
                imgClass = imgGoodClass;
            }

            // When there is no AccountInfo the flag is false and Helpers is not called.
            dealerCodeMatch = AccountInfo != null && Helpers.DealerCodeMatch(AccountInfo, StockItem!);
        }

        // we use c# for this so that users with mouse poitner can see "stagger" effect
        // where items have differnt widths.
        public void SetWidth(float width) => WidthPc = width;
    }
}
