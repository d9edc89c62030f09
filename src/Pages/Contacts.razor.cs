/*
 * Code-behind for a contacts page that navigates home on request and clears its loading flag after
 * the first render.
 */
using Microsoft.AspNetCore.Components;

namespace Website.Client.Pages
{
    public partial class Contacts
    {
        [Inject] NavigationManager nav { get; set; } = null!;

        private bool loading = true;

        private void GoHome()
        {
            nav.NavigateTo("/", false);
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Changes made in OnAfterRender are not re-rendered automatically, so
                // StateHasChanged is required.
                loading = false;
                StateHasChanged();
            }
        }
    }
}
