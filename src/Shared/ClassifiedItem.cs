/*
 * Shows one build item as a thumbnail, its model name and a line of its matrix options.
 * OnParametersSet works out the image path, the image class and the option text and stores them in
 * fields. Rendering only reads those fields, so the output reflects the last parameters received.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using Website.Shared;

namespace Website.Client.Shared
{
    public partial class ClassifiedItem : ComponentBase
    {
        private const string Scope = "b-9ccd6gr9js";

        [Parameter]
        public ClassifiedBuilderItem Item { set; get; }

        string imgPath = "";
        string imgClass = "";
        /// <summary>
        /// The normal class marks a real product image; the error class marks the placeholder icon.
        /// </summary>
        string imgGoodClass = "image";
        string imgErrorClass = "image-error";

        /// <summary>
        /// Option text such as "Size: M, Colour: Red", or empty when no labels are set.
        /// </summary>
        string matrixInfo = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "class", imgClass);
            builder.AddAttribute(5, "src", imgPath);
            builder.AddAttribute(6, Scope);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "description");
            builder.AddAttribute(10, Scope);
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, Scope);
            // The null-conditional access renders empty text when the item has no stock item.
            builder.AddContent(13, Item.StockItem?.ModelName);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "matrix-info");
            builder.AddAttribute(17, Scope);
            builder.AddContent(18, matrixInfo);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            SetImageData();
            // Without a stock item, matrixInfo keeps whatever earlier parameters set, starting
            // from empty.
            if (Item.StockItem is not null)
            {
                SetMatrixInfo();
            }
        }

        /// <summary>
        /// Each of the three label/option pairs is added only when its label is non-empty. The
        /// option is appended as it is, so a null option gives "Size: ". For example, labels Size/M
        /// and Colour/Red with an empty third label join to "Size: M, Colour: Red".
        /// </summary>
        private void SetMatrixInfo()
        {
            List<string> matrixes = new();

            if (!string.IsNullOrEmpty(Item.StockItem?.MatrixLabel1))
            {
                matrixes.Add(Item.StockItem.MatrixLabel1 + ": " + Item.StockItem.MatrixOption1);
            }

            if (!string.IsNullOrEmpty(Item.StockItem?.MatrixLabel2))
            {
                matrixes.Add(Item.StockItem.MatrixLabel2 + ": " + Item.StockItem.MatrixOption2);
            }

            if (!string.IsNullOrEmpty(Item.StockItem?.MatrixLabel3))
            {
                matrixes.Add(Item.StockItem.MatrixLabel3 + ": " + Item.StockItem.MatrixOption3);
            }

            if (matrixes.Count > 0)
            {
                matrixInfo = string.Join(", ", matrixes);
            }
            else
            {
                matrixInfo = "";
            }
        }

        private void SetImageData()
        {
            // A missing stock item or a null MainImage falls back to the placeholder icon and the
            // error class. An empty MainImage still takes the image branch.
            if (Item.StockItem is null || Item.StockItem.MainImage is null)
            {
                imgPath = @"content/icons/photo_camera_black_48dp.svg";
                imgClass = imgErrorClass;
            }
            else
            {
                imgPath = "content/images/micro/" + Item.StockItem.MainImage;
                imgClass = imgGoodClass;
            }
        }
    }
}
