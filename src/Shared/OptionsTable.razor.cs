/*
 * Shows a product's variants as a selectable table, with an optional in-stock filter, the chosen
 * variant's code and ETA, and colour thumbnails that narrow the table to one colour.
 * OnParametersSet rebuilds state only when the first item's ModelCodeSingle differs from the last
 * one seen. It then sets the in-stock default, counts option labels, picks an initial selection,
 * groups items by colour when the labels name a colour, and calls Filter. Filter and the click
 * handlers keep filteredStockItems, SelectedItem and selectedColour in step and report selection
 * changes through SelectedItemChanged. When filterChanged is set, OnAfterRender raises Filtered,
 * which asks the page script to scroll the selected row into view.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using Website.Shared;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public class OptionsTable : ComponentBase
    {
        /// <summary>
        /// Scoped-CSS attribute added to every element so the component's isolated styles match.
        /// The same attribute name is also written literally inside the markup strings below, so
        /// both must change together.
        /// </summary>
        private const string CssScope = "b-httlh4dxwy";

        /// <summary>
        /// Holds the ModelCodeSingle from the previous OnParametersSet. When the new value equals
        /// it, state is left alone, so the user's filter and selection survive a re-render of the
        /// same model.
        /// </summary>
        private string prevModelCodeSingle;
        /// <summary>
        /// Set when the visible rows change so the next OnAfterRender scrolls to the selected row;
        /// cleared there once used.
        /// </summary>
        private bool filterChanged;
        private bool showInStockOnly;
        private bool hideInStockOnly;
        /// <summary>
        /// Number of non-null labels among MatrixLabel1, MatrixLabel2 and MatrixLabel3 on the first
        /// item, from 0 to 3. At 3 the Code column is dropped and the code is shown above the table
        /// instead.
        /// </summary>
        private int optionCount;
        /// <summary>
        /// Rows actually drawn: all items, one colour group, or only in-stock items across all
        /// colours. It may be a lazy Where query over StockItems, so it is re-evaluated each time
        /// it is enumerated.
        /// </summary>
        private IEnumerable<StockItemPP> filteredStockItems;
        /// <summary>
        /// Items keyed by colour text, either MatrixOption1 or the CombineColours string. It is
        /// null when the option labels don't name a colour, which turns off the thumbnails and
        /// colour filtering.
        /// </summary>
        private Dictionary<string, List<StockItemPP>> colourGroups;
        private string selectedColour;
        /// <summary>
        /// Decides how selectedColour is derived from an item: CombineColours when true,
        /// MatrixOption1 alone when false.
        /// </summary>
        private bool isTwoColours;
        [Parameter] public List<StockItemPP> StockItems { get; set; }
        [Parameter] public StockItemPP SelectedItem { get; set; }
        /// <summary>
        /// Raised with the new selection whenever this component changes it, so a parent bound to
        /// SelectedItem can follow along.
        /// </summary>
        [Parameter] public EventCallback<StockItemPP> SelectedItemChanged { get; set; }
        [Parameter] public bool IsTrade { get; set; }
        /// <summary>
        /// Subscribed once in OnInitialized and raised from OnAfterRender, so the scroll runs after
        /// the new rows are in the DOM.
        /// </summary>
        private event EventHandler Filtered;
        [Inject]
        private IJSRuntime js { get; set; }

        private bool OverrideShowInStockOnlyBehaviour { get; set; }
        /// <summary>
        /// Bound to the checkbox. Every set marks the filter as changed and refilters at once, so
        /// the table updates in the same render. Code that must change the flag without refiltering
        /// writes the field directly.
        /// </summary>
        private bool ShowInStockOnly
        {
            get
            {
                return showInStockOnly;
            }
            set
            {
                showInStockOnly = value;
                filterChanged = true;
                Filter();
            }
        }
        public string ModelCodeSingle { get; set; }

        /// <summary>
        /// Minimum item count at which the checkbox appears (&gt;= 10). The automatic check in
        /// SetInShowInStockOnly needs strictly more than this, so exactly 10 items show the box
        /// unchecked.
        /// </summary>
        private int FilterVisibleThreshold { get; set; } = 10;
        // If the in-stock percentage of all variants is less than InStockOnlyCheckedThreshold
        // show in stock only, unless FilterVisibleThreshold not exceeded.
        private int InStockOnlyCheckedThreshold { get; set; } = 50;

        /// <summary>
        /// Sequence numbers identify each code position for Blazor's diffing. They stay constant
        /// inside loops, and any new element needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The checkbox appears only when the list is long enough and at least one variant is
            // in stock.
            bool showFilter = StockItems.Count() >= FilterVisibleThreshold && !hideInStockOnly;

            if (showFilter)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "display: block; width: unset; height: unset; margin-top: 0.5rem;");
                builder.AddAttribute(2, CssScope);
                builder.OpenElement(3, "input");
                builder.AddAttribute(4, "id", "showInStock");
                builder.AddAttribute(5, "type", "checkbox");
                builder.AddAttribute(6, "checked", BindConverter.FormatValue(ShowInStockOnly));
                // The binder converts the change event to a bool and routes it through the
                // ShowInStockOnly setter, so toggling the box refilters and later scrolls.
                builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, value => ShowInStockOnly = value, ShowInStockOnly));
                builder.SetUpdatesAttributeName("checked");
                builder.AddAttribute(8, CssScope);
                builder.CloseElement();
                builder.AddMarkupContent(9, "\r\n        ");
                builder.AddMarkupContent(10, "<label for=\"showInStock\" class=\"option-checkbox-label\" b-httlh4dxwy>Show In Stock Only</label>");
                builder.CloseElement();
            }

            // Both halves reduce to optionCount > 2. The code line therefore appears only when all
            // three option labels exist, replacing the Code column that the table then leaves out.
            if (optionCount > 2 || StockItems.Count > 1 && optionCount > 2)
            {
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, CssScope);
                builder.AddMarkupContent(13, "<span class=\"options-table-code-label\" b-httlh4dxwy>Code: </span>");
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "options-table-code-value");
                builder.AddAttribute(16, CssScope);
                builder.AddContent(17, SelectedItem.Code);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(18, "p");
            builder.AddAttribute(19, CssScope);
            builder.AddMarkupContent(20, "<span class=\"options-table-code-label\" b-httlh4dxwy>ETA: </span>");
            // ETA priority: free stock wins, then a known date formatted day/month/four-digit
            // year, else Unknown.
            if (SelectedItem.FreeStock > 0)
            {
                builder.AddMarkupContent(21, "<span class=\"options-table-code-value\" b-httlh4dxwy>In stock</span>");
            }
            else if (SelectedItem.Eta.HasValue)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "options-table-code-value");
                builder.AddAttribute(24, CssScope);
                builder.AddContent(25, $"{SelectedItem.Eta:dd/MM/yyyy}");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(26, "<span class=\"options-table-code-value\" b-httlh4dxwy>Unknown</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "option-container");
            builder.AddAttribute(30, "id", "options-table");
            builder.AddAttribute(31, "style", showFilter ? "margin-top:0.5rem;" : "");
            builder.AddAttribute(32, CssScope);
            builder.OpenElement(33, "table");
            builder.AddAttribute(34, "class", "option-table");
            builder.AddAttribute(35, CssScope);

            builder.OpenElement(36, "thead");
            builder.AddAttribute(37, CssScope);
            builder.OpenElement(38, "tr");
            builder.AddAttribute(39, CssScope);
            // Columns depend on optionCount and on StockItems[0]'s labels. The row loop below
            // repeats the same tests, so header and cells stay aligned, and every item's options
            // are placed under the first item's labels.
            if (optionCount < 3)
            {
                builder.AddMarkupContent(40, "<th b-httlh4dxwy>Code</th>");
            }
            if (!string.IsNullOrEmpty(StockItems[0].MatrixLabel1))
            {
                builder.OpenElement(41, "th");
                builder.AddAttribute(42, "class", "option-table-max-width");
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, StockItems[0].MatrixLabel1);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(StockItems[0].MatrixLabel2))
            {
                builder.OpenElement(45, "th");
                builder.AddAttribute(46, "class", "option-table-max-width");
                builder.AddAttribute(47, CssScope);
                builder.AddContent(48, StockItems[0].MatrixLabel2);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(StockItems[0].MatrixLabel3))
            {
                builder.OpenElement(49, "th");
                builder.AddAttribute(50, "class", "option-table-max-width");
                builder.AddAttribute(51, CssScope);
                builder.AddContent(52, StockItems[0].MatrixLabel3);
                builder.CloseElement();
            }
            builder.AddMarkupContent(53, "<th b-httlh4dxwy>Stock</th>\r\n                ");
            builder.AddMarkupContent(54, "<th b-httlh4dxwy>SSP</th>");
            // The Offer column appears only for trade users and only when some item has an offer.
            // Each row repeats this test so it gets a matching cell.
            if (StockItems.Any(i => i.TradeOfferPrice > 0) && IsTrade)
            {
                builder.AddMarkupContent(55, "<th b-httlh4dxwy>Offer</th>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n        ");

            builder.OpenElement(57, "tbody");
            builder.AddAttribute(58, CssScope);
            foreach (StockItemPP si in filteredStockItems)
            {
                bool isSelected = si == SelectedItem;
                builder.OpenElement(59, "tr");
                // The highlight is suppressed for a single-item list. Out-of-stock rows get their
                // own class independent of selection.
                builder.AddAttribute(60, "class", (isSelected && StockItems.Count > 1 ? "option-table-selected" : string.Empty) + " " + (si.FreeStock <= 0 ? "option-table-oos" : string.Empty));
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowClicked(si)));
                // scrollToElement looks up this id, so only the selected row carries it.
                builder.AddAttribute(62, "id", isSelected ? "selected-option" : string.Empty);
                builder.AddAttribute(63, CssScope);
                if (optionCount < 3)
                {
                    builder.OpenElement(64, "td");
                    builder.AddAttribute(65, CssScope);
                    builder.AddContent(66, si.Code);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(StockItems[0].MatrixLabel1))
                {
                    builder.OpenElement(67, "td");
                    builder.AddAttribute(68, CssScope);
                    builder.AddContent(69, si.MatrixOption1);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(StockItems[0].MatrixLabel2))
                {
                    builder.OpenElement(70, "td");
                    builder.AddAttribute(71, CssScope);
                    builder.AddContent(72, si.MatrixOption2);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(StockItems[0].MatrixLabel3))
                {
                    builder.OpenElement(73, "td");
                    builder.AddAttribute(74, CssScope);
                    builder.AddContent(75, si.MatrixOption3);
                    builder.CloseElement();
                }
                builder.OpenElement(76, "td");
                builder.AddAttribute(77, CssScope);
                builder.AddContent(78, si.FreeStock);
                builder.CloseElement();
                builder.AddMarkupContent(79, "\r\n                    ");
                builder.OpenElement(80, "td");
                builder.AddAttribute(81, CssScope);
                builder.AddContent(82, $"£{si.RetailPrice:#,##0.00}");
                builder.CloseElement();
                if (StockItems.Any(i => i.TradeOfferPrice > 0) && IsTrade)
                {
                    builder.OpenElement(83, "td");
                    builder.AddAttribute(84, CssScope);
                    // Shows the discount relative to TradePrice, rounded to a whole percent.
                    // Example: TradePrice 20 and TradeOfferPrice 15 give (20 - 15) / 20 = 0.25,
                    // shown as 25%. Items without an offer get an empty cell.
                    builder.AddContent(85, si.TradeOfferPrice > 0 ? $"{(si.TradePrice - si.TradeOfferPrice) / si.TradePrice:0%}" : "");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Thumbnails appear only when OnParametersSet found colour-named option labels. Each
            // group gets one tile, and clicking a tile filters the table to that colour.
            if (colourGroups != null)
            {
                builder.AddMarkupContent(86, "<h4 class=\"mb0\" b-httlh4dxwy>Colour Options</h4>\r\n");
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "thumb-container");
                builder.AddAttribute(89, CssScope);
                foreach (KeyValuePair<string, List<StockItemPP>> colourGroup in colourGroups)
                {
                    string colour = colourGroup.Key;
                    // The group's first item supplies the thumbnail. GroupBy never yields empty
                    // groups, so First always has an item.
                    StockItemPP firstItem = colourGroup.Value.First();
                    string imageSource = string.IsNullOrEmpty(firstItem.MainImage) ? "content/icons/photo_camera_black_48dp.svg" : "content/images/micro/" + firstItem.MainImage;
                    string thumbClass = "colour-thumb " + (selectedColour == colour ? "thumb-selected" : "");
                    // The offer marker appears if any variant of that colour has a trade offer,
                    // regardless of IsTrade.
                    bool hasOffer = colourGroup.Value.Any(i => i.TradeOfferPrice > 0);

                    builder.OpenElement(90, "div");
                    builder.AddAttribute(91, "class", thumbClass);
                    builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ColourClicked(colour)));
                    builder.AddAttribute(93, CssScope);
                    if (string.IsNullOrEmpty(firstItem.MainImage))
                    {
                        builder.OpenComponent<Icon>(94);
                        builder.AddAttribute(95, "Name", Icons.Camera);
                        builder.AddAttribute(96, "Label", colour);
                        builder.AddAttribute(97, "Focusable", false);
                        builder.AddAttribute(98, "Class", "missing-thumb");
                        builder.AddAttribute(99, "Fill", "var(--grey)");
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenElement(100, "img");
                        builder.AddAttribute(101, "class", "thumb-image");
                        builder.AddAttribute(102, "src", imageSource);
                        builder.AddAttribute(103, "title", colour);
                        builder.AddAttribute(104, CssScope);
                        builder.CloseElement();
                    }
                    if (hasOffer)
                    {
                        builder.AddMarkupContent(105, "<div class=\"offer-tri\" b-httlh4dxwy></div>");
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            // The returned task is not awaited, so the render cycle doesn't wait for the scroll.
            Filtered += (object o, EventArgs e) =>
            {
                js.InvokeVoidAsync("scrollToElement", "selected-option");
            };
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Scrolling has to wait until after render, because the row with id selected-option
            // only exists in the DOM once the filtered table has been drawn.
            if (filterChanged)
            {
                Filtered?.Invoke(this, null);
                filterChanged = false;
            }
        }

        protected override void OnParametersSet()
        {
            // It was possible Product card component didn't get the updated parameters, so the variable below gets 
            // information from source available, the StockItems list.
            ModelCodeSingle = StockItems.First().ModelCodeSingle;
            // Same model as last time: keep the current filter, colour and selection rather than
            // resetting them on every parent re-render.
            if (prevModelCodeSingle == ModelCodeSingle)
                return;

            // Runs first because Filter, called later, branches on showInStockOnly.
            SetInShowInStockOnly();

            // Only null labels are left out of this count, so an empty string still counts as an
            // option here, while the header tests treat it as absent.
            optionCount = new List<string> { StockItems[0].MatrixLabel1, StockItems[0].MatrixLabel2, StockItems[0].MatrixLabel3 }.Count(i => i != null);

            // The initial pick favours the first in-stock variant and falls back to the first item
            // when none has stock. It replaces any SelectedItem passed in.
            SelectedItem = StockItems.FirstOrDefault(i => i.FreeStock > 0);
            if (SelectedItem == null)
            {
                SelectedItem = StockItems.First();
            }

            // Cleared so a new model without colour labels doesn't keep the previous model's
            // groups.
            colourGroups = null;
            selectedColour = null;
            // This assumes the colour is always option 1 (or 1,2).
            string matrixLabel1 = StockItems.FirstOrDefault().MatrixLabel1?.ToLower();
            string matrixLabel2 = StockItems.FirstOrDefault().MatrixLabel2?.ToLower();

            // Labels are compared lower-cased and match either spelling. Example: labels "Frame
            // Colour" and "Seat Color" group items under keys like "Black, Red". If only the first
            // label names a colour, grouping uses MatrixOption1 alone.
            if (matrixLabel2 != null && matrixLabel1 != null
                && (matrixLabel1.Contains("colour") || matrixLabel1.Contains("color"))
                && (matrixLabel2.Contains("colour") || matrixLabel2.Contains("color")))
            {
                colourGroups = StockItems.GroupBy(i => CombineColours(i)).ToDictionary(i => i.Key, i => i.ToList());
                selectedColour = CombineColours(SelectedItem);
                isTwoColours = true;
            }
            else if (matrixLabel1 != null)
            {
                if (matrixLabel1.Contains("colour") || matrixLabel1.Contains("color"))
                {
                    colourGroups = StockItems.GroupBy(i => i.MatrixOption1).ToDictionary(i => i.Key, i => i.ToList());
                    selectedColour = SelectedItem.MatrixOption1;
                    isTwoColours = false;
                }
            }

            // Filter builds filteredStockItems, which BuildRenderTree enumerates, so it must run
            // before this model's first render.
            if (StockItems.Count() > 0)
            {
                Filter();
            }

            // Recorded last, so the early return above only skips work after a full setup.
            prevModelCodeSingle = ModelCodeSingle;
        }

        private void SetInShowInStockOnly()
        {
            // The counts are floats so the ratio below isn't truncated by integer division.
            float stockItemsInCount = StockItems.Where(i => i.FreeStock > 0).Count();
            float stockItemCount = StockItems.Count();
            // Example: 12 items with 3 in stock gives 3 / 12 * 100 = 25, which is under 50, and 12
            // > 10, so the box starts checked. This branch only ever sets the flag to true.
            // Otherwise the earlier value is kept, unless nothing is in stock.
            if (!OverrideShowInStockOnlyBehaviour && stockItemsInCount > 0 && (stockItemsInCount / stockItemCount) * 100 < InStockOnlyCheckedThreshold && StockItems.Count() > FilterVisibleThreshold)
            {
                showInStockOnly = true;
            }
            // If we don't have any in stock items don't show the in stock only checkbox.
            hideInStockOnly = stockItemsInCount <= 0;
            // With nothing in stock the filter would be empty, so it is forced off. Filter relies
            // on this to leave its in-stock branch.
            if (stockItemsInCount <= 0)
            {
                showInStockOnly = false;
            }
        }

        private string CombineColours(StockItemPP si)
        {
            // Builds the two-colour key; for example, "Black" and "Red" give "Black, Red". It must
            // produce the same keys used when colourGroups was built.
            return si.MatrixOption1 + ", " + si.MatrixOption2;
        }

        private void ColourClicked(string colour)
        {
            // Choosing a colour turns off the stock filter, because the in-stock branch of Filter
            // ignores selectedColour and would not show the chosen group. The field is written
            // directly so the property setter doesn't refilter a second time.
            selectedColour = colour;
            showInStockOnly = false;
            filterChanged = true;
            Filter();
        }

        private void SelectItem()
        {
            // For when not 'Show In Stock Only' and selected item does not need to be redefined due to filter.
            if (!filteredStockItems.Contains(SelectedItem))
            {
                // The selection fell outside the new rows, so pick the first in-stock row among
                // them, else the first row, and tell the parent. The colour isn't recomputed,
                // because these rows already belong to selectedColour or to no colour grouping.
                SelectedItem = filteredStockItems.FirstOrDefault(i => i.FreeStock > 0);
                if (SelectedItem == null)
                {
                    SelectedItem = filteredStockItems.First();
                }
                SelectedItemChanged.InvokeAsync(SelectedItem);
            }
        }

        private void Filter()
        {
            // In-stock mode lists in-stock items from every colour; colour mode lists only the
            // selected group.
            if (showInStockOnly)
            {
                filteredStockItems = StockItems.Where(i => i.FreeStock > 0);
                // No in-stock items: SetInShowInStockOnly turns the flag off, so the recursive
                // call takes the else branch and ends there.
                if (filteredStockItems.Count() == 0)
                {
                    // Recheck the in stock state, then filter again.
                    SetInShowInStockOnly();
                    Filter();
                    return;
                }
                else if (!filteredStockItems.Contains(SelectedItem))
                {
                    // The current selection is out of stock, so move to the first in-stock item
                    // and move the highlighted thumbnail to its colour before notifying the
                    // parent.
                    SelectedItem = filteredStockItems.First();
                    if (colourGroups != null)
                    {
                        selectedColour = isTwoColours ? CombineColours(SelectedItem) : SelectedItem.MatrixOption1;
                    }
                    SelectedItemChanged.InvokeAsync(SelectedItem);
                }
            }
            else
            {
                // Without colour groups every item is shown. With them, only the selected colour's
                // group is shown, looked up by selectedColour as a key.
                if (colourGroups == null)
                {
                    filteredStockItems = StockItems;
                    SelectItem();
                }
                else
                {
                    filteredStockItems = colourGroups[selectedColour];
                    SelectItem();
                }
            }
        }

        private void RowClicked(StockItemPP si)
        {
            // A row click changes only the selection. filteredStockItems stays as it is, and no
            // scroll is requested.
            SelectedItem = si;
            if (colourGroups != null)
            {
                // Keeps the highlighted thumbnail on the clicked item's colour. In stock-only mode
                // this can move it to a colour other than the one chosen before.
                selectedColour = isTwoColours ? CombineColours(SelectedItem) : SelectedItem.MatrixOption1;
            }
            SelectedItemChanged.InvokeAsync(SelectedItem);
        }
    }
}
