/*
 * Renders an authorized page for creating mutes and browsing existing ones for the user's current
 * organization. The page is built by hand with a RenderTreeBuilder: a form and buttons on the
 * left, and a searchable mute list on the right. OnInitializedAsync loads the organization, its
 * servers and its mutes before PageLoading is cleared, so every builder after the spinner relies
 * on ActiveOrg, _servers and _elements being filled. Mute reads the bound form fields, posts a
 * MuteData and reloads _elements, while the list's filter and the detail dialog work from the same
 * _elements.
 */
using MudBlazor;
using BradaNex.Models;
using Website.Shared.Models;
using Microsoft.AspNetCore.Components.Authorization;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared.Models.Database;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Pages.Applications.Alerts;

namespace Website.Client.Pages.Pages.Utility;

[Authorize]
[Route("/tools/muting")]
public class Muting : ComponentBase
{
    /// <summary>
    /// Bound to the server autocomplete; Mute turns it into a server id by exact name match.
    /// </summary>
    private string serverName;
    /// <summary>
    /// Bound to the list search box; when non-empty, only mutes whose first embed field value
    /// equals it exactly are listed.
    /// </summary>
    private string muteFilter;
    /// <summary>
    /// Set to the most recently initialized page, giving static access to UpdateMutes.
    /// </summary>
    public static Muting Instance;
    [Inject]
    private NavigationManager navMan { get; set; }
    private Organization ActiveOrg;
    private List<ServerInfo> _servers;
    private List<MuteStorage> _elements = new();
    bool success;
    /// <summary>
    /// True while Mute is posting; it disables the Mute button and swaps its label for a spinner.
    /// </summary>
    bool _processing = false;
    string[] errors = Array.Empty<string>();
    MudForm form;
    private MudTextField<string> pwField1;
    [Inject] private HttpClient httpClient { get; set; }
    [Inject]
    private ClientUserProvider UserProvider { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    private bool PageLoading = true;
    /// <summary>
    /// Holds the selected radio value, which is either a preset reason sentence or the literal
    /// "Custom".
    /// </summary>
    public string reason = "Muted for Racism";
    /// <summary>
    /// Only read when reason is "Custom"; the reason text field writes here whatever preset is
    /// selected.
    /// </summary>
    public string customReason = "";
    public string playerSteam = "";
    public string notes = "";
    /// <summary>
    /// The default end date is today at midnight UTC; combined with span it forms the mute
    /// deadline.
    /// </summary>
    DateTime? date = DateTime.UtcNow.Date;
    /// <summary>
    /// Time of day added to date; zero means the mute ends at midnight of the chosen day.
    /// </summary>
    TimeSpan? span = TimeSpan.Zero;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page content is only produced inside AuthorizeView's Authorized fragment, whose
        // authentication state argument is ignored.
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildPage));
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        // The spinner stays up until OnInitializedAsync finishes; after a redirect it is never
        // cleared.
        if (PageLoading)
        {
            builder.OpenComponent<MudProgressCircular>(2);
            builder.AddAttribute(3, "Color", Color.Primary);
            builder.AddAttribute(4, "Style", "height:300px;width:300px;margin-left: 40%;margin-top: 10%");
            builder.AddAttribute(5, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<PageTitle>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, "Muting")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(10);
        builder.AddAttribute(11, "Typo", Typo.h5);
        builder.AddAttribute(12, "Color", Color.Primary);
        builder.AddAttribute(13, "Class", "mb-4");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, "Muting")));
        builder.CloseComponent();

        builder.OpenComponent<MudTabs>(17);
        builder.AddAttribute(18, "Elevation", 15);
        builder.AddAttribute(19, "Color", Color.Transparent);
        builder.AddAttribute(20, "Rounded", true);
        builder.AddAttribute(21, "PanelClass", "mt-6");
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudGrid>(23);
            tabs.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(25);
                grid.AddAttribute(26, "xs", 12);
                grid.AddAttribute(27, "sm", 12);
                grid.AddAttribute(28, "md", 12);
                grid.AddAttribute(29, "lg", 7);
                grid.AddAttribute(30, "xl", 7);
                grid.AddAttribute(31, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(32);
                    item.AddAttribute(33, "Elevation", 15);
                    item.AddAttribute(34, "Class", "pa-4");
                    // The fragment's return value is the method group itself, so the form is
                    // rebuilt from the current field values on each render.
                    item.AddAttribute(35, "ChildContent", (RenderFragment)BuildMuteForm);
                    item.CloseComponent();

                    item.OpenComponent<MudPaper>(129);
                    item.AddAttribute(130, "Elevation", 15);
                    item.AddAttribute(131, "Class", "pa-4 mt-4");
                    item.AddAttribute(132, "ChildContent", (RenderFragment)BuildButtons);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(163);
                grid.AddAttribute(164, "xs", 12);
                grid.AddAttribute(165, "sm", 12);
                grid.AddAttribute(166, "md", 12);
                grid.AddAttribute(167, "lg", 5);
                grid.AddAttribute(168, "xl", 5);
                grid.AddAttribute(169, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(170);
                    item.AddAttribute(171, "Elevation", 15);
                    item.AddAttribute(172, "Class", "pa-4 mud-height-full");
                    item.AddAttribute(173, "ChildContent", (RenderFragment)BuildMuteList);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each input is a controlled binding: its value comes from a field and its change callback
    /// writes it back, so Mute reads the fields rather than the components. The MudForm reference
    /// captured at the end is what Mute and the Reset button use.
    /// </summary>
    private void BuildMuteForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(36);
        builder.AddAttribute(37, "IsValid", success);
        builder.AddAttribute(38, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
        builder.AddAttribute(39, "Errors", errors);
        builder.AddAttribute(40, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(fields =>
        {
            fields.OpenComponent<MudTextField<string>>(42);
            fields.AddAttribute(43, "Variant", Variant.Text);
            fields.AddAttribute(44, "Class", "pa-3");
            fields.AddAttribute(45, "Style", "background-color: transparent;color: white");
            fields.AddAttribute(46, "Label", "Input a steamID");
            fields.AddAttribute(47, "RequiredError", "A steamID is required!");
            // VerifySteamID runs as the field's validation and yields zero or more error messages.
            fields.AddAttribute(48, "Validation", new Func<string, IEnumerable<string>>(VerifySteamID));
            fields.AddAttribute(49, "Required", true);
            fields.AddAttribute(50, "Text", playerSteam);
            fields.AddAttribute(51, "TextChanged", EventCallback.Factory.Create<string>(this, value => playerSteam = value));
            fields.CloseComponent();

            fields.OpenComponent<MudTextField<string>>(53);
            fields.AddAttribute(54, "Variant", Variant.Text);
            fields.AddAttribute(55, "Class", "pa-3");
            fields.AddAttribute(56, "Style", "background-color: transparent;color: white;");
            fields.AddAttribute(57, "Label", "Input your mute notes");
            fields.AddAttribute(58, "Required", true);
            fields.AddAttribute(59, "RequiredError", "Notes are required!");
            fields.AddAttribute(60, "Text", notes);
            fields.AddAttribute(61, "TextChanged", EventCallback.Factory.Create<string>(this, value => notes = value));
            fields.CloseComponent();

            fields.OpenComponent<MudDatePicker>(63);
            fields.AddAttribute(64, "Style", "background-color: transparent;color: white;");
            fields.AddAttribute(65, "Class", "pa-3");
            fields.AddAttribute(66, "Label", "Choose the mute end date");
            fields.AddAttribute(67, "Date", date);
            fields.AddAttribute(68, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => date = value));
            fields.CloseComponent();

            fields.OpenComponent<MudTimePicker>(70);
            fields.AddAttribute(71, "Style", "background-color: transparent;color: white;");
            fields.AddAttribute(72, "Class", "pa-3");
            fields.AddAttribute(73, "Label", "Choose the mute end time");
            fields.AddAttribute(74, "AmPm", true);
            fields.AddAttribute(75, "Time", span);
            fields.AddAttribute(76, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => span = value));
            fields.CloseComponent();

            fields.OpenComponent<MudAutocomplete<string>>(78);
            fields.AddAttribute(79, "Variant", Variant.Filled);
            fields.AddAttribute(80, "Style", "background-color: transparent;color: white;");
            fields.AddAttribute(81, "Class", "pa-3");
            fields.AddAttribute(82, "Label", "Choose a server");
            // SearchServers supplies suggestions from _servers, so the list is fixed at page load.
            fields.AddAttribute(83, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchServers));
            fields.AddAttribute(84, "Value", serverName);
            fields.AddAttribute(85, "ValueChanged", EventCallback.Factory.Create<string>(this, value => serverName = value));
            fields.CloseComponent();

            fields.AddMarkupContent(86, "<div class=\"d-flex\" Style=\"height:30px;\"></div>");

            fields.OpenElement(87, "div");
            fields.AddAttribute(88, "class", "d-flex");
            fields.AddAttribute(89, "Style", "top:50px;");

            fields.OpenComponent<MudRadioGroup<string>>(90);
            fields.AddAttribute(91, "Class", "pa-4");
            fields.AddAttribute(92, "Label", "");
            fields.AddAttribute(93, "Required", true);
            fields.AddAttribute(94, "RequiredError", "Reason for mute is required!");
            fields.AddAttribute(95, "Value", reason);
            fields.AddAttribute(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => reason = value));
            fields.AddAttribute(97, "ChildContent", (RenderFragment)(options =>
            {
                options.AddMarkupContent(98, "<p>Mute Reason</p>");
                // Each option uses four sequence numbers, so the starting numbers are spaced five
                // apart to leave a gap between options.
                AddReasonOption(options, 99, "Muted for Racism", "Racism");
                AddReasonOption(options, 104, "Muted for Doxxing", "Doxxing");
                AddReasonOption(options, 109, "Muted for Excessive Toxicity", "Toxicity");
                AddReasonOption(options, 114, "Custom", "Custom");
            }));
            fields.CloseComponent();

            // This field's label follows the selected reason. It is editable only for "Custom",
            // and then shows customReason; otherwise it displays the preset text and is disabled.
            fields.OpenComponent<MudTextField<string>>(119);
            fields.AddAttribute(120, "Variant", Variant.Text);
            fields.AddAttribute(121, "Class", "pa-3");
            fields.AddAttribute(122, "Style", "background-color: transparent;color: white");
            fields.AddAttribute(123, "Label", reason);
            fields.AddAttribute(124, "Disabled", reason != "Custom");
            fields.AddAttribute(125, "Value", reason == "Custom" ? customReason : reason);
            // Edits go to customReason only, so a preset reason is never overwritten by this
            // field.
            fields.AddAttribute(126, "ValueChanged", EventCallback.Factory.Create<string>(this, value => customReason = value));
            fields.CloseComponent();

            fields.CloseElement();
        }));
        // Captures the MudForm instance so Validate, IsValid and ResetAsync can be called on it
        // later.
        builder.AddComponentReferenceCapture(127, component => form = (MudForm)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one radio with label text, using sequence, sequence+1, sequence+2 and sequence+3. For
    /// example, 99 gives the radio 99, its Value 100, its ChildContent 101, and the label text 102
    /// inside the child fragment.
    /// </summary>
    private static void AddReasonOption(RenderTreeBuilder builder, int sequence, string option, string text)
    {
        builder.OpenComponent<MudRadio<string>>(sequence);
        builder.AddAttribute(sequence + 1, "Value", option);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(label => label.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(133);
        builder.AddAttribute(134, "OnCl", true);
        builder.AddAttribute(135, "Variant", Variant.Filled);
        builder.AddAttribute(136, "Color", Color.Success);
        builder.AddAttribute(137, "DropShadow", false);
        // Disabling while _processing blocks a second Mute click while a post is in flight.
        builder.AddAttribute(138, "Disabled", _processing);
        // The callback re-renders the component once the handler yields and again when it
        // finishes, which is how the Processing state becomes visible.
        builder.AddAttribute(139, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Mute));
        builder.AddAttribute(140, "ChildContent", (RenderFragment)(content =>
        {
            if (_processing)
            {
                content.OpenComponent<MudProgressCircular>(141);
                content.AddAttribute(142, "Class", "ms-n1");
                content.AddAttribute(143, "Size", Size.Small);
                content.AddAttribute(144, "Indeterminate", true);
                content.CloseComponent();
                content.OpenComponent<MudText>(146);
                content.AddAttribute(147, "Class", "ms-2");
                content.AddAttribute(148, "ChildContent", (RenderFragment)(text => text.AddContent(149, "Processing")));
                content.CloseComponent();
                return;
            }
            content.OpenComponent<MudText>(150);
            content.AddAttribute(151, "ChildContent", (RenderFragment)(text => text.AddContent(152, "Mute")));
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(154);
        builder.AddAttribute(155, "Variant", Variant.Filled);
        builder.AddAttribute(156, "Color", Color.Secondary);
        builder.AddAttribute(157, "DropShadow", false);
        // ResetAsync clears the form's inputs and validation state through the captured reference.
        builder.AddAttribute(158, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => form.ResetAsync()));
        builder.AddAttribute(159, "Class", "mx-2");
        builder.AddAttribute(160, "ChildContent", (RenderFragment)(text => text.AddContent(161, "Reset")));
        builder.CloseComponent();
    }

    private void BuildMuteList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(174);
        builder.AddAttribute(175, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(176);
            grid.AddAttribute(177, "Style", "width: 100%");
            grid.AddAttribute(178, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAutocomplete<string>>(179);
                item.AddAttribute(180, "Variant", Variant.Filled);
                item.AddAttribute(181, "Class", "pa-3");
                item.AddAttribute(182, "Style", "background-color: transparent;color: white;");
                item.AddAttribute(183, "Label", "SEARCH");
                item.AddAttribute(184, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchMutes));
                item.AddAttribute(185, "Value", muteFilter);
                item.AddAttribute(186, "ValueChanged", EventCallback.Factory.Create<string>(this, value => muteFilter = value));
                item.AddAttribute(187, "ResetValueOnEmptyText", true);
                item.CloseComponent();

                item.OpenComponent<MudList<string>>(188);
                item.AddAttribute(189, "Style", "height: 500px");
                item.AddAttribute(190, "Class", "overflow-auto");
                // Sequence 191 is skipped; sequence numbers only need to increase within a
                // builder.
                item.AddAttribute(192, "Gutters", true);
                item.AddAttribute(193, "ChildContent", (RenderFragment)(list =>
                {
                    // The same sequence numbers repeat on each iteration, which the diff handles
                    // because each entry is its own frame range.
                    foreach (var alert in _elements)
                    {
                        // The filter requires an exact match on the first embed field, while
                        // SearchMutes matches partially. Picking a suggestion therefore narrows
                        // the list, but a partial typed value is never stored unless it is
                        // selected.
                        if (!string.IsNullOrEmpty(muteFilter) && alert.Embed.Fields[0].Value != muteFilter) continue;
                        // The label is built outside the fragment so each entry's closure keeps
                        // its own text.
                        var adminTag = "Muted by " + alert.AdminInfo.Name;
                        list.OpenComponent<MudPaper>(194);
                        list.AddAttribute(195, "Elevation", 5);
                        list.AddAttribute(196, "Class", "border-l-8 border-solid mt-4");
                        list.AddAttribute(197, "ChildContent", (RenderFragment)(paper => BuildMuteEntry(paper, alert, adminTag)));
                        list.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws one clickable row with the thumbnail, title, first field value and admin chip. A
    /// second chip is added for mutes with no expiry or with an expiry already past. Clicking the
    /// row opens OpenInfo for that mute.
    /// </summary>
    private void BuildMuteEntry(RenderTreeBuilder builder, MuteStorage alert, string adminTag)
    {
        builder.OpenComponent<MudListItem<string>>(198);
        builder.AddAttribute(199, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenInfo(alert)));
        builder.AddAttribute(200, "ChildContent", (RenderFragment)(entry =>
        {
            entry.OpenElement(201, "div");
            entry.AddAttribute(202, "class", "d-flex flex-row");

            entry.OpenComponent<MudAvatar>(203);
            entry.AddAttribute(204, "Color", Color.Dark);
            entry.AddAttribute(205, "Variant", Variant.Outlined);
            entry.AddAttribute(206, "Class", "mud-elevation-25");
            // This nested fragment has its own builder, so its sequence numbers restart at 0.
            entry.AddAttribute(207, "ChildContent", (RenderFragment)(avatar => { avatar.OpenComponent<MudImage>(0); avatar.AddAttribute(1, "Src", alert.Embed.Thumbnail); avatar.CloseComponent(); }));
            entry.CloseComponent();

            entry.OpenElement(209, "div");
            entry.AddAttribute(210, "class", "ml-6");

            entry.OpenComponent<MudText>(211);
            entry.AddAttribute(212, "Typo", Typo.subtitle2);
            entry.AddAttribute(213, "ChildContent", (RenderFragment)(text => text.AddContent(214, alert.Embed.Title)));
            entry.CloseComponent();

            entry.OpenComponent<MudText>(216);
            entry.AddAttribute(217, "Typo", Typo.body2);
            entry.AddAttribute(218, "id", "alerttype");
            entry.AddAttribute(219, "ChildContent", (RenderFragment)(text => text.AddContent(220, alert.Embed.Fields.FirstOrDefault().Value)));
            entry.CloseComponent();

            entry.OpenComponent<MudChip<string>>(222);
            entry.AddAttribute(223, "Style", "background-color:" + alert.AdminInfo.Color);
            entry.AddAttribute(224, "Label", true);
            entry.AddAttribute(225, "Size", Size.Medium);
            entry.AddAttribute(226, "Class", "ml-auto mud-elevation-25");
            entry.AddAttribute(227, "ChildContent", (RenderFragment)(text => text.AddContent(228, adminTag)));
            entry.CloseComponent();

            // A missing ExpireTime is shown as an unmute credited to the same admin named on the
            // mute.
            if (!alert.ExpireTime.HasValue)
            {
                var unmuteTag = "Unmuted by " + alert.AdminInfo.Name;
                entry.OpenComponent<MudChip<string>>(229);
                entry.AddAttribute(230, "Color", Color.Error);
                entry.AddAttribute(231, "Label", true);
                entry.AddAttribute(232, "Size", Size.Medium);
                entry.AddAttribute(233, "Class", "ml-auto mud-elevation-25");
                entry.AddAttribute(234, "ChildContent", (RenderFragment)(text => text.AddContent(235, unmuteTag)));
                entry.CloseComponent();
            }
            else if (alert.ExpireTime < DateTime.UtcNow)
            {
                entry.OpenComponent<MudChip<string>>(236);
                entry.AddAttribute(237, "Color", Color.Error);
                entry.AddAttribute(238, "Label", true);
                entry.AddAttribute(239, "Size", Size.Medium);
                entry.AddAttribute(240, "Class", "ml-auto mud-elevation-25");
                entry.AddAttribute(241, "ChildContent", (RenderFragment)(text => text.AddContent(242, "Expired")));
                entry.CloseComponent();
            }

            entry.CloseElement();
            entry.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per page instance. It redirects unauthenticated users to login and users without
    /// an organization to the organizations page, and in both cases returns with the page still
    /// loading. Otherwise it loads servers and mutes, sets the snackbar position and breadcrumbs,
    /// and then clears PageLoading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (UserProvider == null || !UserProvider.IsAuthenticated)
        {
            // Navigation is client-side, with forceLoad and replace both false.
            navMan.NavigateTo("/authentication/login",false,false); 
            return;
        }
        // Instance is assigned only after the authentication check, so an unauthenticated visit
        // leaves any earlier page in place.
        Instance = this;
        ActiveOrg = await DataCoreDTO.GetCurrentOrg(httpClient, UserProvider.User);
        if (ActiveOrg == null)
        {
            Snackbar.Add("You must create or join an org to access that page!", Severity.Error);
            navMan.NavigateTo("/personal/organizations",false,false);
            return;
        }
        // The servers are loaded before the mutes. Both use ActiveOrg.id, so the organization must
        // resolve first.
        _servers = await DataCoreDTO.GetServers(httpClient, ActiveOrg.id,true);
        _elements = await DataCoreDTO.GetMutes(httpClient, ActiveOrg.id);
        Snackbar.Configuration.PositionClass = "mud-snackbar-location-bottom-left";
        // This overwrites the first two shared breadcrumb entries in place, so that list must
        // already hold at least two items.
        MainLayout._items[0] = new BreadcrumbItem("Tools", "#", false);
        MainLayout._items[1] = new BreadcrumbItem("Muting", "#", false);
        PageLoading = false;
    }
    
    /// <summary>
    /// Reloads the mutes for the active organization and forces a re-render. It needs ActiveOrg, so
    /// it works only after initialization has completed.
    /// </summary>
    public async Task UpdateMutes()
    {
        _elements = await DataCoreDTO.GetMutes(httpClient, ActiveOrg.id);
        StateHasChanged();
    }
    private void OpenInfo(MuteStorage mute)
    {
        var options = new DialogOptions { CloseOnEscapeKey = true };
        // The dialog gets the mute's embed, its storage id and the organization id, with Cheating
        // set to false.
        var parameters = new DialogParameters{{"packet",mute.Embed},{"Reference",mute._id},{"OrgID",ActiveOrg.id},{"Cheating",false}};
        DialogService.Show<OpenInfoDialog>(mute.Embed.Title, parameters, options);
    }

    /// <summary>
    /// An empty query returns every server name; otherwise it returns names containing the text,
    /// ignoring case. The token is not consulted.
    /// </summary>
    private async Task<IEnumerable<string>> SearchServers(string value, CancellationToken token)
    {
        if (string.IsNullOrEmpty(value))
            return _servers.Select(x => x.Name);
        return _servers.Where(x => x.Name.Contains(value, StringComparison.InvariantCultureIgnoreCase))
            .Select(x => x.Name);
    }
    /// <summary>
    /// Suggestions are the first embed field value of each mute, and duplicates appear once per
    /// mute.
    /// </summary>
    private async Task<IEnumerable<string>> SearchMutes(string value, CancellationToken token)
    {
        if (string.IsNullOrEmpty(value))
            return _elements.Select(x => x.Embed.Fields[0].Value);
        return _elements.Where(x => x.Embed.Fields[0].Value.Contains(value, StringComparison.InvariantCultureIgnoreCase))
            .Select(x => x.Embed.Fields[0].Value);
    }

    /// <summary>
    /// Validation must run first because IsValid reflects the last validation pass. The deadline is
    /// date plus span in minutes, and the server id falls back to Guid.Empty when no server name
    /// matches. After a successful post, each returned message is shown and the list is reloaded.
    /// </summary>
    private async Task Mute()
    {
        await form.Validate();

        if (!form.IsValid)
        {
            Snackbar.Add("The form has invalid data!", Severity.Error);
            return;
        }

        // Set only after validation passes, so an invalid form never shows the spinner.
        _processing = true;

        var deadline = date.Value;
        // For example, a chosen day at midnight plus a span of 14:30 adds 870 minutes, giving
        // 14:30 on that day.
        deadline = deadline.AddMinutes(span.Value.TotalMinutes);

        var data = new MuteData
        {
            Reason = reason == "Custom" ? customReason : reason, Notes = notes, SteamID = playerSteam, ExpireTime = deadline
        };

        var guid = Guid.Empty;
        // This is an exact, case-sensitive name match, unlike the case-insensitive suggestions, so
        // typed text that differs in case finds no server.
        var server = _servers.Where(x => x.Name == serverName).FirstOrDefault();
        if (server != null)
            guid = server.ServerID;
        
        try
        {
            var messages = await DataCoreDTO.AddMute(httpClient, data, ActiveOrg.id,guid);

            // Every returned message is shown as a success notice, whatever its integer key.
            foreach (KeyValuePair<int, string> message in messages)
            {
                Snackbar.Add(message.Value,MudBlazor.Severity.Success);
            }
            // The refreshed list is used by the render that the event callback triggers when Mute
            // completes.
            _elements = await DataCoreDTO.GetMutes(httpClient, ActiveOrg.id);
        }
        catch (HttpRequestException)
        {
            // Only HttpRequestException is handled here; the list is left unchanged in that case.
            Snackbar.Add("The mute could not be saved!", Severity.Error);
        }
        _processing = false;
    }

    /// <summary>
    /// Lets the first blank validation pass silently. It is flipped only by a blank value, so a
    /// non-blank first entry leaves it armed.
    /// </summary>
    bool first = true;
    /// <summary>
    /// A blank value gives "SteamID is required!" except on the first blank check. Otherwise the
    /// length must be 16 to 18, the value must start with "7656", and it must parse as a ulong. The
    /// two checks are independent, so a short non-numeric value yields the same message twice. For
    /// example, a 17-digit all-numeric value starting "7656" yields nothing.
    /// </summary>
    IEnumerable<string> VerifySteamID(string id)
    {
        // lets make the first verification happen without an error
        if (string.IsNullOrWhiteSpace(id))
        {
            if(first)
            {
                first = false;
                yield break;
            }        
            yield return "SteamID is required!";
            yield break;
        }
        if(id.Length < 16 || id.Length > 18 || !id.StartsWith("7656"))
        {
            yield return "That is not a valid SteamID!";
        }
        if (!ulong.TryParse(id, out _))
        {
            yield return "That is not a valid SteamID!";
        }
    }
}
