/*
 * Wraps each portal endpoint of the server in a static call on the caller's HttpClient, so every
 * relative path resolves against that client's base address. Reads use GetFromJsonAsync and return
 * the deserialised body. Writes await the response and call EnsureSuccessStatusCode, so a refused
 * request surfaces as an HttpRequestException instead of passing silently. InviteUser is the one
 * call that returns the success flag rather than throwing. Nothing is kept between calls. The
 * three role checks share HasRole, which asks about the role within the user's CurrentOrg.
 */
using System.Net.Http.Json;
using BradaNex.Models;
using Website.Shared.Configuration;

namespace Website.Shared.Models.Database
{
    /// <summary>The portal's calls to the server, each on the signed-in member's session.</summary>
    public static class DataCoreDTO
    {
        /// <summary>The Steam sign-in page the server sends the browser to.</summary>
        public static Task<string> GetSigninURL(HttpClient http)
            => http.GetStringAsync("api/portal/signin_url");

        /// <summary>
        /// ClientUserProvider.LoadAsync calls this and treats an HttpRequestException from it as
        /// being signed out.
        /// </summary>
        public static Task<PortalUser> GetClientInfo(HttpClient http)
            => http.GetFromJsonAsync<PortalUser>("api/portal/client_info");

        /// <summary>
        /// Posts the whole user object back, and throws HttpRequestException on any non-success
        /// status.
        /// </summary>
        public static async Task UpdateClientInfo(HttpClient http, PortalUser user)
            => (await http.PostAsJsonAsync("api/portal/client_info", user)).EnsureSuccessStatusCode();

