/*
 * Shows an account page for signed-in users with three tabs, Profile, Email and Password, each
 * hosting an editor that receives the same ClientUser object. The user is not fetched from the
 * server: GetClientUser builds it from claims of the current authentication state every time
 * parameters are set, and the editors receive it on the next render. Until that first lookup
 * finishes, User is null and each editor is handed null.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Shared;

namespace Website.Client.Pages.Auth
{
    /// <summary>
    /// Restricts this route to authenticated users, which is why the claims read below are expected
    /// to be present.
    /// </summary>
    [Authorize]
    [Layout(typeof(AuthLayout))]
    [Route("/auth/manage")]
    public class ManageAccount : ComponentBase
    {
        [Inject]
        private Website.Client.Services.PublicHttp pubHttp { get; set; }

        [Inject]
        private AuthenticationStateProvider authStateProvider { get; set; }

        private Website.Shared.ClientUser User { get; set; }

        private HttpClient http;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<TabControl>(1);
            // Sequence numbers keep counting through the nested fragments, so every frame built in
            // this method has its own fixed number.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<TabPage>(3);
                tabs.AddAttribute(4, "Header", "Profile");
                tabs.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<ProfileEditor>(6);
                    // All three editors get the same instance, so a change one of them makes to
                    // its properties is seen by the others.
                    page.AddAttribute(7, "User", User);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<TabPage>(8);
                tabs.AddAttribute(9, "Header", "Email");
                tabs.AddAttribute(10, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<EmailEditor>(11);
                    page.AddAttribute(12, "User", User);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<TabPage>(13);
                tabs.AddAttribute(14, "Header", "Password");
                tabs.AddAttribute(15, "ChildContent", (RenderFragment)(page =>
                {
                    page.OpenComponent<UpdatePassword>(16);
                    page.AddAttribute(17, "User", User);
                    page.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<PageTitle>(18);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(20, "Cyralor B2B - Manage Account Details");
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            http = pubHttp.Client;
        }

        /// <summary>
        /// Runs after initialization and again on each parameter set, so User is rebuilt from the
        /// current claims every time rather than cached.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await GetClientUser();
        }

        private async Task GetClientUser()
        {
            // The authentication state comes from the injected provider, so the result reflects
            // whatever claims it currently holds.
            var authState = await authStateProvider.GetAuthenticationStateAsync();

            var c = new Website.Shared.ClientUser();
            // Claims are matched by exact type string; an absent claim leaves the property null,
            // and when a type occurs more than once only the first is used.
            c.Email = authState.User.Claims.FirstOrDefault(i => i.Type == "email")?.Value;
            c.FirstName = authState.User.Claims.FirstOrDefault(i => i.Type == "firstname")?.Value;
            c.LastName = authState.User.Claims.FirstOrDefault(i => i.Type == "lastname")?.Value;
            c.Phone = authState.User.Claims.FirstOrDefault(i => i.Type == "phonenumber")?.Value;
            c.SageAccount = authState.User.Claims.FirstOrDefault(i => i.Type == "sageaccount")?.Value;

            // A new object is assigned instead of the old one being changed, so the editors
            // receive a fresh reference on the next render.
            User = c;
        }
    }
}
