/*
 * Routes /authentication/{action} to the WebAssembly RemoteAuthenticatorView, wrapped in a div
 * with class marg2 inside the main layout. The action route segment is passed through as the
 * view's Action, and the login path is overridden to /auth/login. While signing out or completing
 * sign-out, the view shows an Authorizing component with a message, and after sign-out succeeds
 * the page goes to the site root.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Website.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Website.Client;
using Microsoft.AspNetCore.Components.Authorization;

namespace Website.Client.Pages
{
    [Layout(typeof(MainLayout))]
    [Route("/authentication/{action}")]
    public class Authentication : ComponentBase
    {
        [Parameter] public string? Action { get; set; }

        [Inject] private NavigationManager nav { get; set; } = default!;
        [Inject] private SignOutSessionStateManager SignOutManager { get; set; } = default!;
        [Inject] private AuthenticationStateProvider authenticationStateProvider { get; set; } = default!;

        /// <summary>
        /// Only LogInPath is set here, so every other authentication path keeps the value this
        /// options object starts with.
        /// </summary>
        private RemoteAuthenticationApplicationPathsOptions PathOptions = new()
        {
            LogInPath = "/auth/login"
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "marg2");
            builder.OpenComponent<RemoteAuthenticatorView>(2);
            // Action comes from the {action} route segment, for example "logout" for
            // /authentication/logout.
            builder.AddAttribute(3, "Action", Action);
            builder.AddAttribute(4, "ApplicationPaths", PathOptions);
            builder.AddAttribute(5, "LogOutSucceeded", (RenderFragment)(logOutSucceeded =>
            {
                // The navigation to the root runs as a side effect whenever this fragment is
                // rendered, and is dispatched through InvokeAsync onto the component's renderer
                // context.
                logOutSucceeded.AddContent(6, InvokeAsync(() => nav.NavigateTo("/")));
            }));
            builder.AddAttribute(7, "CompletingLogOut", (RenderFragment)(completingLogOut =>
            {
                // Logout and completing-logout both show the same Authorizing message, so the user
                // sees one steady text across both steps.
                completingLogOut.OpenComponent<Authorizing>(8);
                completingLogOut.AddAttribute(9, "Message", "Signing out...");
                completingLogOut.CloseComponent();
            }));
            builder.AddAttribute(10, "LogOut", (RenderFragment)(logOut =>
            {
                logOut.OpenComponent<Authorizing>(11);
                logOut.AddAttribute(12, "Message", "Signing out...");
                logOut.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
