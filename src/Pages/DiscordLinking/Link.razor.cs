/*
 * Renders the account-linking page at /link for signed-in users, choosing its content from the
 * state held by the injected ClientUserProvider on each render. When no Discord name is present,
 * it shows an explanation and a button wired to LinkAccount. Otherwise it shows the user's avatar
 * and a heading naming the linked Discord account and SteamID.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Website.Client.Services;

namespace Website.Client.Pages.DiscordLinking;

[Route("/link")]
[Authorize]
public class Link : ComponentBase
{
    [Parameter] public Action MenuButtonCallback { get; set; }

    [Inject] NavigationManager navMan { get; set; }

    /// <summary>
    /// Read on every render for DiscordName, User and SteamID, so the page reflects whatever this
    /// provider holds when the component renders.
    /// </summary>
    [Inject] ClientUserProvider UserProvider { get; set; }

    /// <summary>
    /// Each builder call uses a distinct literal sequence number, and the numbering continues
    /// across both branches, so Blazor's diff can match frames between renders even when the page
    /// switches branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "Style", "text-align: center; display: flex; justify-content: center; align-content: center; flex-direction: column");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            // A null or empty Discord name counts as not linked; any non-empty name selects the
            // linked view below.
            if (string.IsNullOrEmpty(UserProvider.DiscordName))
            {
                container.OpenComponent<MudText>(3);
                container.AddAttribute(4, "Typo", Typo.h2);
                container.AddAttribute(5, "Style", "margin-top: 100px");
                container.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
                    text.AddMarkupContent(7, "\r\n            Link Your Steam and Discord Accounts\r\n        ")));
                container.CloseComponent();

                container.AddMarkupContent(8, "<hr>");

                container.OpenComponent<MudText>(9);
                container.AddAttribute(10, "Typo", Typo.body1);
                container.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                    text.AddMarkupContent(12, "\r\n            Linking your Steam and Discord accounts allows us to verify your identity, which helps speed up VIP, support tickets, and much more.\r\n        ")));
                container.CloseComponent();

                container.AddMarkupContent(13, "\r\n        ");

                container.OpenComponent<MudText>(14);
                container.AddAttribute(15, "Typo", Typo.body1);
                container.AddAttribute(16, "ChildContent", (RenderFragment)(text =>
                    text.AddMarkupContent(17, "\r\n            This process is handled through Steam and Discord's OAuth system, and does not give us access to your account, only information\r\n            about who you are.\r\n        ")));
                container.CloseComponent();

                container.AddMarkupContent(18, "\r\n        <hr>");

                container.OpenElement(19, "div");
                container.OpenComponent<MudButton>(20);
                // Passing this as the receiver makes ComponentBase re-render the page after
                // LinkAccount runs.
                container.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LinkAccount));
                container.AddAttribute(22, "Color", Color.Primary);
                container.AddAttribute(23, "Variant", Variant.Filled);
                container.AddAttribute(24, "Style", "padding: 25px");
                container.AddAttribute(25, "ChildContent", (RenderFragment)(text =>
                    text.AddMarkupContent(26, "\r\n                Link Your Accounts\r\n            ")));
                container.CloseComponent();
                container.CloseElement();
                // Ends the child-content delegate here, so the unlinked view never also emits the
                // linked view below.
                return;
            }

            container.OpenElement(27, "div");
            container.AddAttribute(28, "style", "margin-top: 100px");
            container.OpenElement(29, "img");
            // UserProvider.User is only read in the linked branch, after DiscordName was found
            // non-empty.
            container.AddAttribute(30, "src", UserProvider.User.AvatarImageURL);
            container.CloseElement();
            container.CloseElement();

            container.OpenComponent<MudText>(31);
            container.AddAttribute(32, "Typo", Typo.h2);
            container.AddAttribute(33, "Style", "margin-top: 50px");
            container.AddAttribute(34, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(35, "\r\n          Your Discord Acccount ");
                // AddContent inserts the name and SteamID as encoded text, unlike the literal
                // strings above, which go through AddMarkupContent as raw markup.
                text.AddContent(36, UserProvider.DiscordName);
                text.AddContent(37, " is Linked to SteamID ");
                text.AddContent(38, UserProvider.SteamID);
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Click handler for the Link Your Accounts button, bound in the unlinked view.
    /// </summary>
    private void LinkAccount()
    {
    }
}
