/*
 * Draws one clickable marker per carousel slide in a CSS grid, highlights the Selected index, and
 * reports a clicked index through MarkerClicked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Website.Client.Shared;

public class CarouselControls: ComponentBase
{
    [Parameter]
    public int Count { get; set; }
    [Parameter]
    public int Selected { get; set; }
    [Parameter]
    public EventCallback<int> MarkerClicked { get; set; }

    const string ScopeId = "b-ba2ra3wvgd";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "controls");
        builder.AddAttribute(2, "style", gridStyle);
        builder.AddAttribute(3, ScopeId);

        // Marker i goes in grid column i+2, the columns between the two 1fr spacers. Each click
        // handler captures its own i.
        foreach (int i in Enumerable.Range(0, Count))
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "marker " + (Selected == i ? "selected" : ""));
            builder.AddAttribute(6, "style", "grid-column: " + (i + 2).ToString());
            builder.AddAttribute(7, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => MarkerClicked.InvokeAsync(i)));
            builder.AddAttribute(8, ScopeId);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    string gridStyle = "";
    /// <summary>
    /// Rebuilds the grid template whenever parameters change. A Count of 0 gives no template, and a
    /// negative Count throws.
    /// </summary>
    protected override void OnParametersSet()
    {
        gridStyle = Count switch
        {
            0 => "",
            > 0 => GetGridAttributes(),
            _ => throw new Exception("Somehow this is out of range")
        };
    }


    /// <summary>
    /// Puts one auto column per marker between flexible outer columns. For example, Count 3 gives
    /// grid-template-columns: 1fr auto auto auto 1fr.
    /// </summary>
    private string GetGridAttributes()
    {
        string ret = "grid-template-columns: 1fr ";
        for(int i = 0; i < Count; i++)
        {
            ret += "auto ";
        }
        ret += "1fr";
        return ret;
    }
}
