/*
 * Renders the sign-in page as a heading, a short note and a full-width button. Clicking the button
 * asks the server for a sign-in address and sends the browser there.
 */
namespace Website.Client.Pages.Pages.Authentication
{
	using Microsoft.AspNetCore.Authorization;
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Rendering;
	using Microsoft.AspNetCore.Components.Web;
	using MudBlazor;
	using Website.Client.Shared;
	using Website.Shared.Models.Database;

	/// <summary>
	/// AllowAnonymous takes precedence over Authorize, so signed-out visitors can reach this page.
	/// </summary>
	[Authorize]
	[AllowAnonymous]
	[Route("/authentication/login")]
	[Layout(typeof(AuthLayout))]
	public class Login : ComponentBase
	{
		[Inject] private HttpClient httpClient { get; set; }
		[Inject] private NavigationManager navMan { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MudText>(0);
			builder.AddAttribute(1, "Typo", Typo.h4);
			builder.AddAttribute(2, "GutterBottom", true);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Sign In")));
			builder.CloseComponent();

			builder.OpenComponent<MudText>(4);
			builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Ensure your network has added you to their org")));
			builder.CloseComponent();

			builder.OpenComponent<MudButton>(6);
			builder.AddAttribute(7, "Variant", Variant.Filled);
			builder.AddAttribute(8, "Color", Color.Primary);
			// Passing this as the receiver ties the click to this component's event handling.
			builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
			builder.AddAttribute(10, "Size", Size.Large);
			builder.AddAttribute(11, "FullWidth", true);
			builder.AddAttribute(12, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Sign In")));
			builder.CloseComponent();
		}

		private async Task SignIn()
		{
			var loginUrl = await DataCoreDTO.GetSigninURL(httpClient);
			// forceLoad makes the browser do a full page load instead of client-side routing, so
			// the returned address is fetched from its server.
			navMan.NavigateTo(loginUrl, forceLoad: true);
		}
	}
}
