/*
 * On initialization, navigates to the login route with client-side routing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Website.Client.Pages.Pages.Authentication
{
	[Authorize]
	public class LoginRedirect : ComponentBase
	{
		[Inject] private NavigationManager UriHelper { get; set; }

		protected override void OnInitialized()
		{
			UriHelper.NavigateTo("/authentication/login");
		}
	}
}
