/*
 * Runs a dealer-finder map. On initialization it fetches the dealer list and dealer codes from the
 * public API, subscribes to a static pin-click event, and sends pins to JavaScript map functions.
 * Changing the selected brand code clears the chosen dealer and redraws the pins: only dealers
 * carrying that code, or every dealer for ALLBRANDS. A pin click looks the dealer up by id and
 * works out its web link and code list for display. Dispose removes the handler so the static
 * event stops calling a disposed component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Pages
{
    public partial class DealerMap : IPageTitle, IDisposable
    {
        [Inject] PublicHttp pubHttp {get; set;} = null!;
        [Inject] IJSRuntime js {get; set;} = null!;

        public string Title {get; set;} = "Cyralor B2B - Find a Dealer Map";

        private List<DealerMapInfo>? DealerMapInfos { get; set; } = null;

        private List<DealerCodeInfo>? DealerCodeInfos { get; set; } = null;

        private string _selection = "ALLBRANDS";
        private string Selection 
        {
            get { return _selection; }
            // The pin refresh is not awaited, so StateHasChanged runs while the clearPins and
            // addPins calls may still be pending.
            set { _selection = value; selectedDealer = null; SetPinsAsync(); this.StateHasChanged();}
        }

        DealerMapInfo? selectedDealer = null;
        string? selectedDealerWebLink;
        List<string>? selectedDealerCodes;
        private bool loading = true;
        /// <summary>
        /// Kept so Dispose can unsubscribe the exact delegate instance that OnInitializedAsync
        /// added.
        /// </summary>
        private EventHandler<string> pinClicked;

        protected override async Task OnInitializedAsync()
        {
            DealerMapInfos = await pubHttp.Client.GetFromJsonAsync<List<DealerMapInfo>>("api/dealer_map");
            DealerCodeInfos = await pubHttp.Client.GetFromJsonAsync<List<DealerCodeInfo>>("api/dealer_map/dealer_codes");
            Client.Services.ScrollListener.MapPinClicked += pinClicked = (o, e) => MapPinClicked(e);
            await SetPinsAsync();
            loading = false;
            StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Runs once, after the first render, when JavaScript interop is available.
                await js.InvokeVoidAsync("loadMap");
            }
        }

        public void Dispose()
        {
            Client.Services.ScrollListener.MapPinClicked -= pinClicked;
        }

        private void MapPinClicked(string id)
        {
            if (DealerMapInfos == null || DealerCodeInfos == null)
            {
                return;
            }

            selectedDealer = DealerMapInfos.FirstOrDefault(i => i.Id == id);
            if (selectedDealer == null)
            {
                selectedDealerWebLink = null;
                selectedDealerCodes = null;
            }
            else
            {
                selectedDealerWebLink = string.IsNullOrEmpty(selectedDealer.Website) 
                    ? "" : selectedDealer.Website.StartsWith("http") ? selectedDealer.Website : "//" + selectedDealer.Website;
                // Codes are comma-separated and empty entries are dropped, so "A1,,B2" gives [A1,
                // B2]. A missing code gives null.
                selectedDealerCodes = string.IsNullOrEmpty(selectedDealer.DealerCode) ? null : selectedDealer.DealerCode
                    .Split(",", StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            StateHasChanged();
        }

        private async Task SetPinsAsync()
        {
            if (DealerMapInfos == null || DealerCodeInfos == null)
            {
                return;
            }
            // Clear pins.
            await js.InvokeAsync<Task>("clearPins");

            // Add new pins.
            IEnumerable<DealerMapInfo> dealsToShow;
            // Choose to either show all, or brand-specific pins.
            if (Selection != "ALLBRANDS") 
            {
                // Matches whole codes after splitting, not substrings: "A1,B2" matches selection
                // B2 but not B. Entries are not trimmed, so " B2" would not match B2.
                dealsToShow = DealerMapInfos.Where(i => !string.IsNullOrEmpty(i.DealerCode) && i.DealerCode.Split(",", StringSplitOptions.RemoveEmptyEntries).Contains(Selection));
            }
            else 
            {   
                dealsToShow = DealerMapInfos;
            }

            var col = "#5995ED";
            List<MapPin>? pinList = new List<MapPin>();
            foreach(var d in dealsToShow)
            {
                var m = new MapPin();
                m.Color = col;
                m.Latitude = (double)d.Latitude;
                m.Longitude = (double)d.Longitude;
                m.Id = d.Id;
                m.Title = d.Name;
                m.Description = GetAddress(d);

                pinList.Add(m);
            }

            // Wrapping the list in an object array passes it to addPins as a single argument.
            await js.InvokeAsync<Task>("addPins", new object[] {pinList});
        }

        private string GetAddress(DealerMapInfo dmi)
        {
            string address = string.Empty;
            List<string?> addressList = new List<string?>()
            {
                dmi.Addr1, dmi.Addr2, dmi.Addr3, dmi.Addr4, dmi.Postcode
            };
            foreach (var item in addressList)
            {
                address += System.Net.WebUtility.HtmlEncode(item);
                // Parts are compared by value with the last part. Any earlier part equal to the
                // postcode gets no separator, and that includes null when the postcode is null.
                if (item != addressList.Last())
                {
                    address += ",<br/>";
                }
            }
            return address;
        }
    }
}
