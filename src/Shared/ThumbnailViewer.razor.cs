/*
 * Shows a strip of clickable micro-size thumbnails for a list of stock item images and passes the
 * clicked image to the parent through SelectionChanged. With zero or one image nothing is rendered
 * at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Shared;

namespace Website.Client.Shared;

public class ThumbnailViewer : ComponentBase {
	[Parameter] public List<StockItemImage> Images { get; set; } = new List<StockItemImage>();
	[Parameter] public StockItemImage? SelectedImage { get; set; }
	[Parameter] public EventCallback<StockItemImage> SelectionChanged { get; set; }
	
	private StockItemImage? selectedImage;

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		if(Images.Count > 1) {
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "thumbnail-viewer");
			foreach(StockItemImage img in Images) {
				builder.OpenElement(2, "div");
				builder.AddAttribute(3, "class", "cont");
				builder.OpenElement(4, "img");
				builder.AddAttribute(5, "class", "image");
				// The path is the image file name appended to content/images/micro/, so a.jpg
				// becomes content/images/micro/a.jpg.
				builder.AddAttribute(6, "src", "content/images/micro/" + img.ImageFile);
				// Each lambda captures its own loop variable, so a click reports the image that
				// thumbnail was built from.
				builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeImage(img)));
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
		}
	}
	
	public void ChangeImage(StockItemImage img) {
		selectedImage = img;
		SelectionChanged.InvokeAsync(img);
	}
}
