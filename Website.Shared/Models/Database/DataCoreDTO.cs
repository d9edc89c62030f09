using System.Net.Http.Json;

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

        public static Task<bool> IsManager(HttpClient http, PortalUser user) => HasRole(http, user, "manager");

        public static Task<bool> IsReputable(HttpClient http, PortalUser user) => HasRole(http, user, "reputable");

        public static Task<bool> IsAdmin(HttpClient http, PortalUser user) => HasRole(http, user, "admin");

        private static Task<bool> HasRole(HttpClient http, PortalUser user, string role)
            => http.GetFromJsonAsync<bool>($"api/portal/has_role/{role}?org={user.CurrentOrg}");
    }
}
