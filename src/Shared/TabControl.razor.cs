/*
 * Renders a row of header buttons, one per registered page, above a content area that cascades the
 * control itself to its child content. Pages join through AddPage, which makes the first one
 * active and re-renders so each header appears as its page registers. Clicking a header sets
 * activePage, and on the next render that page's button gets the tabs-active class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Website.Client.Shared;

public class TabControl : ComponentBase {
	[Parameter] public RenderFragment? ChildContent { get; set; }
	[Parameter] public string HeaderStyle { get; set; } = "tabs";
	[Parameter] public string ContentStyle { get; set; } = "tabs-content";

	public List<TabPage> tabPages = new List<TabPage>();
	public TabPage? activePage;

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", HeaderStyle);
		foreach(TabPage tp in tabPages) {
			builder.OpenElement(2, "button");
			builder.AddAttribute(3, "class", tp == activePage ? "tabs-active" : string.Empty);
			// The callback is bound to this component, so Blazor re-renders it after HeaderClicked
			// runs and no explicit StateHasChanged is needed.
			builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HeaderClicked(tp)));
			builder.AddContent(5, tp.Header);
			builder.CloseElement();
		}
		builder.CloseElement();

		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", ContentStyle);
		builder.OpenElement(8, "div");
		builder.OpenComponent<CascadingValue<TabControl>>(9);
		builder.AddAttribute(10, "Value", this);
		// Wrapping ChildContent in a CascadingValue lets any descendant that declares a cascading
		// TabControl parameter receive this instance.
		builder.AddAttribute(11, "ChildContent", (RenderFragment)(childBuilder => {
			childBuilder.AddContent(12, ChildContent);
		}));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
	}

	private void HeaderClicked(TabPage tp) {
		activePage = tp;
	}

	public void AddPage(TabPage tabPage) {
		tabPages.Add(tabPage);

		// Only the first page added becomes active automatically; later pages stay inactive until
		// their header is clicked.
		if(tabPages.Count == 1) {
			activePage = tabPage;
		}

		// To show the page headers (we could be overly agressive here
		// and add the headers before all pages are rendered, but it shows
		// better being seen incremently)
		StateHasChanged();
	}
}
