/*
 * Shows stock items fetched from QueryUrl under a heading, using the client taken from PublicHttp.
 * Every parameter update resets scroll through JavaScript for the element keyed by id, but the
 * list is fetched again only when QueryUrl differs from the last value seen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using Website.Shared;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public partial class RangeView
    {
        [Inject] private IJSRuntime js { get; set; }
        [Inject] private PublicHttp pubHttp { get; set; }

        private HttpClient client;
        [Parameter] public string Heading { get; set; } = "";
        [Parameter] public string QueryUrl { get; set; } = "";
        public string id = Helpers.Base64Guid();
        private List<StockItemSR> Items { get; set; } = new();
        private string prevQueryUrl = "";

        protected override void OnInitialized()
        {
            client = pubHttp.Client;            
        }

        protected override async Task OnParametersSetAsync()
        {
            await js.InvokeVoidAsync("resetScroll", id);
            // prevQueryUrl starts empty, so the first non-empty URL triggers a fetch, while an
            // empty QueryUrl never does.
            if (QueryUrl != prevQueryUrl)
            {                
                Items = await client.GetFromJsonAsync<List<StockItemSR>>(QueryUrl);
            }
            prevQueryUrl = QueryUrl;
        }


    }
}