        /// <summary>Stores the image as the member's avatar and returns its URL.</summary>
        public static async Task<string> UpdateClientProfilePicture(HttpClient http, byte[] image)
        {
            // The image goes up as raw bytes with no content type set on the content.
            var response = await http.PostAsync("api/portal/profile_picture", new ByteArrayContent(image));
            response.EnsureSuccessStatusCode();
            // The body is read as plain text, which is the avatar URL itself, not JSON.
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// withStats is interpolated into the query as True or False, the way bool.ToString formats
        /// it.
        /// </summary>
        public static Task<List<Organization>> GetOrganizations(HttpClient http, bool withStats)
            => http.GetFromJsonAsync<List<Organization>>($"api/portal/organizations?stats={withStats}");

        public static Task<Organization> GetOrganization(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<Organization>($"api/portal/organizations/{orgId}");

        /// <summary>
        /// Posts with no body: the organisation id in the path is the whole request.
        /// </summary>
        public static async Task UpdateActiveOrg(HttpClient http, Guid orgId)
            => (await http.PostAsync($"api/portal/active_org/{orgId}", null)).EnsureSuccessStatusCode();

        public static async Task CreateOrganization(HttpClient http, Organization org)
            => (await http.PostAsJsonAsync("api/portal/organizations", org)).EnsureSuccessStatusCode();

        /// <summary>
        /// The path takes its id from org.id, so org must already carry the id of an existing
        /// organisation.
        /// </summary>
        public static async Task UpdateOrganization(HttpClient http, Organization org)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{org.id}", org)).EnsureSuccessStatusCode();

        /// <summary>Leaves the organisation; its owner deletes it.</summary>
        public static async Task LeaveOrganization(HttpClient http, Guid orgId)
            => (await http.DeleteAsync($"api/portal/organizations/{orgId}/members/me")).EnsureSuccessStatusCode();

        /// <summary>
        /// Members come back as DropItem entries, not as PortalUser objects.
        /// </summary>
        public static Task<List<DropItem>> GetOrganizationUsers(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<List<DropItem>>($"api/portal/organizations/{orgId}/members");

        /// <summary>Moves a member to another place; the server refuses to move the owner or to make another.</summary>
        public static async Task UpdateGroup(HttpClient http, Guid orgId, string steamId, string group)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{orgId}/members/{steamId}", group)).EnsureSuccessStatusCode();

        public static async Task RemoveUser(HttpClient http, Guid orgId, string steamId)
            => (await http.DeleteAsync($"api/portal/organizations/{orgId}/members/{steamId}")).EnsureSuccessStatusCode();

        /// <summary>Invites a Steam account; false when it is already a member or invited.</summary>
        public static async Task<bool> InviteUser(HttpClient http, Guid orgId, string steamId)
            => (await http.PostAsync($"api/portal/organizations/{orgId}/invites/{steamId}", null)).IsSuccessStatusCode;

        public static async Task CancelInvite(HttpClient http, Guid orgId, string steamId)
            => (await http.DeleteAsync($"api/portal/organizations/{orgId}/invites/{steamId}")).EnsureSuccessStatusCode();

        /// <summary>Accepts or declines an invite the signed-in member received.</summary>
        public static async Task AnswerInvite(HttpClient http, Guid orgId, bool accept)
            => (await http.PostAsync($"api/portal/invites/{orgId}?accept={accept}", null)).EnsureSuccessStatusCode();

        /// <summary>
        /// Lists the Battlemetrics organisations on offer for this organisation.
        /// </summary>
        public static Task<List<BattlemetricsOrg>> GetBattlemetricsOrgs(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<List<BattlemetricsOrg>>($"api/portal/organizations/{orgId}/battlemetrics");

        /// <summary>
        /// The Battlemetrics id is sent as a bare JSON number in the body. Note that bmId comes
        /// before orgId in the parameters.
        /// </summary>
        public static async Task UpdateBattlemetricsID(HttpClient http, int bmId, Guid orgId)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{orgId}/battlemetrics", bmId)).EnsureSuccessStatusCode();

        /// <summary>The member's active organisation; null when the member has none.</summary>
        public static Task<Organization> GetCurrentOrg(HttpClient http, PortalUser user)
            => http.GetFromJsonAsync<Organization>($"api/portal/current_org?org={user.CurrentOrg}");

        /// <summary>
        /// Fetches the organisation's Galium settings, including its anti-team configs.
        /// </summary>
        public static Task<GaliumConfiguration> GetConfiguration(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<GaliumConfiguration>($"api/portal/organizations/{orgId}/configuration");

        /// <summary>The organisation's servers; basic leaves out their live state.</summary>
        public static Task<List<ServerInfo>> GetServers(HttpClient http, Guid orgId, bool basic)
            => http.GetFromJsonAsync<List<ServerInfo>>($"api/portal/organizations/{orgId}/servers?basic={basic}");

        /// <summary>
        /// Only Address and Port are sent, in a fresh ServerInfo; from server, only its ServerID is
        /// used, for the path.
        /// </summary>
        public static async Task UpdateServer(HttpClient http, ServerInfo server, Guid orgId, string address, int port)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{orgId}/servers/{server.ServerID}", new ServerInfo { Address = address, Port = port })).EnsureSuccessStatusCode();

        public static async Task DeleteServer(HttpClient http, ServerInfo server, Guid orgId)
            => (await http.DeleteAsync($"api/portal/organizations/{orgId}/servers/{server.ServerID}")).EnsureSuccessStatusCode();

        /// <summary>
        /// Sends the whole server object to the antiteam path.
        /// </summary>
        public static async Task UpdateServerAntiteam(HttpClient http, ServerInfo server, Guid orgId)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{orgId}/servers/{server.ServerID}/antiteam", server)).EnsureSuccessStatusCode();

        /// <summary>
        /// Only server.Overrides is serialised as the body, not the rest of the server.
        /// </summary>
        public static async Task UpdateServerOverrides(HttpClient http, ServerInfo server, Guid orgId)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{orgId}/servers/{server.ServerID}/overrides", server.Overrides)).EnsureSuccessStatusCode();

        /// <summary>
        /// Lists the organisation's stored mutes, each with its embed, admin info and expiry.
        /// </summary>
        public static Task<List<MuteStorage>> GetMutes(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<List<MuteStorage>>($"api/portal/organizations/{orgId}/mutes");

        /// <summary>Mutes the player on the server (all servers for Guid.Empty); returns the messages to show.</summary>
        public static async Task<Dictionary<int, string>> AddMute(HttpClient http, MuteData data, Guid orgId, Guid serverId)
        {
            // serverId travels in the query string, not in the path.
            var response = await http.PostAsJsonAsync($"api/portal/organizations/{orgId}/mutes?server={serverId}", data);
            response.EnsureSuccessStatusCode();
            // The reply maps integer keys to message text. It is read only after the status check
            // passes.
            return await response.Content.ReadFromJsonAsync<Dictionary<int, string>>();
        }

        /// <summary>
        /// data is serialised as a JSON string literal body.
        /// </summary>
        public static async Task UnMute(HttpClient http, Guid reference, string data, Guid orgId)
            => (await http.PostAsJsonAsync($"api/portal/organizations/{orgId}/mutes/{reference}/unmute", data)).EnsureSuccessStatusCode();

        /// <summary>
        /// collection becomes the path segment between the organisation and the reference, so one
        /// call serves any stored kind the server exposes that way.
        /// </summary>
        public static async Task MarkAsResolved(HttpClient http, string collection, Guid reference, Guid orgId)
            => (await http.PostAsync($"api/portal/organizations/{orgId}/{collection}/{reference}/resolve", null)).EnsureSuccessStatusCode();

        /// <summary>
        /// The three role checks differ only in the role name they pass to HasRole.
        /// </summary>
        public static Task<bool> IsManager(HttpClient http, PortalUser user) => HasRole(http, user, "manager");

        public static Task<bool> IsReputable(HttpClient http, PortalUser user) => HasRole(http, user, "reputable");

        public static Task<bool> IsAdmin(HttpClient http, PortalUser user) => HasRole(http, user, "admin");

        /// <summary>
        /// The role is asked about within user.CurrentOrg, which is sent in the query; the body is
        /// read as a bare JSON boolean.
        /// </summary>
        private static Task<bool> HasRole(HttpClient http, PortalUser user, string role)
            => http.GetFromJsonAsync<bool>($"api/portal/has_role/{role}?org={user.CurrentOrg}");
    }
}
