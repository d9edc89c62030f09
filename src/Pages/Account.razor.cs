/*
 * Renders the signed-in user's account page: a greeting, navigation buttons, role-gated sections
 * and tabs of order views. OnParametersSetAsync fetches account info from the server and reads the
 * first and last name from the user's claims. It then clears the loading flag and re-renders, so
 * the greeting, the account status and the trailing status div update together. Sections wrapped
 * in AuthorizeView with Roles render only for users in one of the listed roles. The address-change
 * button builds a mailto link from server-supplied text and the user's claims, then navigates to
 * it.
 */
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages;

/// <summary>
/// Any authenticated user can open the page; the role lists inside the render tree narrow what each
/// user sees.
/// </summary>
[Route("/account")]
[Layout(typeof(MainLayout))]
[Authorize]
public class Account :  ComponentBase {
    [Inject] private PublicHttp? pubHttp {get; set;}
    [Inject] private HttpClient? http { get; set; }
    [Inject] private AuthenticationStateProvider? authenticationStateProvider { get; set; }
    [Inject] private SignOutSessionStateManager? signOutManager { get;set; }
    [Inject] private NavigationManager? navManager { get; set; }

    /// <summary>
    /// True until OnParametersSetAsync finishes; it picks the class of the status div rendered near
    /// the end of the tree.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Null both before loading and when the server reports AccountId -1, and AccountStatus
    /// receives it in either state.
    /// </summary>
    private AccountInfo? accountInfo = null;
    /// <summary>
    /// Null before loading, so the heading reads just "Welcome, " until the claims are read.
    /// </summary>
    private string? firstName;
    private string? lastName;

    /// <summary>
    /// Sequence numbers are literal constants per source position so the renderer can diff
    /// successive renders; a new element needs its own unique number, not a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page page-shadow pl2 pr2 pb2");
        builder.AddAttribute(2, "style", "background-color: white");

        builder.OpenElement(3, "div");
        builder.OpenComponent<AuthorizeView>(4);
        // AuthorizeView without Roles renders this for any authenticated user, and the fragment
        // reads firstName and lastName at render time.
        builder.AddAttribute(5, "ChildContent", (RenderFragment<AuthenticationState>)(context => inner => {
            inner.OpenElement(6, "h1");
            inner.AddContent(7, "Welcome, ");
            inner.AddContent(8, firstName);
            inner.AddContent(9, " ");
            inner.AddContent(10, lastName);
            inner.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "info-row");
        builder.OpenComponent<AuthorizeView>(13);
        // Only users in the Admin role get the admin-page button.
        builder.AddAttribute(14, "Roles", "Admin");
        builder.AddAttribute(15, "ChildContent", (RenderFragment<AuthenticationState>)(context => inner => {
            inner.OpenElement(16, "div");
            inner.OpenElement(17, "button");
            inner.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AdminPage));
            inner.AddContent(19, "Admin Page");
            inner.CloseElement();
            inner.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageProfile));
        builder.AddContent(23, "Manage Account");
        builder.CloseElement();
        builder.AddMarkupContent(24, "<p>Change password.<br>Edit email address.<br>Change contact info.</p>");
        builder.CloseElement();

        builder.OpenComponent<AuthorizeView>(25);
        // A comma-separated list admits a user in any listed role, so both Admin and TradeUser see
        // invoices, back orders and downloads.
        builder.AddAttribute(26, "Roles", "Admin,TradeUser");
        builder.AddAttribute(27, "ChildContent", (RenderFragment<AuthenticationState>)(context => inner => {
            inner.OpenElement(28, "div");
            inner.OpenElement(29, "button");
            inner.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageInvoicesClicked));
            inner.AddContent(31, "Invoices");
            inner.CloseElement();
            inner.AddMarkupContent(32, "<p>View &amp; print invoices or credits.<br>Pay outstanding invoices.</p>");
            inner.CloseElement();

            inner.OpenElement(33, "div");
            inner.OpenElement(34, "button");
            inner.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ManageBackOrdersClicked));
            inner.AddContent(36, "Back Orders");
            inner.CloseElement();
            inner.AddMarkupContent(37, "<p>View &amp; search back ordered items.<br>Download back order data as a spreadsheet.</p>");
            inner.CloseElement();

