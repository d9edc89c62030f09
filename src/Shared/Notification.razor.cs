/*
 * Renders a single notification as a titled message box from the NotificationInfo parameter, which
 * must be set before the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Services;

namespace Website.Client.Shared;

public class Notification : ComponentBase
{
    [Parameter]
    public NotificationInfo NotificationInfo { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The opacity animation class is added only while BeingRemoved is true. The element id
        // comes from NotificationInfo.Id.
        builder.AddAttribute(1, "class", "item " + (NotificationInfo.BeingRemoved ? "notification-opacity-anim" : ""));
        builder.AddAttribute(2, "id", NotificationInfo.Id);
        builder.AddAttribute(3, "b-xobooc9q4q");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "title");
        builder.AddAttribute(6, "b-xobooc9q4q");
        builder.AddContent(7, NotificationInfo.Title);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "message");
        builder.AddAttribute(11, "b-xobooc9q4q");
        builder.AddContent(12, NotificationInfo.Message);
        builder.CloseElement();
        builder.CloseElement();
    }
}
