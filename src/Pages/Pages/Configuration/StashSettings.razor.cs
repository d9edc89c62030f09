/*
 * Renders an authorized management page that shows a grid of item cards, each with an image and a
 * numeric count field. The render tree is built by hand: BuildRenderTree wraps the content in an
 * AuthorizeView, RenderAuthorized picks between a loading spinner and the title plus grid,
 * RenderItems emits one grid cell per ItemsToCraft entry, and RenderItemCard fills that cell.
 * OnInitializedAsync checks the user and organization, sets breadcrumbs and loads the
 * configuration before clearing PageLoading, which is the flag the renderer reads to leave the
 * spinner.
 */
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared.Configuration;
using Website.Shared.Models;
using Website.Shared.Models.Database;

namespace Website.Client.Pages.Pages.Configuration;

/// <summary>
/// The attribute guards the route, while OnInitializedAsync repeats the check and redirects to
/// login itself.
/// </summary>
[Authorize]
[Route("/management/stashsettings")]
public class StashSettings : ComponentBase 
{
	[Inject] private ClientUserProvider UserProvider { get; set; }
	[Inject] private NavigationManager navMan { get; set; }
	[Inject] private HttpClient httpClient { get; set; }
	[Inject] private IDialogService DialogService { get; set; }
	[Inject] private ISnackbar Snackbar { get; set; }
	[Inject] private IConfiguration Configuration { get; set; }
	/// <summary>
	/// Starts true so the first render, which runs before the awaits in OnInitializedAsync finish,
	/// shows only the spinner.
	/// </summary>
	private bool PageLoading = true;
	private MudForm form;
	private GaliumConfiguration model;
	
	/// <summary>
	/// Drives the grid, so this single entry yields exactly one card.
	/// </summary>
	public List<RustItem> ItemsToCraft { get; set; } = new List<RustItem>
	{
		new RustItem(
			"https://rustlabs.com/img/items180/wood.png",
			"wood",
			"Wood",
			null,
			null,
			-151838493,
			null,
			null)
	};
	
	public record RustItem(
		string Image,
		string Shortname,
		string Name,
		string HeldEntity,
		string Model,
		int Id,
		List<string> Components,
		string Category
	)
	{
		/// <summary>
		/// Re-declaring the positional Model parameter with only a getter makes it read-only, so a
		/// with expression cannot set it.
		/// </summary>
		public string Model { get; } = Model;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<AuthorizeView>(0);
		// The authentication state passed in is ignored and the same authorized content is always
		// rendered.
		builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
		builder.CloseComponent();
	}

	private void RenderAuthorized(RenderTreeBuilder builder)
	{
		// Returns early so the title and grid are not emitted until loading finishes.
		if (PageLoading)
		{
			builder.OpenComponent<MudProgressCircular>(2);
			builder.AddAttribute(3, "Color", Color.Primary);
			builder.AddAttribute(4, "Style", "height:300px;width:300px;margin-left: 40%;margin-top: 10%");
			builder.AddAttribute(5, "Indeterminate", true);
			builder.CloseComponent();
			return;
		}

		builder.OpenComponent<MudText>(6);
		builder.AddAttribute(7, "Typo", Typo.h5);
		builder.AddAttribute(8, "Color", Color.Primary);
		builder.AddAttribute(9, "Class", "mb-4");
		builder.AddAttribute(10, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(11, "Proxy Settings")));
		builder.CloseComponent();
		builder.AddMarkupContent(12, "\r\n\t    ");

		builder.OpenComponent<MudGrid>(13);
		builder.AddAttribute(14, "ChildContent", (RenderFragment)RenderItems);
		builder.CloseComponent();
	}

	private void RenderItems(RenderTreeBuilder builder)
	{
		// The fixed sequence number 15 is reused on each pass, which Blazor allows because it
		// marks one source position; cells are diffed by order since no key is set.
		foreach (var item in ItemsToCraft)
		{
			builder.OpenComponent<MudItem>(15);
			builder.AddAttribute(16, "xs", 6);
			builder.AddAttribute(17, "md", 3);
			builder.AddAttribute(18, "Style", "display: flex;");
			// The foreach variable is fresh on each iteration, so each card's lambda captures its
			// own item.
			builder.AddAttribute(19, "ChildContent", (RenderFragment)(itemBuilder => RenderItemCard(itemBuilder, item)));
			builder.CloseComponent();
		}
	}

	private void RenderItemCard(RenderTreeBuilder builder, RustItem item)
	{
		builder.OpenComponent<MudPaper>(20);
		builder.AddAttribute(21, "Elevation", 8);
		builder.AddAttribute(22, "Style", "margin: 5px; padding: 5px");
		builder.AddAttribute(23, "ChildContent", (RenderFragment)(paperBuilder =>
		{
			paperBuilder.OpenComponent<MudImage>(24);
			paperBuilder.AddAttribute(25, "Style", "max-width: 200px");
			// With the shortname "wood", the source becomes the configured base value followed by
			// "wood.png"; item.Image is not used here.
			paperBuilder.AddAttribute(26, "Src", Configuration["RustItemImagesUrl"] + item.Shortname + ".png");
			paperBuilder.CloseComponent();
			paperBuilder.AddMarkupContent(27, "\r\n    \r\n                        ");

			paperBuilder.OpenComponent<MudNumericField<int>>(28);
			paperBuilder.AddAttribute(29, "Value", 1);
			// The callback passes the card's item along with the new count.
			paperBuilder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<int>(this, new System.Func<int, Task>(arg => ChangeInput(arg, item))));
			paperBuilder.AddAttribute(31, "Label", "Count");
			paperBuilder.AddAttribute(32, "Variant", Variant.Filled);
			paperBuilder.AddAttribute(33, "Min", 1);
			paperBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}
	
	protected override async Task OnInitializedAsync()
	{
		// Stops before any fetch, leaving PageLoading true while navigation happens.
		if (UserProvider == null || !UserProvider.IsAuthenticated)
		{
			navMan.NavigateTo("/authentication/login", false, false);
			return;
		}

		ActiveOrg = await DataCoreDTO.GetCurrentOrg(httpClient, UserProvider.User);

		// Without an organization the configuration cannot be requested, so the user is sent to
		// the organizations page instead.
		if (ActiveOrg == null)
		{
			Snackbar.Add("You must create or join an org to access that page!", Severity.Error);
			navMan.NavigateTo("/personal/organizations", false, false);
			return;
		}
		else
		{
			Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
		}

		// Replaces the first two slots of the layout's shared breadcrumb list.
		MainLayout._items[0] = new BreadcrumbItem("Management", href: "#", disabled: false, icon: null);
		MainLayout._items[1] = new BreadcrumbItem("ProxySettings", href: "#", disabled: false, icon: null);

		// PageLoading is cleared only after this fetch completes, so a failing request leaves the
		// spinner showing.
		model = await DataCoreDTO.GetConfiguration(httpClient, ActiveOrg.id);
		PageLoading = false;
	}
	
	private bool _processing;
	private Organization ActiveOrg;

	/// <summary>
	/// Only requests a re-render; neither the count nor the item is stored.
	/// </summary>
	protected async Task ChangeInput(int args, RustItem item)
	{
		this.StateHasChanged();
	}
}
