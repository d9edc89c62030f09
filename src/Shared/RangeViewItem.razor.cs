/*
 * Works out the thumbnail path, CSS class and display name for one stock item each time its
 * parameter is set.
 */
using Microsoft.AspNetCore.Components;
using Website.Shared;

namespace Website.Client.Shared
{
    public partial class RangeViewItem
    {
        [Parameter] public StockItemSR Item { get; set; }

        private string imgFile = "";
        private string imgClass = "";
        private string name = "";

        protected override void OnParametersSet()
        {
            // A null item or an item without MainImage gets the camera icon and the image-error
            // class.
            if (Item is null || String.IsNullOrEmpty(Item.MainImage))
            {
                imgFile = "content/icons/photo_camera_black_48dp.svg";
                imgClass = "image-error";
            }
            else
            {
                imgFile = $"content/images/thumb/{Item.MainImage}";
                imgClass = "image";
            }
            // Brand is prefixed only when ModelName doesn't already contain it: with Brand
            // "Kappa", ModelName "Kappa 200" stays "Kappa 200", and "200" becomes "Kappa 200".
            name = Item?.Brand is null || Item.ModelName.Contains(Item.Brand) ? Item?.ModelName : $"{Item.Brand} {Item.ModelName}";
        }
    }
}