            inner.OpenElement(38, "div");
            inner.OpenElement(39, "button");
            inner.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadDataClicked));
            inner.AddContent(41, "Downloads");
            inner.CloseElement();
            inner.AddMarkupContent(42, "<p>Image Packs &amp; Product Data downloads.</p>");
            inner.CloseElement();
        }));
        builder.CloseComponent();
        // Closes the info-row div opened above, so the sign-out button and the sections after it
        // are not inside it.
        builder.CloseElement();

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginSignOut));
        builder.AddContent(45, "Sign Out");
        builder.CloseElement();

        builder.OpenComponent<AuthorizeView>(46);
        builder.AddAttribute(47, "Roles", "Admin,TradeUser");
        builder.AddAttribute(48, "ChildContent", (RenderFragment<AuthenticationState>)(context => inner => {
            inner.OpenElement(49, "div");
            inner.AddMarkupContent(50, "<h2>Account Status</h2>");
            inner.OpenComponent<AccountStatus>(51);
            // Passes whatever accountInfo holds at render time, including null while loading.
            inner.AddAttribute(52, "AccountInfo", accountInfo);
            inner.CloseComponent();
            inner.CloseElement();

            inner.OpenElement(53, "div");
            inner.AddMarkupContent(54, "<h2>Manage Addresses</h2>");
            inner.OpenComponent<AddressPicker>(55);
            inner.CloseComponent();
            inner.OpenElement(56, "button");
            inner.AddAttribute(57, "class", "mt");
            inner.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAddressChangeEmailAsync));
            inner.AddContent(59, "Request new or change of address");
            inner.CloseElement();
            inner.AddMarkupContent(60, "<p>If you need a new address adding or need to change an exisiting address, click the button above to let us know.</p>");
            inner.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(61, "div");
        builder.AddMarkupContent(62, "<h2>Orders</h2>");
        builder.OpenComponent<TabControl>(63);
        // Each TabPage is passed as child content of TabControl, and each tab page holds one
        // orders view component.
        builder.AddAttribute(64, "ChildContent", (RenderFragment)(tabs => {
            tabs.OpenComponent<TabPage>(65);
            tabs.AddAttribute(66, "Header", "Web Orders");
            tabs.AddAttribute(67, "ChildContent", (RenderFragment)(page => {
                page.OpenComponent<WebOrdersView>(68);
                page.CloseComponent();
            }));
            tabs.CloseComponent();

            tabs.OpenComponent<TabPage>(69);
            tabs.AddAttribute(70, "Header", "All Orders");
            tabs.AddAttribute(71, "ChildContent", (RenderFragment)(page => {
                page.OpenComponent<OrdersView>(72);
                page.CloseComponent();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        // Closes the outer page div; the status div and page title after it are its siblings.
        builder.CloseElement();

        builder.OpenElement(73, "div");
        // The class changes from loading to loaded once OnParametersSetAsync has filled the fields
        // and re-rendered.
        builder.AddAttribute(74, "class", loading ? "loading" : "loaded");
        builder.CloseElement();

        builder.OpenComponent<PageTitle>(75);
        builder.AddAttribute(76, "ChildContent", (RenderFragment)(title => {
            title.AddContent(77, "Cyralor B2B - Account");
        }));
        builder.CloseComponent();
    }

    // Load the model on initialization
    protected override async Task OnParametersSetAsync() {
        // The server uses AccountId -1 for no account, and that response is stored as null.
        var res = await http!.GetFromJsonAsync<AccountInfo>("api/account/get_account_info");
        accountInfo = res!.AccountId == -1 ? null : res;

        var claims = (await authenticationStateProvider!.GetAuthenticationStateAsync()).User.Claims;
        // Where several claims share a type, the first one is used.
        firstName = (from c in claims where c.Type == "firstname" select c).FirstOrDefault()!.Value;
        lastName = (from c in claims where c.Type == "lastname" select c).FirstOrDefault()!.Value;
        loading = false;
        // Re-renders so the names, account status and loaded class appear.
        StateHasChanged();
    }

    public void ManageProfile() {
        navManager!.NavigateTo("auth/manage");
    }

    public void AdminPage() {
        navManager!.NavigateTo("admin");
    }

    /// <summary>
    /// The sign-out state must be stored before navigating, so that the logout page can see that
    /// the app itself requested sign-out.
    /// </summary>
    private async Task BeginSignOut(MouseEventArgs args) {
         await signOutManager!.SetSignOutState();
         navManager!.NavigateTo("authentication/logout");
    }

	/// <summary>
	/// Returns without doing anything if the user is not authenticated, lacks a "name" or
	/// "sageaccount" claim, or the server returns no email text.
	/// </summary>
	private async Task SendAddressChangeEmailAsync() {
		var user = (await authenticationStateProvider!.GetAuthenticationStateAsync()).User;
		
		if (user.Identity!.IsAuthenticated) {
			var username = (from c in user.Claims where c.Type == "name" select c).FirstOrDefault();
			var sageAccount = (from c in user.Claims where c.Type == "sageaccount" select c).FirstOrDefault();
			if (username == null || sageAccount == null)
				return;


			EmailText? emailText = await http!.GetFromJsonAsync<EmailText>("api/account/get_address_change_email_text");
			if (emailText is null) {
				return;
			}

			// Percent-encodes the characters that would break the mailto query, with % first so
			// later escapes are not encoded again; line breaks are dropped from the subject. For
			// example "Address & change" becomes "Address%20%26%20change".
			string subject = emailText.Subject.Replace("%", "%25").Replace("&", "%26").Replace("#", "%23").Replace(" ", "%20").Replace("\r", "").Replace("\n", "");
			// Placeholders are replaced before encoding, so the user name and account value are
			// escaped too; line breaks become %0D and %0A so the body keeps its lines.
			string body = emailText.Text.Replace("{username}", username.Value).Replace("{account}", sageAccount.Value).Replace("%", "%25").Replace("&", "%26").Replace("#", "%23").Replace(" ", "%20").Replace("\r", "%0D").Replace("\n", "%0A");
			string mailtoLink = $"mailto:{emailText.To}?subject={subject}&body={body}";

			// A mailto address is handed to the browser, which normally opens a mail client rather
			// than a page of this app.
			navManager!.NavigateTo(mailtoLink);
		}
	}


	/// <summary>
	/// These handlers use paths with a leading slash, which resolve from the site root, whereas
	/// "auth/manage" and "admin" resolve against the app's base address.
	/// </summary>
	private void ManageInvoicesClicked() {
        navManager!.NavigateTo("/transactions");
	}
    private void ManageBackOrdersClicked()
    {
        navManager!.NavigateTo("/backorders");
    }
    private void DownloadDataClicked()
    {
        navManager!.NavigateTo("/downloads");
    }
}
