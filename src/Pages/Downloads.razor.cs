/*
 * For users in the Admin or TradeUser roles, loads the downloadable file list from the account API
 * and splits it into data packs and image packs, each sorted by name. A failed request leaves both
 * lists empty, and the loading flag is cleared either way.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using Website.Shared;
using static Website.Client.ResultHelpers;

namespace Website.Client.Pages
{
    [Authorize(Roles = "Admin,TradeUser")]
    public partial class Downloads
    {
        [Inject] private HttpClient http {get; set;} = null!;

        List<DataFileInfo> dataFiles = new List<DataFileInfo>();
        List<DataFileInfo> imageFiles = new List<DataFileInfo>();
        bool loading = true;

        protected override async Task OnParametersSetAsync()
        {
            var result = await GetResultAsync(async () => await http.GetFromJsonAsync<List<DataFileInfo>>("/api/account/get_data_file_info"));
            // Match passes a successful list through and turns a failure into null, which leads to
            // the empty-list branch below.
            var serverFiles = result.Match(r => r, ex => null);

            if (serverFiles != null)
            {
                // Files of any type other than these two are not shown.
                dataFiles = serverFiles.Where(i => i.Type == DataFileType.DataPack).OrderBy(i => i.Name).ToList();
                imageFiles = serverFiles.Where(i => i.Type == DataFileType.ImagePack).OrderBy(i => i.Name).ToList();
            }
            else
            {
                dataFiles = new List<DataFileInfo>();
                imageFiles = new List<DataFileInfo>();
            }

            loading = false;
            StateHasChanged();
        }
    }
}
