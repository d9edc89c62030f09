/*
 * Renders a Blazor page that turns an ordered list of chosen items into one console bind string
 * made of craft.add commands. The items come from Manifest, which OnInitializedAsync passes to
 * ManifestItems.FillItems. Users add entries by searching Manifest or by clicking a preset, and
 * LoadPreset parses a preset into ItemsToCraft and ItemsNumber. BuildRenderTree draws the preset
 * buttons, the search results, the chosen items with their count fields and the bind text from
 * GetCraftString. ItemsToCraft keeps order and may hold the same item more than once, while
 * ItemsNumber holds one count per item Id that every copy shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using static Website.Server.Features.Bases.RustManifestDTO;

namespace Website.Client.Pages.MiscTools
{
    /// <summary>
    /// Routed at /CraftCalculator; the chosen items, counts and search text are held only in this
    /// instance's properties.
    /// </summary>
    [Route("/CraftCalculator")]
    public class CraftCalculator : ComponentBase
    {
        [Inject]
        private NavigationManager navMan { get; set; }
        [Inject]
        private HttpClient httpClient { get; set; }
        [Parameter]
        public List<RustItem> Manifest { get; set; } = new List<RustItem>();
        /// <summary>
        /// Order matters: GetCraftString emits one craft.add per entry in list order. Entries are
        /// added by search clicks or LoadPreset and removed by clicking their image.
        /// </summary>
        [Parameter]
        public List<RustItem> ItemsToCraft { get; set; } = new List<RustItem>();
        /// <summary>
        /// Maps item Id to the count to craft. Entries are never removed, so a count set for an
        /// item survives its removal and returns if the item is added again.
        /// </summary>
        public Dictionary<int, int> ItemsNumber { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// Each entry is "shortname count" separated by one space, which LoadPreset splits. A
        /// shortname that repeats inside a preset, such as lock.key, becomes two list entries that
        /// share one count.
        /// </summary>
        public Dictionary<string, List<string>> Presets { get; set; } = new Dictionary<string, List<string>>()
        {
            {"Starter Base", new List<string>(){
                "building.planner 1",
                "hammer 1",
                "door.hinged.wood 1",
                "lock.key 1",
                "cupboard.tool 1",
                "lock.key 1",
                "sleepingbag 1"
            } },
            {"Double Doors", new List<string>(){
                "lock.code 6",
                "door.double.hinged.metal 6",
                "lock.code 6",
                "wall.frame.garagedoor 6"
            } },
            {"Embrasures", new List<string>() {
                "shutter.metal.embrasure.b 6",
                "wall.window.glass.reinforced 6"
            } },
            {"Full Kit", new List<string>(){
                "hoodie 1",
                "pants 1",
                "metal.facemask 1",
                "metal.plate.torso 1",
                "roadsign.kilt 1",
                "shoes.boots 1"
            } },
            {"Full Kit with AK", new List<string>(){
                "hoodie 1",
                "pants 1",
                "metal.facemask 1",
                "metal.plate.torso 1",
                "roadsign.kilt 1",
                "shoes.boots 1",
                "rifle.ak 1",
                "ammo.rifle 32"
            } },
            {"Full Locker Kit", new List<string>(){
                "hoodie 1",
                "pants 1",
                "metal.facemask 1",
                "metal.plate.torso 1",
                "roadsign.kilt 1",
                "shoes.boots 1",
                "rifle.ak 1",
                "ammo.rifle 32",
                "weapon.mod.holosight 1",
                "weapon.mod.lasersight 1",
                "syringe.medical 6",
                "wall.external.high 5"
            } }
        };
        /// <summary>
        /// While this is null or empty the search grid is not drawn; clicking a result sets it back
        /// to null to hide the grid.
        /// </summary>
        public string SearchValue { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
        /// renders. Loop bodies reuse the same numbers, so repeated items are matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "MaxWidth", MaxWidth.Large);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(3);
                content.AddAttribute(4, "Typo", Typo.h2);
                content.AddAttribute(5, "Align", Align.Center);
                content.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, "Crafting Bind Calculator")));
                content.CloseComponent();
                content.AddMarkupContent(8, "\n    \n    <br>\n    \n    ");

                content.OpenElement(9, "div");
                content.AddAttribute(10, "style", "display: flex");
                // Each loop pass captures its own preset variable, so every button calls
                // LoadPreset with its own key.
                foreach (var preset in Presets.Keys)
                {
                    content.OpenComponent<MudButton>(11);
                    content.AddAttribute(12, "FullWidth", true);
                    content.AddAttribute(13, "Variant", Variant.Filled);
                    content.AddAttribute(14, "Color", Color.Primary);
                    // A callback created with this as receiver makes the component re-render after
                    // LoadPreset, which refreshes both the item grid and the bind text.
                    content.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadPreset(preset)));
                    content.AddAttribute(18, "style", "padding: 15px; margin: 5px;");
                    content.AddAttribute(19, "ChildContent", (RenderFragment)(label => label.AddContent(20, preset)));
                    content.CloseComponent();
                }
                content.CloseElement();
                content.AddMarkupContent(21, "\n    \n    <br>\n    \n    ");

                content.OpenComponent<MudText>(22);
                content.AddAttribute(23, "Typo", Typo.body2);
                content.AddAttribute(24, "Align", Align.Center);
                content.AddAttribute(25, "Style", "padding: 15px; margin: 15px;");
                content.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(27,
                    "\n        This tool calculates a crafting bind, which will automatically craft a bunch of items for you. \n" +
                    "        You can use this to press a single button and craft an entire clothing kit, provided you have the items.\n" +
                    "        The first item you add will be crafted first, then the rest in order. If you don't have materials for one of them, the rest will fail.\n" +
                    "        So, put the easiest to craft items (hoodie, pants) first in the list.\n    ")));
                content.CloseComponent();
                content.AddMarkupContent(28, "\n    \n    ");

                content.OpenComponent<MudText>(29);
                content.AddAttribute(30, "Typo", Typo.h4);
                content.AddAttribute(31, "Align", Align.Center);
                content.AddAttribute(32, "Style", "background: #0d090a; padding: 25px; margin: 15px; font-size: 1.2rem;");
                // Recomputed on every render, so count edits and list changes show up in the bind
                // text right away.
                content.AddAttribute(33, "ChildContent", (RenderFragment)(bind => bind.AddContent(34, GetCraftString())));
                content.CloseComponent();
                content.AddMarkupContent(35, "\n\n    <br>\n\n    ");

                content.OpenComponent<MudTextField<string>>(36);
                content.AddAttribute(37, "Label", "Add New Item");
                content.AddAttribute(38, "Variant", Variant.Filled);
                content.AddAttribute(39, "Value", SearchValue);
                // Storing the typed text triggers a re-render, which rebuilds the result grid
                // below from the new filter.
                content.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchValue = value));
                content.CloseComponent();

                if (!string.IsNullOrEmpty(SearchValue))
                {
                    content.OpenComponent<MudGrid>(41);
                    content.AddAttribute(42, "Style", "margin: 15px; padding: 5px");
                    content.AddAttribute(43, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Case-insensitive substring match on Name or Shortname; null manifest
                        // entries are skipped. Searching "ak" matches every item whose name or
                        // shortname contains those letters.
                        var found = Manifest.Where(i => i?.Name.Contains(SearchValue, StringComparison.OrdinalIgnoreCase) == true
                            || (i?.Shortname?.Contains(SearchValue, StringComparison.OrdinalIgnoreCase) ?? false));
                        foreach (var item in found)
                        {
                            grid.OpenComponent<MudItem>(44);
                            grid.AddAttribute(45, "xs", 6);
                            grid.AddAttribute(46, "md", 3);
                            grid.AddAttribute(47, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudPaper>(48);
                                cell.AddAttribute(49, "Elevation", 8);
                                cell.AddAttribute(50, "Style", "margin: 5px; padding: 5px");
                                cell.AddAttribute(51, "ChildContent", (RenderFragment)(paper =>
                                {
                                    paper.OpenComponent<MudButton>(52);
                                    paper.AddAttribute(53, "FullWidth", true);
                                    paper.AddAttribute(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                                    {
                                        // Appends to the end, so the item is crafted last. Adding
                                        // the same item twice gives two entries that share one
                                        // ItemsNumber count.
                                        ItemsToCraft.Add(item);
                                        SearchValue = null;
                                    }));
                                    paper.AddAttribute(57, "ChildContent", (RenderFragment)(image =>
                                    {
                                        image.OpenElement(58, "img");
                                        image.AddAttribute(59, "style", "max-width: 200px");
                                        // The image URL is relative and built from the shortname,
                                        // so an item without a shortname yields a path ending in
                                        // the bare prefix.
                                        image.AddAttribute(60, "src", "./api/ItemImage/" + item.Shortname);
                                        image.CloseElement();
                                    }));
                                    paper.CloseComponent();
                                }));
                                cell.CloseComponent();
                            }));
                            grid.CloseComponent();
                        }
                    }));
                    content.CloseComponent();
                }
                content.AddMarkupContent(61, "<br>\n    \n    ");

                content.OpenComponent<MudGrid>(62);
                content.AddAttribute(63, "ChildContent", (RenderFragment)(grid =>
                {
                    // Draws one card per list entry in craft order. Clicking the image removes the
                    // entry, and the numeric field edits its count.
                    foreach (var item in ItemsToCraft)
                    {
                        grid.OpenComponent<MudItem>(64);
                        grid.AddAttribute(65, "xs", 6);
                        grid.AddAttribute(66, "md", 3);
                        grid.AddAttribute(67, "Style", "display: flex;");
                        grid.AddAttribute(68, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudPaper>(69);
                            cell.AddAttribute(70, "Elevation", 8);
                            cell.AddAttribute(71, "Style", "margin: 5px; padding: 5px");
                            cell.AddAttribute(72, "ChildContent", (RenderFragment)(paper =>
                            {
                                paper.OpenComponent<MudButton>(73);
                                paper.AddAttribute(74, "FullWidth", true);
                                // List.Remove drops only the first entry equal to item; a
                                // duplicated item keeps its other copies.
                                paper.AddAttribute(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemsToCraft.Remove(item)));
                                paper.AddAttribute(78, "ChildContent", (RenderFragment)(image =>
                                {
                                    image.OpenElement(79, "img");
                                    image.AddAttribute(80, "style", "max-width: 200px");
                                    image.AddAttribute(81, "src", "./api/ItemImage/" + item.Shortname);
                                    image.CloseElement();
                                }));
                                paper.CloseComponent();
                                paper.AddMarkupContent(82, "\n\n                    ");

                                paper.OpenComponent<MudNumericField<int>>(83);
                                // With no stored count the field shows 1, matching what
                                // GetCraftString uses when the Id is missing.
                                paper.AddAttribute(84, "Value", ItemsNumber.TryGetValue(item.Id, out var number) ? number : 1);
                                // Routes edits through ChangeInput, which writes the count under
                                // item.Id and so changes it for every copy of that item.
                                paper.AddAttribute(85, "ValueChanged", EventCallback.Factory.Create<int>(this, arg => ChangeInput(arg, item)));
                                paper.AddAttribute(86, "Label", "Count");
                                paper.AddAttribute(87, "Variant", Variant.Filled);
                                paper.AddAttribute(88, "Min", 1);
                                paper.CloseComponent();
                            }));
                            cell.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Records a new count for an item Id and asks for a re-render so the bind string reflects
        /// it. It also writes the shortname and value to the console.
        /// </summary>
        protected async Task ChangeInput(int args, RustItem item)
        {
            Console.WriteLine(item.Shortname + " " + args.ToString());
            ItemsNumber[item.Id] = args;
            StateHasChanged();
        }
        /// <summary>
        /// Replaces the current list with a preset's items in preset order and sets their counts.
        /// An unknown name leaves everything unchanged.
        /// </summary>
        protected void LoadPreset(string name)
        {
            if (!Presets.TryGetValue(name, out var items))
                return;
            // Only the list is cleared; counts for items outside the preset remain in ItemsNumber.
            ItemsToCraft.Clear();
            foreach(var item in items)
            {
                var splitted = item.Split(' ');
                var shortname = splitted[0];
                // For "ammo.rifle 32" this gives shortname ammo.rifle and number 32; an entry
                // without a space gives 1. A non-numeric second token would make int.Parse throw.
                var number = splitted.Length > 1 ? int.Parse(splitted[1]) : 1;
                // Exact, case-sensitive match on Shortname. While Manifest is still empty every
                // lookup fails, so a click at that point only clears the list.
                var realItem = Manifest.FirstOrDefault(i => i.Shortname == shortname);
                if (realItem == null)
                    continue;
                ItemsToCraft.Add(realItem);
                // A repeated shortname writes the same Id again, so the last count in the preset
                // wins for all of its copies.
                ItemsNumber[realItem.Id] = number;
            }
        }
        /// <summary>
        /// Passes the Manifest list and the injected HttpClient to ManifestItems.FillItems, then
        /// requests a render so search and presets use whatever the list now holds.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await ManifestItems.FillItems(Manifest, httpClient);
            StateHasChanged();
        }
        /// <summary>
        /// Builds "bind j " followed by one "craft.add Id count;" per list entry. With Ids 10 and
        /// 20 and ItemsNumber {10: 3}, the result is "bind j craft.add 10 3;craft.add 20 1;".
        /// </summary>
        private string GetCraftString()
        {
            // An empty list shows a fixed sample bind instead of a bare "bind j ".
            if (ItemsToCraft.Count == 0)
                return "bind j craft.add 1751045826 1;craft.add 237239288 1;craft.add -1549739227 1;craft.add -194953424 1;craft.add 1110385766 1;craft.add 1850456855 1;";
            StringBuilder sb = new StringBuilder();
            sb.Append("bind j ");
            foreach(var item in ItemsToCraft)
            {
                int count = 1;
                // A missing Id leaves count at the default 0, and the check below turns that into
                // 1. Any stored positive count passes through unchanged.
                ItemsNumber.TryGetValue(item.Id, out count);
                if (count == 0)
                    count = 1;
                // Entries keep list order, so a duplicated item emits its craft.add line once per
                // copy.
                sb.Append($"craft.add {item.Id} {count};");
            }
            return sb.ToString();    
        }
    }
}
