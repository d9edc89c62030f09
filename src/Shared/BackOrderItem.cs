/*
 * Renders one back order as a div of labelled fields. Each field is a label span beside a value
 * span, and an allocated quantity above zero adds the allocated class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Shared;

namespace Website.Client.Shared;

/// <summary>One back-ordered line of the back-orders list.</summary>
public class BackOrderItem : ComponentBase
{
    [Parameter]
    public BackOrder BackOrder { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // For example, Allocated 3 gives back-order allocated, while 0 or less gives plain
        // back-order.
        builder.AddAttribute(1, "class", BackOrder.Allocated > 0 ? "back-order allocated" : "back-order");
        AddField(builder, 2, "Order Number", BackOrder.OrderNumber);
        AddField(builder, 3, "Customer Ref", BackOrder.CustomerRef);
        AddField(builder, 4, "Item Code", BackOrder.ItemCode);
        AddField(builder, 5, "Name", BackOrder.ItemName);
        AddField(builder, 6, "Brand", BackOrder.Brand);
        // The number is shown with the default ToString formatting.
        AddField(builder, 7, "Allocated", BackOrder.Allocated.ToString());
        builder.CloseElement();
    }

    /// <summary>
    /// The region lets every field reuse sequence numbers 0 to 5, while the caller's sequence keeps
    /// the fields apart.
    /// </summary>
    private static void AddField(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "label");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenElement(4, "span");
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
