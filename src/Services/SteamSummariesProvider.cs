/*
 * Fetches Steam player summaries in batches and caches them by numeric ID. RequestBatch makes a
 * network call only when the cache lacks at least one requested ID. It merges every returned
 * player into SteamSummaries, which callers then read directly.
 */
using Website.Shared.Models;
using System.Text;
using System.Text.Json;

namespace Website.Client.Services;

public class SteamSummariesProvider
{
    private readonly HttpClient _client;

    /// <summary>
    /// Keyed by the parsed 64-bit ID; RequestBatch adds or replaces entries and never removes them.
    /// </summary>
    public Dictionary<ulong, SteamPlayerDTO> SteamSummaries = new();

    public SteamSummariesProvider(HttpClient client)
    {
        _client = client;
    }


    public async Task RequestBatch(List<string> steamIDs)
    {
        // Example: for ["1","2"] with only 1 cached, allCached ends false and both IDs are posted;
        // an empty list sends nothing.
        bool allCached = true;
        foreach (string steamID in steamIDs)
        {
            ulong steamIDulong = UInt64.Parse(steamID);
            if (!SteamSummaries.ContainsKey(steamIDulong))
            {
                allCached = false;
            }
        }

        if (allCached)
        {
            return;
        }

        using var message = new HttpRequestMessage();
        message.Method = HttpMethod.Post;
        // The URI is relative, so _client needs a BaseAddress to resolve it.
        message.RequestUri = new Uri("./api/SteamSummaries/batch", UriKind.Relative);
        message.Content = new StringContent(JsonSerializer.Serialize(steamIDs), Encoding.UTF8, "application/json");
        using var response = await _client.SendAsync(message).ConfigureAwait(false);

        response.EnsureSuccessStatusCode();

        var str = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        List<SteamPlayerDTO> list = JsonSerializer.Deserialize<List<SteamPlayerDTO>>(str);

        if (list == null)
        {
            return;
        }

        foreach (SteamPlayerDTO player in list)
        {
            ulong id = UInt64.Parse(player.steamid);
            SteamSummaries[id] = player;
        }
    }
}
