/*
 * Renders a collapsible filter panel of four sections: discipline, department and category facets
 * from FacetPack, and the Brands list. RenderSection draws each header button with its chevron and
 * a content block, RenderFacets lists the facets of one type, and RenderOption turns each facet,
 * option value or brand into a FacetOptions child. For departments and categories, a checked facet
 * also expands into its option names and their values. Every option click goes to Click, which
 * adjusts value checks inside FacetPack and then raises Changed so the parent can react. Sequence
 * numbers restart at zero inside each region, so helpers and loops can reuse them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.Json;
using Website.Client.Services;
using Website.Shared;
using Website.Shared.Facets;

namespace Website.Client.Shared
{
    
    public class FacetFilter : ComponentBase
    {
        /// <summary>
        /// Scope attribute of the Blazor CSS isolation form, added to each element built here.
        /// </summary>
        private const string ScopeId = "b-z6z38v55xv";

        #region Parameter

        [Parameter]
        public FacetPackage FacetPack { get; set; } = null!;
        [Parameter]
        public List<FilterOption> Brands { get; set; } = null!;
        [Parameter]
        public List<StockItemSR> StockItems { get; set; } = null!;
        [Parameter]
        public EventCallback Changed { get; set; }
        [Parameter]
        public string SelectionString { get; set; } = string.Empty;

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "filter-inner-container");
            builder.AddAttribute(2, ScopeId);

            builder.OpenRegion(3);
            // Each section's header toggles its own visibility field by reference through
            // HeaderClicked.
            RenderSection(builder, "Discipline", disciplineVisible, () => HeaderClicked(ref disciplineVisible), null,
                b => RenderFacets(b, FacetType.Discipline, false, null, null));
            builder.CloseRegion();

            builder.OpenRegion(4);
            // Departments and categories pass true so that checked facets show their option names
            // and values.
            RenderSection(builder, "Departments", departmentVisible, () => HeaderClicked(ref departmentVisible), null,
                b => RenderFacets(b, FacetType.Department, true, null, null));
            builder.CloseRegion();

            builder.OpenRegion(5);
            RenderSection(builder, "Categories", categoiresVisible, () => HeaderClicked(ref categoiresVisible), null,
                b => RenderFacets(b, FacetType.Category, true, "filter-label", "filter-label-disabled"));
            builder.CloseRegion();

            builder.OpenRegion(6);
            RenderSection(builder, "Brands", brandsVisible, () => HeaderClicked(ref brandsVisible), "padding-bottom: 0;",
                b =>
                {
                    // Each brand gets its own region so RenderOption's fixed sequence numbers
                    // begin fresh; with no key set, brands are matched by position when the tree
                    // is diffed.
                    foreach (var brand in Brands)
                    {
                        b.OpenRegion(0);
                        RenderOption(b, brand, "filter-label", "filter-label-disabled");
                        b.CloseRegion();
                    }
                });
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// Content is always rendered; a hidden section only adds a class, e.g. visible false gives
        /// "filter-option-container filter-option-collapsed", and true gives the base class plus a
        /// trailing space. The chevron points up while the section is open.
        /// </summary>
        private void RenderSection(RenderTreeBuilder builder, string title, bool visible, Action toggle, string? style, Action<RenderTreeBuilder> content)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "filter-button");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            builder.AddAttribute(3, ScopeId);
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "filter-button-text");
            builder.AddAttribute(6, ScopeId);
            builder.AddContent(7, title);
            builder.CloseElement();
            builder.OpenComponent<Icon>(8);
            builder.AddAttribute(9, "Name", visible ? Icons.ChevronUp : Icons.ChevronDown);
            builder.AddAttribute(10, "Fill", "var(--dark-grey)");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "filter-option-container " + (visible ? "" : "filter-option-collapsed"));
            // Sequence 13 is simply skipped when there is no style, which the diff accepts because
            // the numbers still rise.
            if (style != null)
            {
                builder.AddAttribute(13, "style", style);
            }
            builder.AddAttribute(14, ScopeId);
            builder.OpenRegion(15);
            content(builder);
            builder.CloseRegion();
            builder.CloseElement();
        }

        private void RenderFacets(RenderTreeBuilder builder, FacetType type, bool withChildren, string? labelStyle, string? labelStyleDisabled)
        {
            foreach (var facet in FacetPack.Facets.Where(i => i.FacetType == type))
            {
                builder.OpenRegion(0);
                RenderOption(builder, facet, labelStyle, labelStyleDisabled);
                builder.CloseRegion();

                // Children appear only when withChildren is set and IsChecked is exactly true;
                // null or false both skip, and discipline facets never expand.
                if (!withChildren || facet.IsChecked != true) continue;

                // The query is deferred, so it is enumerated once by Count and again by the loop.
                var names = FacetPack.FacetOptionNames.Where(i => i.FacetParentId == facet.Id);
                if (names.Count() > 0)
                {
                    builder.OpenElement(1, "div");
                    builder.AddAttribute(2, "class", "filter-names-container");
                    builder.AddAttribute(3, ScopeId);
                    foreach (var name in names)
                    {
                        builder.OpenElement(4, "label");
                        builder.AddAttribute(5, "class", "filter-label-names");
                        builder.AddAttribute(6, ScopeId);
                        builder.AddContent(7, name.Name);
                        builder.CloseElement();

                        builder.OpenElement(8, "div");
                        builder.AddAttribute(9, "class", "filter-names-container-inner");
                        builder.AddAttribute(10, ScopeId);
                        // Values are matched by their option name's Id and always use the values
                        // label class, keeping only the disabled style from the caller.
                        foreach (var value in FacetPack.FacetOptionValues.Where(i => i.FacetOptionNameId == name.Id))
                        {
                            builder.OpenRegion(11);
                            RenderOption(builder, value, "filter-label-values", labelStyleDisabled);
                            builder.CloseRegion();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// The label parameters are set only when non-null, so a null leaves that parameter on
        /// FacetOptions unset.
        /// </summary>
        private void RenderOption(RenderTreeBuilder builder, IFilterOption option, string? labelStyle, string? labelStyleDisabled)
        {
            builder.OpenComponent<FacetOptions>(0);
            builder.AddAttribute(1, "IFilterOption", option);
            if (labelStyle != null)
            {
                builder.AddAttribute(2, "LabelStyle", labelStyle);
            }
            if (labelStyleDisabled != null)
            {
                builder.AddAttribute(3, "LabelStyleDisabled", labelStyleDisabled);
            }
            builder.AddAttribute(4, "OnClickCallback", EventCallback.Factory.Create<IFilterOption>(this, Click));
            builder.CloseComponent();
        }

        #endregion

        #region Visibility

        private bool disciplineVisible = true;
        private bool departmentVisible = true;
        private bool categoiresVisible = true;
        private bool brandsVisible = true;

        /// <summary>
        /// Flips the field the caller passed by reference and asks for a re-render so the chevron
        /// and collapse class update.
        /// </summary>
        private void HeaderClicked(ref bool visibility)
        {
            visibility = !visibility;
            StateHasChanged();
        }

        #endregion

        #region Events

        public async Task Click(IFilterOption ifo)
        {
            // Options with a null IsChecked are ignored entirely, and Changed is not raised for
            // them.
            if (ifo.IsChecked is null) return;

            //Start Hack
            if (ifo is Facet facet )
            {
                var names = FacetPack.FacetOptionNames.Where(i => i.FacetParentId == facet.Id).ToList();

                // For a facet with exactly one option name holding exactly one value, that value
                // is checked on every click, whether the facet is being checked or unchecked.
                if (names.Count() == 1)
                {
                    var values = FacetPack.FacetOptionValues.Where(i => i.FacetOptionNameId == names[0].Id).ToList();

                    if (values.Count() == 1)
                    {
                        values[0].IsChecked = true;
                    }
                }
                
                //End Hack
                if (facet.IsChecked == false)   //Because it's not assigned until after this funciton exits
                {
                    //Remove all checks from sub facetValues
                    FacetPack.FacetOptionValues.Where(i => names.FirstOrDefault(j => j.Id == i.FacetOptionNameId) != null).ToList().ForEach(i => i.IsChecked = false);
                }
            }

            // Raised for every click that got past the null check, whether on a facet, an option
            // value or a brand.
            await Changed.InvokeAsync();
        }

        #endregion

    }
}
