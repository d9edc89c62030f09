/*
 * Maintains quantity break discounts for product groups. OnInitializedAsync loads both lists, and
 * each filtered list starts as the same list object as its full list. The filtered lists are
 * rebuilt whenever a search text changes or discounts are added, removed or submitted. Submitting
 * first clamps every entry, then posts the full discount list, not the filtered one, and reports
 * the outcome in responseMessage.
 */
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using Website.Shared;
using Website.Shared.Util;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public partial class QuantityBreakDiscountEditor
    {
        [Inject] private SessionData session { get; set; }
        [Inject] private HttpClient http { get; set; }

        private List<ProductGroup>? prodGroups;
        private List<QuantityBreakDiscount>? discounts;
        private List<ProductGroup>? filteredProdGroups;
        private List<QuantityBreakDiscount>? filteredDiscounts;
        private string selectedColour = "#F3F3F3";
        private string? _pgSearchText;
        /// <summary>
        /// Each assignment reruns the product group filter at once; dSearchText below does the same
        /// for discounts.
        /// </summary>
        string pgSearchText { get { return _pgSearchText; } set { _pgSearchText = value; FilterProdGroups(); } }
        private string? _dSearchText;
        string dSearchText { get { return _dSearchText; } set { _dSearchText = value; FilterDiscounts(); } }
        private string responseMessage = string.Empty;

        private ProductGroup? selectedItem;
        private QuantityBreakDiscount? selectedDiscount;

        protected override async Task OnInitializedAsync()
        {
            prodGroups = await http.GetFromJsonAsync<List<ProductGroup>>("api/admin/get_product_groups/");
            discounts = await http.GetFromJsonAsync<List<QuantityBreakDiscount>>("api/admin/get_quantity_break_discounts/");
            filteredProdGroups = prodGroups;
            filteredDiscounts = discounts;
        }

        protected async Task SubmitDiscounts()
        {
            ValidateDiscounts();
            responseMessage = "working...";
            // Renders "working..." before the POST is awaited, so the message is visible while the
            // request runs.
            StateHasChanged();
            var response = await http.PostAsJsonAsync("api/admin/post_quantity_break_discounts", discounts);
            responseMessage = response.IsSuccessStatusCode ? "update successful." : "update failed.";
            // Refilters so the shown list matches the discounts after clamping.
            await FilterDiscounts();
        }

        /// <summary>
        /// Clamps each entry in place: QuantityBreak to 1–100 and Discount to 0–1. For example, a
        /// break of 0 becomes 1 and 150 becomes 100, and a discount of 1.5 becomes 1 and -0.2
        /// becomes 0.
        /// </summary>
        protected void ValidateDiscounts()
        {
            foreach(var d in discounts)
            {
                if (d.QuantityBreak < 1)
                    d.QuantityBreak = 1;
                if (d.QuantityBreak > 100)
                    d.QuantityBreak = 100;
                if (d.Discount < 0)
                    d.Discount = 0;
                if (d.Discount > 1)
                    d.Discount = 1;
            }
        }

        protected void AddToDiscounts(ProductGroup? pg)
        {
            if (pg is not null)
            {
                // A new entry starts at a break of 10 with a discount of 0.1, copying the group's
                // code, id and name.
                var qbd = new QuantityBreakDiscount()
                {
                    ProductGroupCode = pg.Code,
                    ProductGroupId = pg.Id,
                    ProductGroupName = pg.Name,
                    QuantityBreak = 10,
                    Discount = 0.1M
                };
                discounts.Add(qbd);
                // Rebuilds discounts as a new list sorted by group code, then by break.
                // FilterDiscounts must follow so that the filtered list refers to the new list.
                discounts = discounts.OrderBy(i => i.ProductGroupCode).ThenBy(i => i.QuantityBreak).ToList();
                FilterDiscounts();
            }
        }

        protected void RemoveDiscount(QuantityBreakDiscount? qbd)
        {
            if (qbd is not null)
            {
                // Keeps the selection at the same position. With three entries, removing index 2
                // selects Min(2, 1) = 1, the new last entry. Removing index 0 selects the entry
                // that moved into index 0. Emptying the list clears the selection.
                int currentIndex = discounts.IndexOf(qbd);
                discounts.Remove(qbd);
                if (discounts.Count() > 0)
                {
                    selectedDiscount = discounts[Math.Min(currentIndex, discounts.Count() - 1)];
                }
                else
                {
                    selectedDiscount = null;
                }
                FilterDiscounts();                
            }
        }

        protected async Task FilterProdGroups()
        {
            // No terms shows the full list as the same object; otherwise a new list is built from
            // entries whose code or name matches the terms.
            List<string> terms = Website.Shared.Util.SearchHelper.GetTerms(pgSearchText);
            if (terms.Count == 0)
            {
                filteredProdGroups = prodGroups;
            }
            else
            {
                filteredProdGroups = await Task.Run(() => prodGroups.Where(i => Website.Shared.Util.SearchHelper.SearchHit(terms, new List<string>() { i.Code, i.Name })).ToList());
                // A re-render is requested here because the filtered list was replaced after an
                // await.
                StateHasChanged();
            }
        }

        protected async Task FilterDiscounts()
        {
            List<string> terms = Website.Shared.Util.SearchHelper.GetTerms(dSearchText);
            if (terms.Count == 0)
            {
                filteredDiscounts = discounts;
            }
            else
            {
                // Matches the terms against each discount's product group code and name.
                filteredDiscounts = await Task.Run(() => discounts.Where(i => Website.Shared.Util.SearchHelper.SearchHit(terms, new List<string>() { i.ProductGroupCode, i.ProductGroupName })).ToList());
                StateHasChanged();
            }
        }
    }

}
