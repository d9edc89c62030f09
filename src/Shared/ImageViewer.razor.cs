/*
 * Shows one main product image above a ThumbnailViewer child, and swaps the main image whenever a
 * thumbnail is picked. When there is no image or no file name, it shows a camera icon with an
 * error class instead. Each parameter set resets the selection to the first image. The viewport
 * width is read through JS on first render and updated by ScrollListener resize-end events, and it
 * decides what a click on the main image does. On narrow screens the click calls the JS function
 * openInNewTab with the zoom path; otherwise SessionData shows the zoom view.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    public class ImageViewer : ComponentBase, IDisposable
    {
        [Parameter]
        public List<StockItemImage> Images { get; set; }

        [Inject]
        private NavigationManager nav { get; set; }

        [Inject]
        private HtmlHelpers htmlHelpers { get; set; }

        [Inject]
        private SessionData session {  get; set; }

        [Inject]
        private IJSRuntime js { get; set; }

        /// <summary>
        /// Indexes 0 and 1 are the one-row slide up and down, and 2 and 3 are the two-row versions;
        /// ShowThumbnails and HideThumbnails choose between them by image count.
        /// </summary>
        private string[] anims = {
            "thumb-anim-slide-up-1row",
            "thumb-anim-slide-down-1row",
            "thumb-anim-slide-up-2row",
            "thumb-anim-slide-down-2row"
        };

        private bool _thumbnailsVisible = false;

        private StockItemImage selectedImage;
        private string selectedImageUrl;
        private string selectedImageClass;
        private string thumbnailsAnim = string.Empty;
        private string errorImageUrl = "content/icons/photo_camera_black_48dp.svg";
        private string imageClass = "main-image";
        private string imageErrorClass = "main-image-error";
        /// <summary>
        /// Starts false, so until the first-render JS query returns, clicks take the wide-screen
        /// path.
        /// </summary>
        private bool isSmall = false;
        /// <summary>
        /// Widths below 650 count as small: a width of 600 sets isSmall to true, while 650 leaves
        /// it false.
        /// </summary>
        private int smallThreshold = 650;

        /// <summary>
        /// The setter also recomputes thumbnailsAnim, so toggling through this property keeps the
        /// animation class in step with visibility.
        /// </summary>
        private bool ThumbnailsVisible
        {
            get => _thumbnailsVisible;
            set
            {
                _thumbnailsVisible = value;
                if(value)
                    ShowThumbnails();
                else
                    HideThumbnails();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "image-container");
            // Stops clicks anywhere inside the container from bubbling to enclosing handlers.
            builder.AddEventStopPropagationAttribute(2, "onclick", true);

            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "class", selectedImageClass);
            builder.AddAttribute(5, "id", "mainimage");
            builder.AddAttribute(6, "src", selectedImageUrl);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MainImageClickAsync));
            builder.AddEventStopPropagationAttribute(8, "onclick", true);
            builder.CloseElement();

            builder.AddMarkupContent(9, "\r\n\r\n    ");

            builder.OpenComponent<ThumbnailViewer>(10);
            builder.AddAttribute(11, "Images", Images);
            builder.AddAttribute(12, "SelectedImage", selectedImage);
            // A thumbnail pick calls ChangeImage, and the EventCallback re-renders this component
            // afterwards.
            builder.AddAttribute(13, "SelectionChanged", EventCallback.Factory.Create<StockItemImage>(this, ChangeImage));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            ScrollListener.ResizeEnded += OnResize;
        }

        private void OnResize(object o, SizePos e)
        {
            // Does not call StateHasChanged, because the flag only affects the next click and not
            // the markup.
            isSmall = e.Width < smallThreshold;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Only the first render queries the browser; later width changes arrive through
                // OnResize.
                var size = await js.InvokeAsync<SizePos>("getBrowserDims");
                isSmall = size.Width < smallThreshold;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // Every parameter set, including a parent re-render, resets the selection to the first
            // image and drops any thumbnail choice; a null or empty list gives null.
            selectedImage = Images == null || Images.Count() == 0 ? null :  Images[0];
            ChangeImage(selectedImage);
        }

        private void ChangeImage(StockItemImage sii)
        {
            selectedImage = sii;
            // A null selection or a missing file name uses the camera icon and error class rather
            // than building an image path.
            if(selectedImage == null || selectedImage.ImageFile == null)
            {
                selectedImageUrl = errorImageUrl;
                selectedImageClass = imageErrorClass;
                return;
            }
            selectedImageUrl = $"content/images/main/{selectedImage.ImageFile}";
            selectedImageClass = imageClass;
        }

        private void ShowThumbnails()
        {
            // More than 13 images selects the two-row animation, so 14 images give slide-up-2row
            // and 13 give slide-up-1row; Images must be non-null here.
            thumbnailsAnim = Images.Count() > 13 ? anims[2] : anims[0];
        }

        private void HideThumbnails()
        {
            thumbnailsAnim = Images.Count() > 13 ? anims[3] : anims[1];
        }

        private async Task MainImageClickAsync(MouseEventArgs e)
        {
            if(isSmall)
            {
                if(selectedImage == null || selectedImage.ImageFile == null)
                    return;
                await js.InvokeVoidAsync("openInNewTab", $"content/images/zoom/{selectedImage.ImageFile}");
                return;
            }
            // The zoom view needs a non-empty list and a selection.
            if(Images == null || Images.Count == 0 || selectedImage == null)
            {
                return;
            }
            else
                session.ShowZoomImage(Images, selectedImage);
        }

        private void ShowThumbsButtonClick(MouseEventArgs e)
        {
            ThumbnailsVisible = !ThumbnailsVisible;
        }

        public void Dispose()
        {
            // Removes the handler added in OnInitialized, so resize events stop calling into a
            // disposed component.
            ScrollListener.ResizeEnded -= OnResize;            
        }
    }
}
