/*
 * Lets a user pick an item from a searchable list of item metadata and add it as a new stash
 * entry. Search1 filters ItemList.RawData by name, and converter supplies each entry's display
 * text. AddItem copies the chosen entry's shortname into _item, appends it to the caller's
 * StashItems list, asks the shared Configuration instance to update config and state, then closes
 * the dialog with an Ok result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json;
using Website.Client.Pages.Pages.Configuration;
using Website.Shared.Configuration;
using Website.Shared.Models;

namespace Website.Client.Pages.Pages.Components
{
    [Authorize]
    public partial class StashAddDialog
    {
        [Parameter]
        public List<StashItem> StashItems { get; set; }

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private HttpClient httpClient { get; set; }

        private StashItem _item;
        private ItemMetadata _value;

        /// <summary>
        /// A null selection shows as null rather than throwing.
        /// </summary>
        Func<ItemMetadata, string> converter = p => p?.Name;

        private bool _processing = false;
        protected override async Task OnInitializedAsync( )
        {
            // _item must exist before AddItem or Clear runs, because both write to its fields.
            _item = new StashItem();
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
        }

        private async Task AddItem( )
        {
            // Without a selection nothing is added and the dialog stays open.
            if (_value == null)
            {
                Snackbar.Add("You need to select an item to add", Severity.Error);
                return;
            }

            _processing = true;
            _item.Item = _value.shortname;
            // StashItems is the parent's list object, so the parent sees the new entry without any
            // copy back.
            StashItems.Add(_item);
            Snackbar.Add("Item has been added!", Severity.Success);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateConfig(false);
            await Website.Client.Pages.Pages.Configuration.Configuration._instance.UpdateState();
            MudDialog.Close(DialogResult.Ok(true));
        }

        private void Clear( )
        {
            _value = null;
            _item.Min = 0;
            _item.Max = 0;
            _item.Item = string.Empty;
            StateHasChanged();
        }

        private async Task<IEnumerable<ItemMetadata>> Search1(string value)
        {
            // if text is null or empty, return all values
            if (string.IsNullOrEmpty(value))
            {
                return ItemList.RawData;
            }

            // This is a case-insensitive substring match, so "ore" matches a name such as "Metal
            // Ore".
            return ItemList.RawData
                .Where(x => x.Name.Contains(value, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
