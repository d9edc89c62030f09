/*
 * Carries the outcome of a filter change: the matching stock items, plus the facets, facet option
 * names, option values and brands that are checked. Every list starts empty, so a consumer can
 * enumerate any of them without a null check.
 */
using System.Collections.Generic;
using Website.Shared;
using Website.Shared.Facets;

namespace Website.Client.Shared
{
    public class FilterChangedResults
    {
        public List<StockItemSR> FilterResults { get; set; } = new List<StockItemSR>();
        public List<Facet> CheckedFacets { get; set; } = new List<Facet>();
        public List<FacetOptionName> CheckedFacetOptionNames { get; set; } = new List<FacetOptionName>();
        public List<FacetOptionValue> CheckedFacetOptionValues { get; set; } = new List<FacetOptionValue>();
        public List<FilterOption> CheckedBrands { get; set; } = new List<FilterOption>();
    }
}
