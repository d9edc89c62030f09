/*
 * Renders one header link and its list of child links, forwarding each link click to the parent
 * through NavMenuItemClicked. Whenever parameters are set, the animation classes are removed and a
 * one-shot 50 ms timer puts them back. This restarts the CSS animation each time the parent
 * re-renders the group. When IsSmall is true, no animation classes are added.
 */
using System.Collections.Generic;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Shared;

namespace Website.Client.Shared;

public class NavigationGroup : ComponentBase
{
    [Parameter]
    public NavItem Header { get; set; }

    [Parameter]
    public IEnumerable<NavItem>? NavItems { get; set; }

    [Parameter]
    public EventCallback<NavItem> NavMenuItemClicked { get; set; }

    [Parameter]
    public bool IsSmall { get; set; }

    public bool MenuVisible { get; set; } = true;
    /// <summary>
    /// A one-shot timer created in OnInitialized, which Blazor calls before the first
    /// OnParametersSet that starts it.
    /// </summary>
    System.Timers.Timer timer;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nav-menu-item-group " + (MenuVisible && !IsSmall ? "nav-slide-menu-anim-opacity" : ""));
        builder.AddAttribute(2, "b-sz10s9u22d");
        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "b-sz10s9u22d");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "class", "nav-menu-item-group-header " + (MenuVisible && !IsSmall ? "nav-opacity-menu-anim" : ""));
        // A header without a Url renders an empty href.
        builder.AddAttribute(7, "href", Header.Url ?? "");
        builder.AddAttribute(8, "b-sz10s9u22d");
        builder.AddContent(9, Header.Text);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "nav-menu-item-container " + (MenuVisible && !IsSmall ? "nav-opacity-menu-anim" : ""));
        builder.AddAttribute(13, "b-sz10s9u22d");
        // NavItems must be set, because a null value throws here.
        foreach (var ni in NavItems!)
        {
            builder.OpenElement(14, "p");
            // Clicking a row reports the item to the parent, while the anchor inside still follows
            // its own href.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => NavItemClick(ni)));
            builder.AddAttribute(16, "b-sz10s9u22d");
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "href", ni.Url);
            builder.AddAttribute(19, "b-sz10s9u22d");
            builder.AddContent(20, ni.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        timer = new System.Timers.Timer(50);
        timer.Enabled = false;
        timer.AutoReset = false;
        timer.Elapsed += (object? o, ElapsedEventArgs e) =>
        {
            MenuVisible = true;
            StateHasChanged();
        };
    }

    protected override void OnParametersSet()
    {
        // Setting MenuVisible to false and re-rendering removes the animation classes. 50 ms later
        // the timer sets it back and re-renders, so the classes are added again.
        MenuVisible = false;
        StateHasChanged();
        timer.Start();   
    }

    protected void NavItemClick(NavItem ni)
    {
        // The returned task is not awaited, so this method does not wait for the parent's handler
        // to finish.
        NavMenuItemClicked.InvokeAsync(ni);
    }
}
