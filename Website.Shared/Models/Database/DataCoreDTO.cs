using System.Net.Http.Json;

namespace Website.Shared.Models.Database
{
    /// <summary>The portal's calls to the server, each on the signed-in member's session.</summary>
    public static class DataCoreDTO
    {
        public static Task<PortalUser> GetClientInfo(HttpClient http)
            => http.GetFromJsonAsync<PortalUser>("api/portal/client_info");

        public static Task<List<Organization>> GetOrganizations(HttpClient http, bool withStats)
            => http.GetFromJsonAsync<List<Organization>>($"api/portal/organizations?stats={withStats}");

        public static Task<Organization> GetOrganization(HttpClient http, Guid orgId)
            => http.GetFromJsonAsync<Organization>($"api/portal/organizations/{orgId}");

        public static async Task UpdateActiveOrg(HttpClient http, Guid orgId)
            => (await http.PostAsync($"api/portal/active_org/{orgId}", null)).EnsureSuccessStatusCode();

        public static Task<bool> IsManager(HttpClient http, PortalUser user) => HasRole(http, user, "manager");

        public static Task<bool> IsReputable(HttpClient http, PortalUser user) => HasRole(http, user, "reputable");

        public static Task<bool> IsAdmin(HttpClient http, PortalUser user) => HasRole(http, user, "admin");

        private static Task<bool> HasRole(HttpClient http, PortalUser user, string role)
            => http.GetFromJsonAsync<bool>($"api/portal/has_role/{role}?org={user.CurrentOrg}");
    }
}
