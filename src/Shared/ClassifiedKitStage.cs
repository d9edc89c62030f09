/*
 * Renders one stage of a classified kit builder: a heading with the stage number and title, then a
 * table of the BuilderItems that belong to this KitType and stage. Each row has a radio or
 * checkbox, the free stock, the trade price and a product link. Clicking a row updates Selected on
 * the shared item objects and then reports the item through ClickCallback. Single-pick items clear
 * the rest of their stage, and multi-pick items toggle. Because Selected is written on the list's
 * own objects, whoever owns BuilderItems sees every change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    public partial class ClassifiedKitStage : ComponentBase
    {
        private const string Scope = "b-claa5b0oev";

        [Inject]
        private IJSRuntime? js { get; set; }

        [Parameter]
        public ClassifiedBuilderStageName StageName { get; set; }
        /// <summary>
        /// Must be non-null before rendering, since the row filter enumerates it. It is shared with
        /// the parent and changed in place by Click.
        /// </summary>
        [Parameter]
        public List<ClassifiedBuilderItem>? BuilderItems { get; set; }
        [Parameter]
        public ClassifiedKitType? KitType { get; set; }
        /// <summary>
        /// Raised after a row click has changed the selection, with the clicked item. It is not
        /// raised for item types other than single and multi pick.
        /// </summary>
        [Parameter]
        public EventCallback<ClassifiedBuilderItem> ClickCallback { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "classified-page");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, Scope);
            builder.AddContent(5, $"{StageName.Stage} - {StageName.Title}");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n    ");

            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "style", "width: 100%");
            builder.AddAttribute(9, Scope);
            builder.AddMarkupContent(10,
                $"<thead {Scope}><tr {Scope}><th {Scope}>Item</th>\r\n" +
                $"                <th class=\"no-stretch centre\" {Scope}>Stock</th>\r\n" +
                $"                <th class=\"no-stretch centre\" {Scope}>Trade</th>\r\n" +
                $"                <th class=\"no-stretch centre\" {Scope}>Link</th></tr></thead>\r\n        ");

            builder.OpenElement(11, "tbody");
            builder.AddAttribute(12, Scope);

            // Items of other kit types or stages are skipped. A null KitType matches no item whose
            // own KitType has a value.
            var stageItems = BuilderItems.Where(i => i.KitType == KitType && i.Stage == StageName.Stage);
            foreach (var item in stageItems)
            {
                builder.OpenElement(13, "tr");
                // The whole row is the click target. Stopping propagation keeps the click from
                // reaching handlers on enclosing elements.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Click(e, item)));
                builder.AddEventStopPropagationAttribute(15, "onclick", true);
                builder.AddAttribute(16, Scope);

                builder.OpenElement(17, "td");
                builder.AddAttribute(18, Scope);
                if (item.ItemType == ClassifiedItemType.SinglePick)
                {
                    builder.OpenElement(19, "input");
                    builder.AddAttribute(20, "type", "radio");
                    // Every radio in this stage shares this name, so the browser groups them.
                    // Their checked state comes from Selected, which Click sets.
                    builder.AddAttribute(21, "name", $"radio-options-{StageName.Stage}");
                    builder.AddAttribute(22, "id", item.Id);
                    builder.AddAttribute(23, "checked", item.Selected);
                    builder.AddAttribute(24, Scope);
                    builder.CloseElement();
                    builder.AddMarkupContent(25, "\r\n                            ");
                    builder.OpenElement(26, "label");
                    // The label targets the input by item Id, so clicking the name acts on the
                    // input.
                    builder.AddAttribute(27, "for", item.Id);
                    builder.AddAttribute(28, Scope);
                    builder.AddContent(29, Helpers.GetFriendlyName(item.StockItem));
                    builder.CloseElement();
                }
                else if (item.ItemType == ClassifiedItemType.MultiPick)
                {
                    builder.OpenElement(30, "input");
                    builder.AddAttribute(31, "type", "checkbox");
                    builder.AddAttribute(32, "id", item.Id);
                    builder.AddAttribute(33, "checked", BindConverter.FormatValue(item.Selected));
                    // The binding writes the checkbox state into item.Selected on change, and
                    // SetUpdatesAttributeName marks checked as the attribute this handler updates.
                    builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => item.Selected = value, item.Selected));
                    builder.SetUpdatesAttributeName("checked");
                    builder.AddAttribute(35, Scope);
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "\r\n                            ");
                    builder.OpenElement(37, "label");
                    builder.AddAttribute(38, "for", item.Id);
                    builder.AddAttribute(39, Scope);
                    builder.AddContent(40, Helpers.GetFriendlyName(item.StockItem));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(41, "\r\n                    ");

                builder.OpenElement(42, "td");
                builder.AddAttribute(43, "class", "no-stretch centre");
                builder.AddAttribute(44, Scope);
                // StockItem is read directly here and in the cells below, so every listed item
                // must have one.
                builder.AddContent(45, item.StockItem.FreeStock);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n                    ");

                builder.OpenElement(47, "td");
                builder.AddAttribute(48, "class", "no-stretch centre");
                builder.AddAttribute(49, Scope);
                // The currency symbol sits inside the format, so 1234.5 shows as £1,234.50.
                builder.AddContent(50, $"{item.StockItem.TradePrice:£#,##0.00}");
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n                    ");

                builder.OpenElement(52, "td");
                builder.AddAttribute(53, "class", "no-stretch centre");
                builder.AddAttribute(54, Scope);
                builder.OpenElement(55, "a");
                // Opens the product page in a new tab, with only the Url in the path.
                builder.AddAttribute(56, "href", "/product/" + item.StockItem.Url + "/");
                builder.AddAttribute(57, "target", "_blank");
                builder.AddAttribute(58, "style", "margin-left: 0.5rem; margin-right: 0.5rem;");
                builder.AddAttribute(59, Scope);
                builder.OpenComponent<Icon>(60);
                builder.AddAttribute(61, "Name", Icons.Link);
                builder.AddAttribute(62, "Fill", "var(--dark-grey)");
                builder.AddAttribute(63, "Label", "Open in new tab");
                builder.AddAttribute(64, "Class", "icon-link hover-blue");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Single pick: each item with the same stage and kit type gets Selected true only if it is
        /// the clicked one. With items 4, 7 and 9 in a stage, a click on 7 leaves only 7 selected.
        /// Multi pick: only the clicked item flips. Any other type changes nothing and raises no
        /// callback.
        /// </summary>
        private void Click(MouseEventArgs e, ClassifiedBuilderItem item)
        {
            if (item.ItemType == ClassifiedItemType.SinglePick)
            {
                // Searches all of BuilderItems, not just the rendered rows, using the clicked
                // item's own stage and kit type.
                var sameStage = BuilderItems.Where(i => i.Stage == item.Stage && i.KitType == item.KitType);
                foreach (var i in sameStage)
                {
                    i.Selected = i.Id == item.Id;
                }
                ClickCallback.InvokeAsync(item);
            }
            else if (item.ItemType == ClassifiedItemType.MultiPick)
            {
                item.Selected = !item.Selected;
                ClickCallback.InvokeAsync(item);
            }
        }
    }
}
