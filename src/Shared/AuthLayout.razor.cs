/*
 * Layout for the sign-in area. It places the shared ModalDialog ahead of a full-screen background
 * holding a logo that links to the site root, and renders the page's Body inside the container
 * below the logo.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public class AuthLayout : LayoutComponentBase
    {
        [Inject]
        SessionData session { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog comes first, so that it listens before a page shows a dialog as it initialises.
            builder.OpenComponent<ModalDialog>(8);
            builder.CloseComponent();
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "background");
            builder.AddAttribute(2, "style", "background-image: url('content/site-images/login_screen_2.jpg');");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.AddMarkupContent(5, "<div class=\"logo\"><a href=\"/\"><img src=\"/content/icons/cyralor-logo.svg\"></a></div>\n        ");
            // Body is the routed page content that LayoutComponentBase supplies.
            builder.AddContent(6, Body);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
