/*
 * Shows a full-screen image viewer when SessionData raises RequestShowZoomImage. It lays the given
 * images out side by side and lets the user step left or right, or close the viewer. Opening sets
 * the fade-in classes, renders twice around a short delay, then calls the page's zoomScroll
 * function to bring the selected image into view, and resize events repeat that scroll while
 * images are loaded. Stepping calls zoomScroll2 on the images container. Closing swaps to fade-out
 * classes and starts a one-shot timer whose handler collapses the overlay and clears the images.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    public class ZoomImage : ComponentBase
    {
        private string zoomAnim = string.Empty;
        private string zoomContainerClass = "collapse";
        /// <summary>
        /// Created in OnInitialized with a 300 ms interval and AutoReset off, so each Start fires
        /// the hide handler once.
        /// </summary>
        private System.Timers.Timer hideZoomOverlayTimer = default!;
        private List<StockItemImage> images = new();
        private StockItemImage selected = new();
        [Inject] private IJSRuntime js { get; set; } = default!;
        [Inject] private PublicHttp http { get; set; } = default!;
        [Inject] private SessionData session { get; set; } = default!;
        private System.Net.Http.HttpClient client = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", zoomContainerClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "images");
            builder.AddAttribute(4, "id", "images");
            // Pairs each image with its position so each one gets its own grid column; for
            // example, the third image goes into column 3.
            foreach (var (image, index) in images.Select((image, i) => (image, i)))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "image-container");
                // The element id must match the name later passed to zoomScroll and zoomScroll2,
                // which is why both use RemoveExtension.
                builder.AddAttribute(7, "id", RemoveExtension(image.ImageFile));
                builder.AddAttribute(8, "style", "grid-column: " + (index + 1).ToString());
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "class", "image");
                builder.AddAttribute(11, "src", "content/images/zoom/" + image.ImageFile);
                builder.AddAttribute(12, "loading", "eager");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "change-btns left");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveLeft));
            // Stops the click from reaching enclosing elements, so a button press triggers only
            // its own handler.
            builder.AddEventStopPropagationAttribute(16, "onclick", true);
            builder.AddMarkupContent(17, "<img src=\"content/icons/arrow_left.svg\">");
            builder.CloseElement();

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "change-btns right");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveRight));
            builder.AddEventStopPropagationAttribute(21, "onclick", true);
            builder.AddMarkupContent(22, "<img src=\"content/icons/arrow_right.svg\">");
            builder.CloseElement();

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "close-btn");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomImageClick));
            builder.AddEventStopPropagationAttribute(26, "onclick", true);
            builder.AddContent(27, "CLOSE");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            client = http.Client; 
            hideZoomOverlayTimer = new(300);
            hideZoomOverlayTimer.AutoReset = false;
            // Runs after the fade-out time has passed; clearing images also makes the resize
            // handler stop scrolling.
            hideZoomOverlayTimer.Elapsed += delegate
            {
                hideZoomOverlayTimer.Stop();
                zoomContainerClass = "collapse";
                images = new();
                selected = new();
                StateHasChanged();
            };

            // The tuple supplies the list to display and the image to focus. The overlay classes
            // are set before the JavaScript scroll so that the image elements exist when
            // zoomScroll looks them up.
            session.RequestShowZoomImage += async (o, e) =>
            {
                (images, selected) = e;
                zoomContainerClass = "zoom-image-overlay anim-fade-in";
                zoomAnim = "image-zoom-in-anim";
                StateHasChanged();
                await Task.Delay(2); // Wait for overlay zoom in to start (according to CSS) before zooming to image
                StateHasChanged();

                await js.InvokeVoidAsync("zoomScroll", RemoveExtension(selected.ImageFile), false);
            };

            // Re-centres the selected image after a resize, but only while the viewer holds
            // images.
            ScrollListener.ResizeEnded += async (o, e) =>
            {
                if (images.Count > 0)
                {
                    await js.InvokeVoidAsync("zoomScroll", RemoveExtension(selected.ImageFile), false);
                }
            };
        }

        private void ZoomImageClick(MouseEventArgs e)
        {
            // Only swaps classes to start the fade-out; the overlay is collapsed and emptied when
            // the timer fires.
            zoomContainerClass = "zoom-image-overlay anim-fade-out";
            zoomAnim = "image-zoom-out-anim";
            hideZoomOverlayTimer.Start();
        }

        /// <summary>
        /// Requires at least one dot in the name. For example, "chair.front.jpg" cuts at the last
        /// dot to "chair.front", and the remaining dot is then removed, giving "chairfront".
        /// </summary>
        private string RemoveExtension(string filename)
        {
            return filename.Substring(0, filename.LastIndexOf('.')).Replace(".", "");
        }

        private async Task MoveLeft()
        {
            // At the first image nothing happens; otherwise the previous image becomes selected
            // and is scrolled into view inside the "images" container.
            int i = images.IndexOf(selected); 
            if (i == 0) return; // dont' loop from start to end, instead do nothing at the start/end
            i--;
            selected = images[i];

            await js.InvokeVoidAsync("zoomScroll2", RemoveExtension(selected.ImageFile), "images", 300);
        }

        private async Task MoveRight()
        {
            // At the last image nothing happens; otherwise the next image becomes selected and is
            // scrolled into view the same way as in MoveLeft.
            int i = images.IndexOf(selected);
            if (i == (images.Count() - 1)) return; // dont' loop from start to end, instead do nothing at the start/end
            i++;
            selected = images[i];
            await js.InvokeVoidAsync("zoomScroll2", RemoveExtension(selected.ImageFile), "images", 300);
        }
    }
}
