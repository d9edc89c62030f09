/*
 * Renders nothing and navigates to the login route as soon as it is initialised, so placing it in
 * a page performs that redirect.
 */
using Microsoft.AspNetCore.Components;

namespace Website.Client.Shared
{
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        protected override void OnInitialized()
        {
            Navigation.NavigateTo("auth/login");
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
