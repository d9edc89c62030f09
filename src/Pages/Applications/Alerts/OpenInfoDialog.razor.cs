/*
 * Shows an alert packet's buttons in a dialog, runs their commands through HTTP helpers, and
 * splits message text with [text](url) links into plain segments and link pairs.
 * OnInitializedAsync sets up a busy flag for each button command, and OnCommand raises that flag
 * while its request runs. ContainsLink refills the shared links and breakPoints lists on every
 * call, so each call replaces the previous results.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BradaNex.Models;
using Website.Shared.Models;
using Website.Shared.Models.Database;
using Website.Client.Pages.Pages.Utility;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace Website.Client.Pages.Applications.Alerts;

[Authorize]
public partial class OpenInfoDialog : ComponentBase
{
    [Inject] ISnackbar Snackbar { get; set; }

    [Inject] HttpClient httpClient { get; set; }

    /// <summary>
    /// Busy flag for each button command, keyed by the command string.
    /// </summary>
    private Dictionary<string, bool> _buttonProcessing = new();

    private TableData? _table;

    public int spacing { get; set; } = 1;

    [Parameter]
    public WebEmbed packet { get; set; }
    [Parameter]
    public Guid Reference { get; set; }

    [Parameter]
    public Guid OrgID { get; set; }

    [Parameter]
    public bool Cheating { get; set; }


    protected override async Task OnInitializedAsync()
    {
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;

        foreach (var button in packet.Buttons)
        {
            // Add throws if two buttons share the same command.
            _buttonProcessing.Add(button.Command, false);
        }
    }

    private void RemoveTable() => _table = null;

    private async Task OnCommand(string command, string data)
    {
        _buttonProcessing[command] = true;

        //Alert Buttons
        //sign_block, sign_erase, sign_kill, sign_ban
        //markasresolved

        if (command == "markasresolved")
        {
            // Empty or null data falls back to "cheating_alerts".
            var realData = string.IsNullOrEmpty(data) ? "cheating_alerts" : data;
            await DataCoreDTO.MarkAsResolved(httpClient, realData, Reference, OrgID);
            Snackbar.Add("Alert has been marked as resolved!", Severity.Success);
        }
        else if (command == "unmute")
        {
            await DataCoreDTO.UnMute(httpClient, Reference, data, OrgID);
            // Reloads the mute list so it reflects the unmute.
            await Muting.Instance.UpdateMutes();
            Snackbar.Add("Player has been unmuted!", Severity.Success);
        }

        _buttonProcessing[command] = false;
    }

    /// <summary>
    /// Matches text ending in "]" followed by a parenthesised part, the shape of a [text](url)
    /// link.
    /// </summary>
    Regex regex = new Regex(@"([+[\s\S]+?]+?\(+[\s\S]+?\))");
    Regex linkTextRegex = new Regex(@"\[.+?\]");
    Regex linkUrlRegex = new Regex(@"\(.+?\)");


    /// <summary>
    /// Link text and URL pairs, in order of appearance, filled by ContainsLink.
    /// </summary>
    List<(string, string)> links = new List<(string, string)>();
    /// <summary>
    /// Plain text around the links: the text before each link, plus the text after the last one.
    /// </summary>
    List<string> breakPoints = new List<string>();

    private static bool IsWebUrl(string url)
    {
        return Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private bool ContainsLink(string link)
    {
        if (!link.Contains("https") && !link.Contains("http"))
            return false;

        links.Clear();
        breakPoints.Clear();
        var index = 0;

        foreach (Match match in regex.Matches(link))
        {
            var v = match.Value;

            if (link.Contains(v) && match.Value.Length > 2)
            {
                // Takes the last bracket and parenthesis groups inside the match, so only the part
                // nearest the URL is used as link text.
                var tag = linkTextRegex.Matches(v).Last();
                var urlMatch = linkUrlRegex.Matches(v).Last();

                // Skips an empty "[]" or "()".
                if (tag.Value.Length <= 2 || urlMatch.Value.Length <= 2)
                    continue;

                var url = urlMatch.Value[1..(urlMatch.Value.Length - 1)];
                if (!IsWebUrl(url))
                    continue;

                // Each accepted link becomes a numbered placeholder such as "[0]".
                link = link.Replace(tag.Value + urlMatch.Value, $"[{index}]");
                links.Add((tag.Value[1..(tag.Value.Length - 1)] + " " , url));
                index++;
            }
        }

        for (int i = 0; i < links.Count; i++)
        {
            var texts = link.Split($"[{i}]");
            link = link.Replace(texts[0] + $"[{(i)}]", "");
            breakPoints.Add(texts[0]);

            if(i == links.Count -1)
            {
                if (texts.Length > 1)
                    breakPoints.Add(texts[1]);
            }
        }


        // Returns false if no bracketed link held a valid http or https URL.
        if (links.Count == 0 || breakPoints.Count == 0 )
        {
            return false;
        }

        return true;
    }
}
