using System.Net.Http.Json;
using Website.Shared.Configuration;

namespace Website.Shared.Models.Database
{
    /// <summary>The portal's calls to the server, each on the signed-in member's session.</summary>
    public static class DataCoreDTO
    {
        /// <summary>The Steam sign-in page the server sends the browser to.</summary>
        public static Task<string> GetSigninURL(HttpClient http)
            => http.GetStringAsync("api/portal/signin_url");

        public static Task<PortalUser> GetClientInfo(HttpClient http)
            => http.GetFromJsonAsync<PortalUser>("api/portal/client_info");

        public static async Task UpdateClientInfo(HttpClient http, PortalUser user)
            => (await http.PostAsJsonAsync("api/portal/client_info", user)).EnsureSuccessStatusCode();

        /// <summary>Stores the image as the member's avatar and returns its URL.</summary>
        public static async Task<string> UpdateClientProfilePicture(HttpClient http, byte[] image)
        {
            var response = await http.PostAsync("api/portal/profile_picture", new ByteArrayContent(image));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public static Task<List<Organization>> GetOrganizations(HttpClient http, bool withStats)
            => http.GetFromJsonAsync<List<Organization>>($"api/portal/organizations?stats={withStats}");

        public static Task<Organization> GetOrganization(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<Organization>($"api/portal/organizations/{orgId}");

        public static async Task UpdateActiveOrg(HttpClient http, Guid orgId)
            => (await http.PostAsync($"api/portal/active_org/{orgId}", null)).EnsureSuccessStatusCode();

        public static async Task CreateOrganization(HttpClient http, Organization org)
            => (await http.PostAsJsonAsync("api/portal/organizations", org)).EnsureSuccessStatusCode();

        public static async Task UpdateOrganization(HttpClient http, Organization org)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{org.id}", org)).EnsureSuccessStatusCode();

        /// <summary>Leaves the organisation; its owner deletes it.</summary>
        public static async Task LeaveOrganization(HttpClient http, Guid orgId)
            => (await http.DeleteAsync($"api/portal/organizations/{orgId}/members/me")).EnsureSuccessStatusCode();

        public static Task<List<DropItem>> GetOrganizationUsers(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<List<DropItem>>($"api/portal/organizations/{orgId}/members");

        /// <summary>Moves a member to another place; the server refuses to move the owner or to make another.</summary>
        public static Task UpdateGroup(HttpClient http, Guid orgId, string steamId, string group)
            => http.PutAsJsonAsync($"api/portal/organizations/{orgId}/members/{steamId}", group);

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

        public static Task<List<BattlemetricsOrg>> GetBattlemetricsOrgs(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<List<BattlemetricsOrg>>($"api/portal/organizations/{orgId}/battlemetrics");

        public static async Task UpdateBattlemetricsID(HttpClient http, int bmId, Guid orgId)
            => (await http.PutAsJsonAsync($"api/portal/organizations/{orgId}/battlemetrics", bmId)).EnsureSuccessStatusCode();

        public static Task<bool> IsManager(HttpClient http, PortalUser user) => HasRole(http, user, "manager");

        public static Task<bool> IsReputable(HttpClient http, PortalUser user) => HasRole(http, user, "reputable");

        public static Task<bool> IsAdmin(HttpClient http, PortalUser user) => HasRole(http, user, "admin");

        private static Task<bool> HasRole(HttpClient http, PortalUser user, string role)
            => http.GetFromJsonAsync<bool>($"api/portal/has_role/{role}?org={user.CurrentOrg}");
    }
}
