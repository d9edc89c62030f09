/*
 * Renders the page shown when an email change has failed: a fixed error message, a Home button and
 * the browser tab title, inside the auth layout. It holds no state; the only behaviour is the
 * navigation in GoHome.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Shared;

namespace Website.Client.Pages.Auth
{
    [Layout(typeof(AuthLayout))]
    [Route("/auth/change-email-fail")]
    public class ChangeEmailFail : ComponentBase
    {
        [Inject]
        private NavigationManager nav { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div>\r\n    An error has occurred. Your email address has not been updated.\r\n</div>\r\n");
            builder.OpenElement(1, "button");
            // The callback is created with this component as its receiver, so Blazor re-renders
            // the page after the click is handled.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
            builder.AddContent(3, "Home");
            builder.CloseElement();

            builder.OpenComponent<PageTitle>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(6, "Cyralor B2B - Change Email Failed");
            }));
            builder.CloseComponent();
        }

        private void GoHome()
        {
            // Navigates inside the app to the root without forcing a full page reload and without
            // replacing the current history entry.
            nav.NavigateTo("/", false, false);
        }
    }
}
