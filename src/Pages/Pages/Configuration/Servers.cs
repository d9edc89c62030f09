/*
 * Shows a staff-only Blazor page that loads the active organization's servers and configuration,
 * then draws one MudBlazor card per server with its status, address, population and ID.
 * OnInitializedAsync fills the shared state: it fetches the current organization, loads the
 * configuration into model and the server list into _Servers, and only then clears PageLoading.
 * BuildRenderTree reads that state and shows a spinner until loading finishes, then the card grid.
 * Each card's buttons call one of four dialog methods, each of which opens a MudBlazor dialog for
 * that server. When a dialog closes without being cancelled, the method reruns OnInitializedAsync
 * and redraws.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http;
using Website.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Authorization;
using Website.Client.Services;
using Website.Client.Pages.Pages.Components;
using Website.Shared.Models.Database;
using Website.Shared.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Website.Client.Pages.Pages.Configuration
{
    /// <summary>
    /// Routing requires an authorized user before the page is reached, and the route serves the
    /// component at /staff/servers.
    /// </summary>
    [Authorize]
    [Route("/staff/servers")]
    public class Servers : ComponentBase
    {
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        /// <summary>
        /// Shared client used for every data call in OnInitializedAsync; it is passed into each
        /// DataCoreDTO helper rather than used directly here.
        /// </summary>
        [Inject] private HttpClient httpClient { get; set; }
        [Inject] private NavigationManager navMan { get; set; }
        /// <summary>
        /// Checked before any loading happens; its User is also what the current organization is
        /// resolved from.
        /// </summary>
        [Inject] private ClientUserProvider UserProvider { get; set; }
        /// <summary>
        /// Null until OnInitializedAsync completes; UpdateAntiteam reads its AntiTeamConfigs, which
        /// is safe only after loading because the buttons that call it are drawn only once
        /// PageLoading is false.
        /// </summary>
        private GaliumConfiguration model;
        /// <summary>
        /// Starts true so the first render shows the spinner; only OnInitializedAsync sets it to
        /// false, and only after all three fetches have succeeded.
        /// </summary>
        private bool PageLoading = true;

        /// <summary>
        /// The integer passed with each Open or Add call is a Blazor sequence number. The renderer
        /// compares these numbers between renders to match nodes, so each must stay a fixed literal
        /// that is unique to its place in the tree.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Only the Authorized fragment is supplied, so a user who fails authorization gets no
            // content from this component.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(0);
            __builder.AddAttribute(1, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                // The indeterminate progress circle stays on screen for as long as loading is in
                // progress, including when a load throws and the flag is never cleared.
                if (PageLoading)
                {
                    __builder2.OpenComponent<MudBlazor.MudProgressCircular>(2);
                    __builder2.AddAttribute(3, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                    __builder2.AddAttribute(4, "Style", "height:300px;width:300px;margin-left: 40%;margin-top: 10%");
                    __builder2.AddAttribute(5, "Indeterminate", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder2.CloseComponent();
                }
                else
                {
                    // One grid item per entry in _Servers; an empty list yields an empty grid with
                    // no placeholder text.
                    __builder2.OpenComponent<MudBlazor.MudGrid>(6);
                    __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        // Iterates by index and reads _Servers[i] again on every render, so
                        // replacing the list after a reload is picked up on the next render.
                        for (int i = 0; i < _Servers.Count; i++)
                        {
                            // Copying into a local declared inside the loop body gives each
                            // iteration its own variable. The button lambdas below capture this
                            // server. Capturing i instead would share the single loop counter, and
                            // every click would see its final value, one past the last index.
                            ServerInfo server = _Servers[i];
                            __builder3.OpenComponent<MudBlazor.MudItem>(8);
                            // The breakpoint values are 12 columns for xs, sm and md and 6 for lg
                            // and xl. Cards therefore take the full row on smaller screens and sit
                            // two per row from the lg breakpoint up.
                            __builder3.AddAttribute(9, "xs", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                            __builder3.AddAttribute(10, "sm", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                            __builder3.AddAttribute(11, "md", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                            __builder3.AddAttribute(12, "lg", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(6));
                            __builder3.AddAttribute(13, "xl", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(6));
                            __builder3.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                // The fixed 258px height and the relative class give the
                                // absolutely positioned texts and buttons below a fixed box to be
                                // placed in.
                                __builder4.OpenComponent<MudBlazor.MudPaper>(15);
                                __builder4.AddAttribute(16, "Height", "258px");
                                __builder4.AddAttribute(17, "Elevation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(20));
                                __builder4.AddAttribute(18, "class", "relative w-full rounded-lg border-2 mud-border-primary");
                                __builder4.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                    // The Connected flag picks one of two identical layouts that
                                    // differ only in colour and label: a green dot with
                                    // "Connected", or a red dot with "Disconnected".
                                    if (server.Connected)
                                    {
                                        __builder5.OpenComponent<MudBlazor.MudSkeleton>(20);
                                        __builder5.AddAttribute(21, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Circle));
                                        __builder5.AddAttribute(22, "Style", "position: absolute;top: 28px;left: 30px;background-color: #26b050;");
                                        __builder5.AddAttribute(23, "Width", "14px");
                                        __builder5.AddAttribute(24, "Height", "14px");
                                        __builder5.CloseComponent();
                                        // Whitespace markup between components is kept as-is and
                                        // has no effect on layout, since every sibling is
                                        // absolutely positioned.
                                        __builder5.AddMarkupContent(25, "\r\n                                ");
                                        __builder5.OpenComponent<MudBlazor.MudText>(26);
                                        __builder5.AddAttribute(27, "Class", "text-lg");
                                        __builder5.AddAttribute(28, "Style", "position: absolute;top: 24px;left: 50px;color: #26b050");
                                        __builder5.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                            __builder6.AddMarkupContent(30, "<b>Connected</b>");
                                        }
                                        ));
                                        __builder5.CloseComponent();
                                    }
                                    else
                                    {
                                        __builder5.OpenComponent<MudBlazor.MudSkeleton>(31);
                                        __builder5.AddAttribute(32, "SkeletonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.SkeletonType>(MudBlazor.SkeletonType.Circle));
                                        __builder5.AddAttribute(33, "Style", "position: absolute;top: 28px;left: 30px;background-color: red;");
                                        __builder5.AddAttribute(34, "Width", "14px");
                                        __builder5.AddAttribute(35, "Height", "14px");
                                        __builder5.CloseComponent();
                                        __builder5.AddMarkupContent(36, "\r\n                                ");
                                        __builder5.OpenComponent<MudBlazor.MudText>(37);
                                        __builder5.AddAttribute(38, "Class", "text-lg");
                                        __builder5.AddAttribute(39, "Style", "position: absolute;top: 24px;left: 50px;color: red");
                                        __builder5.AddAttribute(40, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                            __builder6.AddMarkupContent(41, "<b>Disconnected</b>");
                                        }
                                        ));
                                        __builder5.CloseComponent();
                                    }
                                    // The server name is written as text content inside a b
                                    // element, so Blazor escapes it rather than treating it as
                                    // markup.
                                    __builder5.OpenComponent<MudBlazor.MudText>(42);
                                    __builder5.AddAttribute(43, "Class", "text-2xl");
                                    __builder5.AddAttribute(44, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h5));
                                    __builder5.AddAttribute(45, "Style", "position: absolute;top: 53px;left: 30px;");
                                    __builder5.AddAttribute(46, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenElement(47, "b");
                                        __builder6.AddContent(48, server.Name);
                                        __builder6.CloseElement();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(49, "\r\n                            ");
                                    // Labels are drawn in grey at left 30px, and their values sit
                                    // on the same top offset further right. Rows fall at 88px,
                                    // 116px and 144px.
                                    __builder5.OpenComponent<MudBlazor.MudText>(50);
                                    __builder5.AddAttribute(51, "Class", "text-lg");
                                    __builder5.AddAttribute(52, "Style", "position: absolute;top: 88px;left: 30px;color: #9ca3af");
                                    __builder5.AddAttribute(53, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(54, "<b>IP Address:</b>");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(55, "\r\n                            ");
                                    __builder5.OpenComponent<MudBlazor.MudText>(56);
                                    __builder5.AddAttribute(57, "Class", "text-lg");
                                    __builder5.AddAttribute(58, "Style", "position: absolute;top: 88px;left: 132px;");
                                    __builder5.AddAttribute(59, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenElement(60, "b");
                                        __builder6.AddContent(61, server.Address);
                                        __builder6.AddContent(62, ":");
                                        __builder6.AddContent(63, server.Port);
                                        __builder6.CloseElement();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(64, "\r\n\r\n                            ");
                                    __builder5.OpenComponent<MudBlazor.MudText>(65);
                                    __builder5.AddAttribute(66, "Class", "text-lg");
                                    __builder5.AddAttribute(67, "Style", "position: absolute;top: 116px;left: 30px;color: #9ca3af");
                                    __builder5.AddAttribute(68, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(69, "<b>Population:</b>");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(70, "\r\n                            ");
                                    __builder5.OpenComponent<MudBlazor.MudText>(71);
                                    __builder5.AddAttribute(72, "Class", "text-lg");
                                    __builder5.AddAttribute(73, "Style", "position: absolute;top: 116px;left: 134px;");
                                    __builder5.AddAttribute(74, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenElement(75, "b");
                                        // Population text comes from GetServerPop, so queue and
                                        // joining counts appear only when they are positive.
                                        __builder6.AddContent(76, GetServerPop(server));
                                        __builder6.CloseElement();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(77, "\r\n                            \r\n                            ");
                                    __builder5.OpenComponent<MudBlazor.MudText>(78);
                                    __builder5.AddAttribute(79, "Class", "text-lg");
                                    __builder5.AddAttribute(80, "Style", "position: absolute;top: 144px;left: 30px;color: #9ca3af");
                                    __builder5.AddAttribute(81, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddMarkupContent(82, "<b>Server ID:</b>");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(83, "\r\n                            ");
                                    __builder5.OpenComponent<MudBlazor.MudText>(84);
                                    __builder5.AddAttribute(85, "Class", "text-lg");
                                    __builder5.AddAttribute(86, "Style", "position: absolute;top: 144px;left: 134px;");
                                    __builder5.AddAttribute(87, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.OpenElement(88, "b");
                                        __builder6.AddContent(89, server.PublicID);
                                        __builder6.CloseElement();
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(90, "\r\n                            \r\n                            ");
                                    __builder5.OpenComponent<MudBlazor.MudButton>(91);
                                    // Each handler is created with this component as the receiver,
                                    // so Blazor re-renders the page after the returned Task
                                    // completes, on top of the explicit StateHasChanged calls in
                                    // the handlers.
                                    __builder5.AddAttribute(92, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => UpdateServer(server)));
                                    __builder5.AddAttribute(93, "Style", "position: absolute;bottom: 18px;left: 30px;");
                                    __builder5.AddAttribute(94, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                                    __builder5.AddAttribute(95, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Text));
                                    __builder5.AddAttribute(96, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Warning));
                                    __builder5.AddAttribute(97, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddContent(98, "UPDATE");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    __builder5.AddMarkupContent(99, "\r\n                            ");
                                    // The delete button sits 100px right of the update button on
                                    // the same bottom row and opens the confirmation dialog, not
                                    // an immediate delete.
                                    __builder5.OpenComponent<MudBlazor.MudButton>(100);
                                    __builder5.AddAttribute(101, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteServer(server)));
                                    __builder5.AddAttribute(102, "Style", "position: absolute;bottom: 18px;left: 130px;");
                                    __builder5.AddAttribute(103, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                                    __builder5.AddAttribute(104, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Text));
                                    __builder5.AddAttribute(105, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Error));
                                    __builder5.AddAttribute(106, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddContent(107, "DELETE");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                    // The badge is green only when anti-team is enabled and a
                                    // configuration Guid is assigned. For example, AntiteamEnabled
                                    // true with AntiteamConfig equal to Guid.Empty still shows the
                                    // red badge. Both branches open the same UpdateAntiteam
                                    // dialog, so only the badge differs.
                                    if (server.AntiteamEnabled && server.AntiteamConfig != Guid.Empty)
                                    {
                                        __builder5.OpenComponent<MudBlazor.MudBadge>(108);
                                        __builder5.AddAttribute(109, "Style", "position: absolute;bottom: 18px;right: 30px;");
                                        __builder5.AddAttribute(110, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Success));
                                        // The Icon parameter takes raw SVG path markup, which
                                        // MudBlazor draws as the badge icon; the two branches pass
                                        // different path data.
                                        __builder5.AddAttribute(111, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>");
                                        __builder5.AddAttribute(112, "Overlap", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                        __builder5.AddAttribute(113, "Bordered", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                        __builder5.AddAttribute(114, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                            __builder6.OpenComponent<MudBlazor.MudButton>(115);
                                            __builder6.AddAttribute(116, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => UpdateAntiteam(server)));
                                            __builder6.AddAttribute(117, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                                            __builder6.AddAttribute(118, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Text));
                                            __builder6.AddAttribute(119, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                                            __builder6.AddAttribute(120, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                                __builder7.AddContent(121, "ANTI-TEAM");
                                            }
                                            ));
                                            __builder6.CloseComponent();
                                        }
                                        ));
                                        __builder5.CloseComponent();
                                    }
                                    else
                                    {
                                        // This is the fallback branch, covering both a disabled
                                        // anti-team and an enabled one with no configuration
                                        // chosen.
                                        __builder5.OpenComponent<MudBlazor.MudBadge>(122);
                                        __builder5.AddAttribute(123, "Style", "position: absolute;bottom: 18px;right: 30px;");
                                        __builder5.AddAttribute(124, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Error));
                                        __builder5.AddAttribute(125, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
                                        __builder5.AddAttribute(126, "Overlap", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                        __builder5.AddAttribute(127, "Bordered", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                                        __builder5.AddAttribute(128, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                            __builder6.OpenComponent<MudBlazor.MudButton>(129);
                                            __builder6.AddAttribute(130, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => UpdateAntiteam(server)));
                                            __builder6.AddAttribute(131, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                                            __builder6.AddAttribute(132, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Text));
                                            __builder6.AddAttribute(133, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                                            __builder6.AddAttribute(134, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                                __builder7.AddContent(135, "ANTI-TEAM");
                                            }
                                            ));
                                            __builder6.CloseComponent();
                                        }
                                        ));
                                        __builder5.CloseComponent();
                                    }
                                    // Placed 162px from the right edge so it sits left of the
                                    // anti-team badge on the same bottom row.
                                    __builder5.OpenComponent<MudBlazor.MudButton>(136);
                                    __builder5.AddAttribute(137, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => UpdateOverrides(server)));
                                    __builder5.AddAttribute(138, "Style", "position: absolute;bottom: 18px;right: 162px;");
                                    __builder5.AddAttribute(139, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Large));
                                    __builder5.AddAttribute(140, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Text));
                                    __builder5.AddAttribute(141, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
                                    __builder5.AddAttribute(142, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                        __builder6.AddContent(143, "OVERRIDES");
                                    }
                                    ));
                                    __builder5.CloseComponent();
                                }
                                ));
                                __builder4.CloseComponent();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                    }
                    ));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Starts as an empty list so the first render after loading can iterate safely.
        /// OnInitializedAsync replaces it with a new list on every load instead of changing it in
        /// place.
        /// </summary>
        public List<ServerInfo> _Servers = new List<ServerInfo>();

        /// <summary>
        /// Asks for confirmation in a DeleteServerDialog that receives the server. This method
        /// sends no request of its own; it only reloads the page data if the dialog closes without
        /// being cancelled.
        /// </summary>
        async Task DeleteServer(ServerInfo server)
        {
            var parameters = new DialogParameters();
            // MudBlazor matches each DialogParameters key by name to a parameter property on the
            // dialog component, so these keys must match the dialog's property names exactly.
            parameters.Add("ContentText", $"Are you sure you want to delete this server? This process cannot be undone.");
            parameters.Add("ButtonText", "Delete");
            parameters.Add("Color", Color.Error);


            parameters.Add("Server", server);

            // The same options are used by all four dialogs here: a close button, an extra-small
            // maximum width, and Escape closes the dialog.
            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, CloseOnEscapeKey = true};

            // ShowAsync returns a reference as soon as the dialog is shown; awaiting its Result
            // then waits until the user closes it.
            var dialog = await DialogService.ShowAsync<DeleteServerDialog>("Delete", parameters, options);

            var result = await dialog.Result;

            // A close through the close button or Escape counts as cancelled and changes nothing
            // on the page. Any other close reruns the full load: current organization,
            // configuration and server list.
            if (!result.Canceled)
            {
                await this.OnInitializedAsync();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Opens an EditServerDialog for this server and reloads after a non-cancelled close; any
        /// edit or save happens inside the dialog.
        /// </summary>
        async Task UpdateServer(ServerInfo server)
        {
            var parameters = new DialogParameters();
            parameters.Add("Server", server);
            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, CloseOnEscapeKey = true};
            var dialog = await DialogService.ShowAsync<EditServerDialog>("Update", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                await this.OnInitializedAsync();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Opens a ServerOverridesDialog for the given server, following the same show, await and
        /// reload sequence as the other dialog methods.
        /// </summary>
        async Task UpdateOverrides(ServerInfo server)
        {
            var parameters = new DialogParameters();
            parameters.Add("Server", server);
            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, CloseOnEscapeKey = true };
            var dialog = await DialogService.ShowAsync<ServerOverridesDialog>("Overrides", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                await this.OnInitializedAsync();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Unlike the other dialogs, this one also receives the configuration list loaded into
        /// model, so the dialog can offer the available anti-team configurations for this server.
        /// </summary>
        async Task UpdateAntiteam(ServerInfo server)
        {
            var parameters = new DialogParameters();
            parameters.Add("Server", server);
            parameters.Add("Configs", model.AntiTeamConfigs);
            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, CloseOnEscapeKey = true};
            var dialog = await DialogService.ShowAsync<AntiteamConfigDialog>("Anti-Team", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                await this.OnInitializedAsync();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Builds the population text as "players/max", then appends the queue and joining counts
        /// only when each is above zero. For example, Players 48, MaxPlayers 64, Queue 3 and
        /// Joining 0 give "48/64 (3 queue)". Players 64, MaxPlayers 64, Queue 5 and Joining 2 give
        /// "64/64 (5 queue) (2 joining)". Zero or negative counts add nothing.
        /// </summary>
        public string GetServerPop(ServerInfo server)
        {
            string GlobalPop = $"{server.Players}/{server.MaxPlayers}";

            if (server.Queue > 0)
            {
                 GlobalPop += $" ({server.Queue} queue)";
            }

            if (server.Joining > 0)
            {
                 GlobalPop += $" ({server.Joining} joining)";
            }

            return GlobalPop;
        }


        /// <summary>
        /// Runs on first initialization and again after every dialog that closes without being
        /// cancelled. Each run redoes the authentication check, snackbar position, breadcrumbs and
        /// all three fetches, in that order.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // A missing provider or an unauthenticated user is sent to the login page, and the
            // method returns before any fetch, leaving PageLoading true.
            if (UserProvider == null || !UserProvider.IsAuthenticated)
            {
                // The arguments are forceLoad false and replace false, so navigation stays inside
                // the client app and adds a history entry rather than replacing the current one.
                navMan.NavigateTo("/authentication/login", false, false);
                return;
            }

            // Sets the position on the injected snackbar service's configuration, so it applies to
            // later snackbars shown through that service, not just this page's.
            Snackbar.Configuration.PositionClass = MudBlazor.Defaults.Classes.Position.TopCenter;
            //Load bredcrumbs
            Client.Shared.MainLayout._items[0] = new BreadcrumbItem("Staff", "#");
            Client.Shared.MainLayout._items[1] = new BreadcrumbItem("Servers", "#");

            // The organization is fetched first because its id keys both of the following calls,
            // so these awaits must run in this order.
            Organization ActiveOrg = await DataCoreDTO.GetCurrentOrg(httpClient, UserProvider.User);
            model = await DataCoreDTO.GetConfiguration(httpClient, ActiveOrg.id);

            // Replacing _Servers with a new list means cards are rebuilt from fresh ServerInfo
            // objects, and any objects held by an earlier dialog are no longer on screen.
            _Servers = await DataCoreDTO.GetServers(httpClient, ActiveOrg.id, false);

            // Cleared only after every await has succeeded. If any fetch throws, the flag stays
            // true and the spinner remains.
            PageLoading = false;
        }
    }
}
