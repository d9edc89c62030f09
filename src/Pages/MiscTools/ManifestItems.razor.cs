/*
 * Fetches the latest manifest as JSON from a relative API path and lists its items in a searchable
 * MudBlazor table with image, shortname, name, id, components, held entity and world model
 * columns. OnInitializedAsync hands the Page list to the static FillItems, which appends the
 * manifest's items, and then requests a render. BuildRenderTree binds that list as the table's
 * items and FilterFunc as its filter, and the search box writes searchString so each change
 * re-runs the filter. Each image cell points the browser at an image endpoint keyed by the item's
 * shortname, so images load one request per visible row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Website.Server.Features.Bases;
using static Website.Server.Features.Bases.RustManifestDTO;
using System.Net.Http.Json;

namespace Website.Client.Pages.MiscTools
{
    [Route("/ManifestItems")]
    public class ManifestItems : ComponentBase
    {

        [Inject]
        private NavigationManager navMan { get; set; }


        [Inject]
        private HttpClient httpClient { get; set; }

        /// <summary>
        /// Starts empty, so the table renders with no rows until the manifest arrives. FillItems
        /// only appends, so any rows a parent passes in stay in front of the fetched ones.
        /// </summary>
        [Parameter]
        public List<RustItem> Page { get; set; } = new List<RustItem>();

        /// <summary>
        /// An empty or whitespace-only value disables filtering.
        /// </summary>
        private string searchString = "";
        /// <summary>
        /// Set only by the table's selection callback and passed back as SelectedItem, so the
        /// table's selection survives re-renders.
        /// </summary>
        private RustItem selectedItem;


        /// <summary>
        /// Matches case-insensitively on either Name or Shortname and ignores the other fields. For
        /// example, "rock" matches an item named "Rock" and also any shortname containing "rock".
        /// An item with both fields null is hidden while any search is active.
        /// </summary>
        private bool FilterFunc(RustItem element)
        {
            if (string.IsNullOrWhiteSpace(searchString))
                return true;
            if (element.Name != null && element.Name.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            if (element.Shortname != null && element.Shortname.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Render frames are built by hand. Blazor's diff pairs frames between renders by their
        /// literal sequence numbers, so changing or reusing them outside a loop changes how rows
        /// are matched.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Rust Manifest - Items")));
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "MaxWidth", MaxWidth.ExtraLarge);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudTable<RustItem>>(7);
                container.AddAttribute(8, "Style", "margin-top: 25px; padding-top: 10px");
                // The table reads this same list instance, so items appended by FillItems appear
                // on the next render.
                container.AddAttribute(9, "Items", Page);
                container.AddAttribute(10, "Height", "850px");
                container.AddAttribute(11, "FixedHeader", true);
                container.AddAttribute(12, "Dense", true);
                container.AddAttribute(13, "Hover", true);
                container.AddAttribute(14, "Bordered", false);
                container.AddAttribute(15, "Striped", true);
                container.AddAttribute(16, "Filter", new Func<RustItem, bool>(FilterFunc));
                container.AddAttribute(17, "SelectedItem", selectedItem);
                // Creating the callback with this as receiver re-renders this component after each
                // selection change.
                container.AddAttribute(18, "SelectedItemChanged", EventCallback.Factory.Create<RustItem>(this, value => selectedItem = value));

                container.AddAttribute(19, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudText>(20);
                    toolbar.AddAttribute(21, "Typo", Typo.h4);
                    toolbar.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "Rust Items")));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudSpacer>(25);
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudTextField<string>>(27);
                    toolbar.AddAttribute(28, "Placeholder", "Search");
                    toolbar.AddAttribute(29, "Variant", Variant.Filled);
                    toolbar.AddAttribute(30, "Adornment", Adornment.Start);
                    toolbar.AddAttribute(31, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                    toolbar.AddAttribute(32, "IconSize", Size.Medium);
                    toolbar.AddAttribute(33, "Class", "mt-0");
                    toolbar.AddAttribute(34, "Value", searchString);
                    // Storing the text and re-rendering makes the table run FilterFunc again over
                    // every item.
                    toolbar.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchString = value));
                    toolbar.CloseComponent();
                }));

                container.AddAttribute(36, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(37);
                    header.AddAttribute(38, "ChildContent", (RenderFragment)(th => th.AddContent(39, "Image")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(41);
                    header.AddAttribute(42, "ChildContent", (RenderFragment)(th => th.AddContent(43, "Shortname")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(45);
                    header.AddAttribute(46, "ChildContent", (RenderFragment)(th => th.AddContent(47, "Full Name")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(49);
                    header.AddAttribute(50, "ChildContent", (RenderFragment)(th => th.AddContent(51, "Item ID")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(53);
                    header.AddAttribute(54, "ChildContent", (RenderFragment)(th => th.AddContent(55, "Components")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(57);
                    header.AddAttribute(58, "ChildContent", (RenderFragment)(th => th.AddContent(59, "HeldEntity")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(61);
                    header.AddAttribute(62, "ChildContent", (RenderFragment)(th => th.AddContent(63, "WorldModel")));
                    header.CloseComponent();
                }));

                // Invoked once for each item that passes the filter. The seven cells must stay in
                // the same order as the seven MudTh headers above.
                container.AddAttribute(64, "RowTemplate", (RenderFragment<RustItem>)(rustItem => row =>
                {
                    row.OpenComponent<MudTd>(65);
                    row.AddAttribute(66, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(67, "img");
                        // Builds a relative image URL from the shortname. A null shortname
                        // concatenates as empty, which leaves just the endpoint prefix with no
                        // name.
                        cell.AddAttribute(68, "src", "./api/ItemImage/" + rustItem.Shortname);
                        cell.AddAttribute(69, "style", "height: 50px; width: 50px");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(71);
                    row.AddAttribute(72, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(73, "p");
                        cell.AddAttribute(74, "style", "font-size: 18px");
                        // Missing text fields show "None" in place of an empty cell.
                        cell.AddContent(75, rustItem.Shortname ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(77);
                    row.AddAttribute(78, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(79, "p");
                        cell.AddAttribute(80, "style", "font-size: 16px");
                        cell.AddContent(81, rustItem.Name ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(83);
                    row.AddAttribute(84, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(85, "p");
                        cell.AddAttribute(86, "style", "font-size: 18px");
                        // Id is added without a fallback, unlike the text columns.
                        cell.AddContent(87, rustItem.Id);
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(89);
                    row.AddAttribute(90, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudGrid>(91);
                        cell.AddAttribute(92, "ChildContent", (RenderFragment)(grid =>
                        {
                            // Each component gets its own grid item. Every item in the loop reuses
                            // sequence number 93, which Blazor allows for frames created inside a
                            // loop.
                            foreach (string component in rustItem.Components)
                            {
                                grid.OpenComponent<MudItem>(93);
                                grid.AddAttribute(94, "ChildContent", (RenderFragment)(item =>
                                {
                                    item.OpenElement(95, "p");
                                    item.AddAttribute(96, "class", "component-text");
                                    item.AddAttribute(97, "style", "padding: 2px; margin: 0px!important;");
                                    item.AddContent(98, component);
                                    item.CloseElement();
                                }));
                                grid.CloseComponent();
                            }
                        }));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(100);
                    row.AddAttribute(101, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(102, "p");
                        cell.AddAttribute(103, "style", "font-size: 16px");
                        // A null held entity or world model is shown as "None".
                        cell.AddContent(104, rustItem.HeldEntity ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(106);
                    row.AddAttribute(107, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(108, "p");
                        cell.AddAttribute(109, "style", "font-size: 16px");
                        cell.AddContent(110, rustItem.Model ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();
                }));

                container.CloseComponent();
            }));
            builder.CloseComponent();
        }



        protected override async Task OnInitializedAsync()
        {

            // Fills the bound list in place, so the table picks up the new rows through the same
            // reference.
            await FillItems(Page, httpClient);


            // Requests a render once the items are in the list.
            StateHasChanged();

        }


        /// <summary>
        /// Public and static, so other code can fill any list with any HttpClient. The relative
        /// path is resolved against the client's BaseAddress. GetFromJsonAsync throws on a
        /// non-success status, and FillItems does not catch that, so the exception reaches the
        /// caller. Items are appended without clearing, so calling it twice on one list adds every
        /// item twice.
        /// </summary>
        public static async Task FillItems(List<RustItem> list, HttpClient client)
        {
             


            // A JSON body of null gives a null manifest, which the checks below turn into a no-op.
            RustManifestDTO manifest = await client.GetFromJsonAsync<RustManifestDTO>("./api/manifest/latest");

            // A missing manifest or a manifest without an Items array leaves the list unchanged.
            if (manifest != null)
            {
                if (manifest.Items != null)
                {

                    // Adds the manifest's items in their JSON order, after whatever the list
                    // already holds.
                    list.AddRange(manifest.Items);

                }
            }

        }


    }
}
