/*
 * Downloads a pipe-delimited text table from a configured URL, turns each well-formed row into an
 * Entity and shows the rows in a searchable MudBlazor table. OnInitializedAsync empties and
 * refills the shared Page list, then asks for a re-render. BuildRenderTree binds that same list as
 * the table's items and passes FilterFunc as its filter. The search box writes searchString, so
 * each typed value re-runs FilterFunc over every row. The table's selection is mirrored into
 * selectedItem through a callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Website.Client.Pages.MiscTools
{
    [Route("/ManifestEntities")]
    public class ManifestEntities : ComponentBase
    {

        [Inject]
        private NavigationManager navMan { get; set; }


        [Inject]
        private HttpClient httpClient { get; set; }

        [Inject]
        private IConfiguration Configuration { get; set; }

        /// <summary>
        /// Starts as an empty list, so the table can render with no rows before the download
        /// finishes. OnInitializedAsync clears it first, so any list a parent passes in is emptied
        /// and then refilled with the fetched rows.
        /// </summary>
        [Parameter]
        public List<Entity> Page { get; set; } = new List<Entity>();

        /// <summary>
        /// An empty or whitespace-only value means no filtering, and every row is shown.
        /// </summary>
        private string searchString = "";
        /// <summary>
        /// Written only by the table's SelectedItemChanged callback and handed back as
        /// SelectedItem, which keeps the table's selection across re-renders.
        /// </summary>
        private Entity selectedItem;


        /// <summary>
        /// One parsed data row. FullString keeps the raw line so a search can match text from any
        /// column at once.
        /// </summary>
        public class Entity
        {
            public string FullString;
            public string Shortname;
            public string Fullname;
            public string PrefabID;
            /// <summary>
            /// Defaults to an empty list, so an Entity built without components still renders an
            /// empty grid rather than failing in the row loop.
            /// </summary>
            public List<string> Components = new List<string>();
        }

        /// <summary>
        /// Matches the search text case-insensitively against the whole raw line, not against
        /// single fields. For example, "box" matches a row whose full name or any component
        /// contains "Box". A row whose FullString is null is hidden whenever a search is active.
        /// </summary>
        private bool FilterFunc(Entity element)
        {
            if (string.IsNullOrWhiteSpace(searchString))
                return true;
            if (element.FullString != null && element.FullString.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Render frames are built by hand. The sequence numbers must stay literal constants,
        /// because Blazor's diff pairs frames between renders by these numbers. Gaps such as 3 and
        /// 24 do no harm.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Rust Manifest - Entities")));
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "MaxWidth", MaxWidth.ExtraLarge);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudTable<Entity>>(7);
                container.AddAttribute(8, "Style", "margin-top: 25px; padding-top: 10px");
                // Passes the same list instance that OnInitializedAsync fills, so new rows appear
                // on the next render without setting the parameter again.
                container.AddAttribute(9, "Items", Page);
                container.AddAttribute(10, "Height", "850px");
                container.AddAttribute(11, "FixedHeader", true);
                container.AddAttribute(12, "Dense", true);
                container.AddAttribute(13, "Hover", true);
                container.AddAttribute(14, "Bordered", false);
                container.AddAttribute(15, "Striped", true);
                container.AddAttribute(16, "Filter", new Func<Entity, bool>(FilterFunc));
                container.AddAttribute(17, "SelectedItem", selectedItem);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the selection changes.
                container.AddAttribute(18, "SelectedItemChanged", EventCallback.Factory.Create<Entity>(this, value => selectedItem = value));

                container.AddAttribute(19, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudText>(20);
                    toolbar.AddAttribute(21, "Typo", Typo.h4);
                    toolbar.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "Rust Entities")));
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
                    // Each change stores the new text and triggers a re-render, which re-applies
                    // FilterFunc to all rows.
                    toolbar.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchString = value));
                    toolbar.CloseComponent();
                }));

                container.AddAttribute(36, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(37);
                    header.AddAttribute(38, "ChildContent", (RenderFragment)(th => th.AddContent(39, "Shortname")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(41);
                    header.AddAttribute(42, "ChildContent", (RenderFragment)(th => th.AddContent(43, "Full Name")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(45);
                    header.AddAttribute(46, "ChildContent", (RenderFragment)(th => th.AddContent(47, "Prefab ID")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(49);
                    header.AddAttribute(50, "ChildContent", (RenderFragment)(th => th.AddContent(51, "Components")));
                    header.CloseComponent();
                }));

                // Called once for each row that passes the filter. The cells must stay in the same
                // order as the MudTh headers above, so a new column needs both a header and a
                // cell.
                container.AddAttribute(52, "RowTemplate", (RenderFragment<Entity>)(entity => row =>
                {
                    row.OpenComponent<MudTd>(53);
                    row.AddAttribute(54, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(55, "p");
                        cell.AddAttribute(56, "style", "font-size: 18px");
                        // A null field shows "None". An empty string from the split is shown as an
                        // empty cell.
                        cell.AddContent(57, entity.Shortname ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(59);
                    row.AddAttribute(60, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(61, "p");
                        cell.AddAttribute(62, "style", "font-size: 16px");
                        cell.AddContent(63, entity.Fullname ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(65);
                    row.AddAttribute(66, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(67, "p");
                        cell.AddAttribute(68, "style", "font-size: 18px");
                        cell.AddContent(69, entity.PrefabID ?? "None");
                        cell.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(71);
                    row.AddAttribute(72, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudGrid>(73);
                        cell.AddAttribute(74, "ChildContent", (RenderFragment)(grid =>
                        {
                            // Every component item reuses sequence number 75; Blazor allows this
                            // for frames emitted inside a loop.
                            foreach (string component in entity.Components)
                            {
                                grid.OpenComponent<MudItem>(75);
                                grid.AddAttribute(76, "ChildContent", (RenderFragment)(item =>
                                {
                                    item.OpenElement(77, "p");
                                    item.AddAttribute(78, "class", "component-text");
                                    item.AddAttribute(79, "style", "padding: 2px; margin: 0px!important;");
                                    item.AddContent(80, component);
                                    item.CloseElement();
                                }));
                                grid.CloseComponent();
                            }
                        }));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));

                container.CloseComponent();
            }));
            builder.CloseComponent();
        }



        protected override async Task OnInitializedAsync()
        {


            // A null result becomes an empty string. Splitting that yields one empty line, which
            // the next step removes.
            List<string> allLines = (await httpClient.GetStringOrNull(Configuration["RustEntitiesUrl"]) ?? "").Split('\n').ToList();

            // Drops up to four leading lines. Math.Min keeps RemoveRange from throwing when fewer
            // than four lines arrive.
            allLines.RemoveRange(0, Math.Min(4, allLines.Count));

            Page.Clear();
            foreach (var line in allLines)
            {
                // A row such as "|a|b|c|d|" splits into six parts: an empty part, then a, b, c, d,
                // then another empty part. That is why the fields are read from indexes 1 to 4.
                var lineSplit = line.Split('|');
                Console.WriteLine(lineSplit.Length);
               // Any line that does not split into exactly six parts is skipped, including blank
               // lines and lines with an extra pipe inside a field.
               if(lineSplit.Length == 6)
                {
                    Page.Add(new Entity
                    {
                        FullString = line,
                        Shortname = lineSplit[1],
                        Fullname = lineSplit[2],
                        PrefabID = lineSplit[3],
                        Components = lineSplit[4].Split("<br>").ToList()
                    });
                }
            }

            // Requests a render once the list is filled.
            StateHasChanged();

        }
    }
}
