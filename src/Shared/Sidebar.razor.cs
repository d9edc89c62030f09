/*
 * Renders the site's navigation menu by building its component tree by hand in C#. BuildRenderTree
 * nests a MudNavMenu inside the tree. The menu holds an AuthorizeView that swaps between a profile
 * link and a sign-in link, followed by two expanded MudNavGroups of links and a final About link.
 * Every icon link goes through AddNavLink. That method wraps one MudNavLink in its own render
 * region, so its inner sequence numbers are scoped apart from the caller's. The profile link reads
 * the injected UserProvider each time the signed-in branch renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;
using Website.Client.Services;

namespace Website.Client.Shared;

public class Sidebar : ComponentBase
{
    /// <summary>
    /// Each icon constant is SVG inner markup handed unchanged to MudNavLink's Icon parameter;
    /// ListIcon is shared by both manifest links.
    /// </summary>
    private const string ProfileIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string SignInIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>";
    private const string FeaturedIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 17.27L18.18 21l-1.64-7.03L22 9.24l-7.19-.61L12 2 9.19 8.63 2 9.24l5.46 4.73L5.82 21z\"/>";
    private const string HotIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" y=\"0\"/></g><g><path d=\"M19.48,12.35c-1.57-4.08-7.16-4.3-5.81-10.23c0.1-0.44-0.37-0.78-0.75-0.55C9.29,3.71,6.68,8,8.87,13.62 c0.18,0.46-0.36,0.89-0.75,0.59c-1.81-1.37-2-3.34-1.84-4.75c0.06-0.52-0.62-0.77-0.91-0.34C4.69,10.16,4,11.84,4,14.37 c0.38,5.6,5.110,7.32,6.81,7.54c2.43,0.31,5.06-0.14,6.95-1.87C19.84,18.11,20.6,15.03,19.48,12.35z M10.2,17.38 c1.44-0.35,2.18-1.39,2.38-2.31c0.33-1.43-0.96-2.83-0.09-5.09c0.33,1.87,3.27,3.04,3.27,5.08C15.84,17.59,13.1,19.76,10.2,17.38z\"/></g>";
    private const string NewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M23 12l-2.44-2.78.34-3.68-3.61-.82-1.89-3.18L12 3 8.6 1.54 6.71 4.72l-3.61.81.34 3.68L1 12l2.44 2.78-.34 3.69 3.61.82 1.89 3.18L12 21l3.4 1.46 1.89-3.18 3.61-.82-.34-3.68L23 12zm-10 5h-2v-2h2v2zm0-4h-2V7h2v6z\"/>";
    private const string TopIcon = "<path d=\"M24 24H0V0h24v24z\" fill=\"none\"/><path d=\"M2 20h2c.55 0 1-.45 1-1v-9c0-.55-.45-1-1-1H2v11zm19.83-7.12c.11-.25.17-.52.17-.8V11c0-1.1-.9-2-2-2h-5.5l.92-4.65c.05-.22.02-.46-.08-.66-.23-.45-.52-.86-.88-1.22L14 2 7.59 8.41C7.21 8.79 7 9.3 7 9.83v7.84C7 18.95 8.05 20 9.34 20h8.11c.7 0 1.36-.37 1.72-.97l2.66-6.15z\"/>";
    private const string TopWeekIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M13.11 5.72l-.57 2.89c-.12.59.04 1.2.42 1.66.38.46.94.73 1.54.73H20v1.08L17.43 18H9.34c-.18 0-.34-.16-.34-.34V9.82l4.11-4.1M14 2L7.59 8.41C7.21 8.79 7 9.3 7 9.83v7.83C7 18.95 8.05 20 9.34 20h8.1c.71 0 1.36-.37 1.72-.97l2.67-6.15c.11-.25.17-.52.17-.8V11c0-1.1-.9-2-2-2h-5.5l.92-4.65c.05-.22.02-.46-.08-.66-.23-.45-.52-.86-.88-1.22L14 2zM4 9H2v11h2c.55 0 1-.45 1-1v-9c0-.55-.45-1-1-1z\"/>";
    private const string CalculatorIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.1,3,19,3z M13.03,7.06L14.09,6l1.41,1.41 L16.91,6l1.06,1.06l-1.41,1.41l1.41,1.41l-1.06,1.06L15.5,9.54l-1.41,1.41l-1.06-1.06l1.41-1.41L13.03,7.06z M6.25,7.72h5v1.5h-5 V7.72z M11.5,16h-2v2H8v-2H6v-1.5h2v-2h1.5v2h2V16z M18,17.25h-5v-1.5h5V17.25z M18,14.75h-5v-1.5h5V14.75z\"/></g>";
    private const string ListIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 13h2v-2H3v2zm0 4h2v-2H3v2zm0-8h2V7H3v2zm4 4h14v-2H7v2zm0 4h14v-2H7v2zM7 7v2h14V7H7z\"/>";

    /// <summary>
    /// Filled in by dependency injection before rendering; only the authorized branch reads it.
    /// </summary>
    [Inject]
    private ClientUserProvider UserProvider { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay fixed literals per call site so Blazor's diffing can match
        // frames across renders. Attribute names are plain strings and must match the MudBlazor
        // parameter names exactly.
        builder.OpenComponent<MudNavMenu>(0);
        builder.AddAttribute(1, "Color", Color.Primary);
        builder.AddAttribute(2, "Bordered", true);
        builder.AddAttribute(3, "Style", "padding-top: 10px;");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenComponent<AuthorizeView>(5);
            // Both fragments receive the authentication state as context but ignore it. The
            // profile URL is rebuilt from Profile.Slug on each render, e.g. slug "abc" gives
            // "/profile/abc".
            menu.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                AddNavLink(authorized, 7, "/profile/" + UserProvider.Profile.Slug, NavLinkMatch.All, ProfileIcon, "Your Bases")));
            menu.AddAttribute(13, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                AddNavLink(notAuthorized, 14, "/signin", NavLinkMatch.All, SignInIcon, "Sign In To Manage Your Bases")));
            menu.CloseComponent();

            menu.OpenComponent<MudNavGroup>(21);
            menu.AddAttribute(22, "Title", "Community Bases");
            menu.AddAttribute(23, "Expanded", true);
            menu.AddAttribute(24, "ChildContent", (RenderFragment)(group =>
            {
                // Featured uses NavLinkMatch.All because "/" under Prefix would prefix every URL
                // and stay highlighted on all pages.
                AddNavLink(group, 25, "/", NavLinkMatch.All, FeaturedIcon, "Featured Bases");
                // Hot alone uses Prefix, so it also stays active on deeper paths such as "/hot/2".
                // The other links highlight only on an exact URL match.
                AddNavLink(group, 32, "/hot", NavLinkMatch.Prefix, HotIcon, "Hot");
                AddNavLink(group, 39, "/new", NavLinkMatch.All, NewIcon, "New");
                AddNavLink(group, 46, "/top", NavLinkMatch.All, TopIcon, "Top All Time");
                AddNavLink(group, 53, "/topweek", NavLinkMatch.All, TopWeekIcon, "Top Weekly");
            }));
            menu.CloseComponent();

            menu.OpenComponent<MudNavGroup>(60);
            menu.AddAttribute(61, "Title", "Misc. Tools");
            menu.AddAttribute(62, "Expanded", true);
            menu.AddAttribute(63, "ChildContent", (RenderFragment)(group =>
            {
                AddNavLink(group, 64, "/CraftCalculator", NavLinkMatch.All, CalculatorIcon, "Crafting Calculator");
                AddNavLink(group, 71, "/ManifestItems", NavLinkMatch.All, ListIcon, "Manifest - Items");
                AddNavLink(group, 78, "/ManifestEntities", NavLinkMatch.All, ListIcon, "Manifest - Entities");
            }));
            menu.CloseComponent();

            // About is built inline with no Icon or Match, so it takes MudNavLink's defaults for
            // both.
            menu.OpenComponent<MudNavLink>(85);
            menu.AddAttribute(86, "Href", "/about");
            menu.AddAttribute(87, "ChildContent", (RenderFragment)(link => link.AddContent(88, "About")));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens a region at the caller's sequence number, so the 0–5 numbering inside restarts and
    /// cannot clash with other links or the outer tree. The caller only needs a distinct, fixed
    /// sequence value per link.
    /// </summary>
    private static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, NavLinkMatch match, string icon, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNavLink>(0);
        builder.AddAttribute(1, "Href", href);
        builder.AddAttribute(2, "Match", match);
        builder.AddAttribute(3, "Icon", icon);
        // The lambda captures text and emits it as the link's visible child content.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
