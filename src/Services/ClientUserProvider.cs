/*
 * Holds the signed-in portal member for the app. LoadAsync fetches it once. An
 * HttpRequestException leaves User null; IsAuthenticated, SteamID and DiscordName all read User,
 * so they then give false or null.
 */
using Website.Shared.Models;
using Website.Shared.Models.Database;

namespace Website.Client.Services
{
    /// <summary>The signed-in portal user, read from the server's session before the first page renders.</summary>
    public class ClientUserProvider
    {
        private readonly HttpClient http;

        public ClientUserProvider(HttpClient http)
        {
            this.http = http;
        }

        public PortalUser User { get; set; }
        public bool IsAuthenticated => User != null;
        public string SteamID => User?.SteamID;
        public string DiscordName => User?.DiscordName;

        public async Task LoadAsync()
        {
            try
            {
                // Replaces any earlier User, so calling this again refreshes the member.
                User = await DataCoreDTO.GetClientInfo(http);
            }
            catch (HttpRequestException)
            {
                User = null;
            }
        }
    }
}
