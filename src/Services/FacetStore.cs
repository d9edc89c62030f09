/*
 * Downloads and caches the facet, option name and option value lists from the public search API.
 * From those lists it then builds, for a set of stock items, the subset those items refer to.
 * GetData fills each list only while it is null or empty and raises Downloaded afterwards.
 * GetFacetsAsync and GetFacetPackageAsync both go through GetData. The package is built on a
 * background task by filtering the cached lists against the items' facet ID fields, then keeping
 * the option names linked to the chosen values.
 */
using System.Net.Http.Json;
using Website.Shared;
using Website.Shared.Facets;

namespace Website.Client.Services
{
    public class FacetStore
    {
        public System.EventHandler? Downloaded;
        private List<Facet>? _facets;
        private List<FacetOptionName>? _facetOptionNames;
        private List<FacetOptionValue>? _facetOptionValues;
        public System.Net.Http.HttpClient http;

        public FacetStore(PublicHttp publicHttp)
        {
            http = publicHttp.Client;
        }
        public List<Facet>? Facets { get => _facets; set => _facets = value; }
        public List<FacetOptionName>? FacetOptionNames { get => _facetOptionNames; set => _facetOptionNames = value; }
        public List<FacetOptionValue>? FacetOptionValues { get => _facetOptionValues; set => _facetOptionValues = value; }

        /// <summary>
        /// Each list is requested on its own. A list that already has entries is not fetched again,
        /// but an empty response leaves it empty, so the next call asks for it again. Downloaded
        /// fires on every call with null event args, even when nothing was fetched.
        /// </summary>
        private async Task GetData()
        {
            if (_facets == null || _facets.Count == 0)
            {
                _facets = await http.GetFromJsonAsync<List<Facet>>("api/search/get_facets")!;
            }
            if (_facetOptionNames == null || _facetOptionNames.Count == 0)
            {
                _facetOptionNames = await http.GetFromJsonAsync<List<FacetOptionName>>("api/search/get_facet_option_names")!;
            }
            if (_facetOptionValues == null || _facetOptionValues.Count == 0)
            {
                _facetOptionValues = await http.GetFromJsonAsync<List<FacetOptionValue>>("api/search/get_facet_option_values")!;
            }
            Downloaded?.Invoke(this, null!);
        }

        public async Task<List<Facet>?> GetFacetsAsync()
        {
            // Loads only when Facets is null. An empty list is returned as it is, without another
            // request from this method.
            if (Facets == null) await GetData();
            return Facets;
        }

        // Retrieves a subset of facets, categories, departments, disciplines
        // which are present in the list of StockItems provided.
        public async Task<FacetPackage> GetFacetPackageAsync(IEnumerable<StockItemSR> stockItems)
        {
            // Called every time so that all three lists are filled before the filters below
            // dereference them with the null-forgiving operator.
            await GetData();
            return await Task.Run(() =>
            {
                FacetPackage fp = new();
                // A facet is kept when any item's department, category or discipline facet ID
                // equals its Id. Null IDs become -1, so for example an item with DeptFacetID 5 and
                // CatFacetID null keeps only facet 5.
                fp.Facets = Facets!.Where(i =>
                        stockItems.FirstOrDefault(j => i.Id == j.DeptFacetID.GetValueOrDefault(-1)) != null ||
                        stockItems.FirstOrDefault(j => i.Id == j.CatFacetID.GetValueOrDefault(-1)) != null  ||
                        stockItems.FirstOrDefault(j => i.Id == j.DisciplineFacetID.GetValueOrDefault(-1)) != null
                    ).ToList();
                // Values are matched against the three department and three category option value
                // IDs. There is no discipline option field, so discipline facets contribute no
                // values.
                fp.FacetOptionValues = FacetOptionValues!.Where(i =>
                        stockItems.FirstOrDefault(j => i.Id == j.DeptFacetOptionValue0ID.GetValueOrDefault(-1)) != null ||
                        stockItems.FirstOrDefault(j => i.Id == j.DeptFacetOptionValue1ID.GetValueOrDefault(-1)) != null ||
                        stockItems.FirstOrDefault(j => i.Id == j.DeptFacetOptionValue2ID.GetValueOrDefault(-1)) != null ||
                        stockItems.FirstOrDefault(j => i.Id == j.CatFacetOptionValue0ID.GetValueOrDefault(-1)) != null ||
                        stockItems.FirstOrDefault(j => i.Id == j.CatFacetOptionValue1ID.GetValueOrDefault(-1)) != null ||
                        stockItems.FirstOrDefault(j => i.Id == j.CatFacetOptionValue2ID.GetValueOrDefault(-1)) != null
                    ).ToList();
                // Names depend on the values already filtered, so this step must come after the
                // value filter; a name with no matching value is dropped.
                fp.FacetOptionNames = FacetOptionNames!.Where(i =>
                        fp.FacetOptionValues.FirstOrDefault(j => i.Id == j.FacetOptionNameId) != null
                    ).ToList();
                // Clears the selection flags so the returned package starts with nothing checked.
                fp.Facets.ForEach(i => i.IsChecked = false);
                fp.FacetOptionValues.ForEach(i => i.IsChecked = false);
                fp.FacetOptionNames.ForEach(i => i.IsChecked = false);

                return fp;
            });
        }
    }
}
