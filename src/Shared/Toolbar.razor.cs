/*
 * Builds the site header: logo, navigation, login and basket icons, and a search box, with a
 * basket panel rendered after it when requested. The full Navigation or the collapsible
 * NavigationSmall is chosen by comparing browser width to settings.NavMenuThreshold. That width is
 * read after the first render and again on every ScrollListener.ResizeEnded event. The resize
 * handler is kept in resized so Dispose can detach it. Search text is written on the input's
 * change event and submitted from the search icon or the Enter key.
 */
using Microsoft.AspNetCore.Components;
using System;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared.Util;

namespace Website.Client.Shared;
public class Toolbar : ComponentBase, IDisposable {
	[Inject] NavigationManager nav { get; set; }
	[Inject] Settings settings { get; set; }
	[Inject] IJSRuntime js { get; set; }

	/// <summary>
	/// Starts false, so the first render always shows the full navigation until OnAfterRenderAsync
	/// has measured the width.
	/// </summary>
	private bool isNavSmall = false;
	private bool navSmallVisible = false;
	private bool basketVisible = false;
	private string searchText;
	/// <summary>
	/// Holds the exact delegate subscribed to ResizeEnded, because removing it later needs the same
	/// instance.
	/// </summary>
	private EventHandler<SizePos> resized;

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "toolbar");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "menu pl2 pr2 pt pb");
		builder.AddMarkupContent(4, "<a href=\"/\"><img src=\"/content/icons/cyralor-logo.svg\"></a>");

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "nav");
		if(!isNavSmall) {
			builder.OpenComponent<Navigation>(7);
			builder.CloseComponent();
		}
		else {
			builder.OpenComponent<NavigationSmall>(8);
			builder.AddAttribute(9, "Show", navSmallVisible);
			builder.AddAttribute(10, "RequestClose", EventCallback.Factory.Create(this, RequestMenuClose));
			builder.CloseComponent();
		}
		builder.CloseElement();

		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "icons");
		if(isNavSmall) {
			builder.OpenComponent<Icon>(13);
			builder.AddAttribute(14, "Name", Icons.Menu);
			builder.AddAttribute(15, "Class", "hover-pointer");
			builder.AddAttribute(16, "Fill", "var(--dark-grey)");
			builder.AddAttribute(17, "Label", "Nav Menu");
			builder.AddAttribute(18, "Focusable", true);
			builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleShowSmallMenu));
			builder.CloseComponent();
		}
		builder.OpenComponent<LoginDisplay>(20);
		builder.CloseComponent();
		builder.OpenComponent<BasketIcon>(21);
		// Showing the basket also clears navSmallVisible, so the small menu closes when the basket
		// opens.
		builder.AddAttribute(22, "RequestShowBasket", EventCallback.Factory.Create(this, () => {
			basketVisible = true;
			navSmallVisible = false;
		}));
		builder.AddAttribute(23, "RequestHideBasket", EventCallback.Factory.Create(this, () => {
			basketVisible = false;
		}));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(24, "div");
		builder.AddAttribute(25, "class", "search pl2 pr2");
		builder.OpenComponent<Icon>(26);
		builder.AddAttribute(27, "Name", Icons.Search);
		builder.AddAttribute(28, "Focusable", true);
		builder.AddAttribute(29, "Fill", "var(--dark-grey)");
		builder.AddAttribute(30, "Class", "hover-pointer");
		builder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginSearch));
		builder.CloseComponent();
		builder.OpenElement(32, "input");
		builder.AddAttribute(33, "class", "input");
		builder.AddAttribute(34, "type", "text");
		builder.AddAttribute(35, "placeholder", "Search bikes, frames parts & accessories...");
		builder.AddAttribute(36, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, InputKeyUp));
		// With the onchange binder and SetUpdatesAttributeName this is the expansion of a two-way
		// binding: searchText is written only when the browser raises change, not on each
		// keystroke.
		builder.AddAttribute(37, "value", BindConverter.FormatValue(searchText));
		builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => searchText = value, searchText));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();

		if(basketVisible) {
			builder.OpenComponent<BasketView>(39);
			builder.AddAttribute(40, "RequestClose", EventCallback.Factory.Create(this, () => {
				basketVisible = false;
			}));
			builder.CloseComponent();
		}
	}

	protected async override Task OnAfterRenderAsync(bool firstRender) {
		if(firstRender) {
			// The width is read here rather than during initialisation because JavaScript interop
			// is only reliably available once the component has rendered.
			SizePos sp = await js.InvokeAsync<SizePos>("getBrowserDims");
			// For example, if the threshold were 768 and the window 600 wide, isNavSmall becomes
			// true and the toolbar re-renders with NavigationSmall and the menu icon.
			isNavSmall = sp.Width < settings.NavMenuThreshold;
			if(isNavSmall) {
				// If the width is small, we need to re-render
				StateHasChanged();
			}

			// Re-render if the width crosses the threshold
			ScrollListener.ResizeEnded += resized = (o, e) => {
				isNavSmall = e.Width < settings.NavMenuThreshold;
				StateHasChanged();
			};
		}
	}

	public void Dispose() {
		// Without this the event would keep a reference to the disposed toolbar and keep calling
		// StateHasChanged on it; if no first render happened, resized is null and removing it does
		// nothing.
		ScrollListener.ResizeEnded -= resized;
	}

	private void ToggleShowSmallMenu() {
		// Runs from an EventCallback bound to this component, so the toggled state is rendered
		// without calling StateHasChanged.
		navSmallVisible = !navSmallVisible;
	}

	private void RequestMenuClose() {
		Console.WriteLine("### Request menu called");
		navSmallVisible = false;
		StateHasChanged();
	}

	private void InputKeyUp(KeyboardEventArgs e) {
		if(e.Key == "Enter" || e.Key == "Return") {
			// Navigate to the search page
			BeginSearch();
		}
	}

	private void BeginSearch() {
		// Text of fewer than three characters is ignored: "ab" returns here, while "abc" navigates
		// to /search/ followed by the sanitized text.
		if(string.IsNullOrEmpty(searchText) || searchText.Length <= 2) {
			return;
		}

		string encoded = SearchHelper.Sanitize(searchText);
		nav.NavigateTo("/search/" + encoded);
	}
}
