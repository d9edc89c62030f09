/*
 * Fetches the site navigation list from the public search API on first request and returns the
 * stored list on later calls.
 */
using Microsoft.AspNetCore.Components;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using Website.Shared;

namespace Website.Client.Services
{
    public class NavigationStore
    {
        public HttpClient http;
        public NavigationStore(PublicHttp publicHttp)
        {
            http = publicHttp.Client;
        }

        public List<NavItem>? NavItems { get; set; }

        public async Task<List<NavItem>?> GetData()
        {
            // A null response leaves NavItems null, so the next call asks again; an empty list is
            // kept and reused.
            if (NavItems == null)
            {
                NavItems = await http.GetFromJsonAsync<List<NavItem>>("api/search/get_navigation");
            }
            return NavItems;
        }
    }
}
