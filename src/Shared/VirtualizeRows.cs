/*
 * Virtualizes a grid of fixed-height rows by rendering only the items near the visible part of the
 * page. It shifts those items down by the height of the skipped rows and follows them with a
 * spacer that stands in for the rows below. The scroll offset and height come from a
 * getBrowserDims JS call at initialization and on each parameter set, and after that from
 * ScrollListener's static ScrollAny and ResizeEnded events. Each source stores the size in
 * browserSize and reruns CalcRenderParams, and BuildRenderTree reads the counts and spacer heights
 * it produces. Dispose detaches the handlers from the static events.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public class VirtualizeRows<TItem> : ComponentBase, IDisposable
    {
        private ElementReference contentElement;
        private int rowsToSkip;
        private SizePos browserSize;

        private int itemsToSkip;
        private int itemsToShow;
        private int preSpacerHeight;
        private int postSpacerHeight;

        private int rowsToShow = 3;
        private int itemsPerRow = 5;
        /// <summary>
        /// Every row is taken to be 405 pixels tall. rowsToShow is overwritten by CalcRenderParams
        /// before any render reads it.
        /// </summary>
        private int itemHeight = 405;

        /// <summary>
        /// The handlers are kept in fields so Dispose can remove exactly the same delegates.
        /// Otherwise the static events would keep this component referenced and keep calling
        /// StateHasChanged on it.
        /// </summary>
        private EventHandler<SizePos> scrolled;
        private EventHandler<SizePos> resized;

        [Parameter] public RenderFragment<TItem> ChildContent { get; set; }
        [Parameter] public string TagName { get; set; } = "div";
        [Parameter] public ICollection<TItem> Items { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        [Inject] public IJSRuntime Js { get; set; }
        [Inject] public AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Parameter] public int ItemsPerRow { get { return itemsPerRow; } set { itemsPerRow = value; } }

        protected override async Task OnInitializedAsync()
        {
            browserSize = await Js.InvokeAsync<SizePos>("getBrowserDims");

            CalcRenderParams();

            ScrollListener.ScrollAny += scrolled = (object o, SizePos e) => UserScrolled(e);
            ScrollListener.ResizeEnded += resized = (object o, SizePos e) => UserResized(e);
        }

        protected override async Task OnParametersSetAsync()
        {
            browserSize = await Js.InvokeAsync<SizePos>("getBrowserDims");

            CalcRenderParams();
        }

        /// <summary>
        /// Worked example with itemHeight 405: Top 2000 and Height 900 give rowsToSkip =
        /// floor(4.94) - 2 = 2 and rowsToShow = ceil(2.22) + 4 = 7. With 5 items per row, items 10
        /// to 44 are rendered after 810px of offset, leaving two buffer rows above the viewport.
        /// </summary>
        private void CalcRenderParams()
        {
            rowsToSkip = Convert.ToInt32(Math.Floor(browserSize.Top / (float)itemHeight)) - 2;
            rowsToShow = Convert.ToInt32(Math.Ceiling(browserSize.Height / (float)itemHeight)) + 4;

            // Near the top the skip goes negative; for example, Top 300 gives floor(0.74) - 2 =
            // -2. The skip is then clamped to 0 and two rows are dropped from rowsToShow.
            if (rowsToSkip < 0)
            {
                rowsToSkip = 0;
                rowsToShow -= 2;
            }


            itemsToSkip = rowsToSkip * itemsPerRow;
            itemsToShow = rowsToShow * itemsPerRow;

            preSpacerHeight = rowsToSkip * itemHeight;
            // Items must be set before this runs, because Count() is called on it. Example: with
            // 100 items, 10 skipped and 35 shown, ceil(55 / 5) * 405 = 4455px. The float cast
            // keeps the division fractional, so a partial last row counts as a full row. Near the
            // end the result goes negative and is clamped to 0 below.
            postSpacerHeight = Convert.ToInt32(Math.Ceiling((Items.Count() - (float)itemsToSkip - itemsToShow) / itemsPerRow) * itemHeight);
            
            if (postSpacerHeight < 0)
            {
                postSpacerHeight = 0;
            }
        }

        private void UserResized(SizePos e)
        {
            browserSize = e;

            CalcRenderParams();
            StateHasChanged();
        }

        private void UserScrolled(SizePos e)
        {
            browserSize = e;

            CalcRenderParams();
            StateHasChanged();
        }

        public void Dispose()
        {
            ScrollListener.ScrollAny -= scrolled;
            ScrollListener.ResizeEnded -= resized;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer element, used to container the scrollable items
            builder.OpenElement(0, TagName);
            // The class and style attributes are added after the captured attributes, so any class
            // or style the caller passes is replaced by them.
            builder.AddMultipleAttributes(1, Attributes);

            builder.AddAttribute(2, "class", "item-container");
            // translateY moves the items visually without taking up layout space. The equal bottom
            // margin adds that space back, so the scroll height still includes the skipped rows.
            builder.AddAttribute(3, "style", $"transform: translateY({preSpacerHeight}px); margin-bottom: {preSpacerHeight}px;");
            builder.AddElementReferenceCapture(5, (__inst) => contentElement = __inst);

            builder.OpenRegion(6);
            // Actual Items
            foreach (var item in Items.Skip(itemsToSkip).Take(itemsToShow))
            {
                // Only the Skip/Take window is rendered. The region keeps the child fragments'
                // sequence numbers apart from the surrounding ones.
                ChildContent(item)(builder);
            }
            builder.CloseRegion();

            // Post spacer
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", $"width: 100%; height: {postSpacerHeight}px; margin: 0;");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
