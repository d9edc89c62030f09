/*
 * Fetches front-page data through the public API client on initialization, stores its two HTML
 * fragments as the intro and grid content, then clears the loading flag and re-renders.
 */
using Microsoft.AspNetCore.Components;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Pages
{
    public partial class Index : IPageTitle
    {
        [Inject] PublicHttp pubHttp {get; set;} = null!;
        [Inject] SessionData session {get; set;} = null!;

        public string Title {get; set;} = "Cyralor B2B - Home";
        private HttpClient http = null!;

        private string grid = "";
        private string intro = "";
        private bool loading = true;

        protected override async Task OnInitializedAsync()
        {
            // The client comes from the injected PublicHttp wrapper instead of an injected
            // HttpClient.
            http = pubHttp.Client;
            var pageData = await http.GetFromJsonAsync<PageData>("api/front_page/get_page_data");
            intro = pageData.HtmlFrag1;
            grid = pageData.HtmlFrag2;
            loading = false;
            StateHasChanged();
        }
    }
}
