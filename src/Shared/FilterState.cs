/*
 * Holds the checked facets, facet option names, option values and brands of a filter; unlike
 * FilterChangedResults, its lists are null until assigned.
 */
using System.Collections.Generic;
using Website.Shared.Facets;

namespace Website.Client.Shared
{
    public class FilterState
    {
        public List<Facet> CheckedFacets { get; set; }
        public List<FacetOptionName> CheckedFacetOptionNames { get; set; }
        public List<FacetOptionValue> CheckedFacetOptionValues { get; set; }
        public List<FilterOption> CheckedBrands { get; set; }
    }
}
