/*
 * Lists the signed-in customer's delivery locations as clickable cards and keeps one of them
 * marked as the default, both locally and on the server. OnInitializedAsync reads the sageaccount
 * claim and fetches the locations for it. It then asks the server for the default address id and
 * flags the matching location; if that request fails, it makes the first location the default.
 * Clicking a card runs CheckBoxClickHandler, which leaves only that location flagged and sends the
 * choice to the server. A loader shows while customerLocations is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using System.Net.Http.Json;

namespace Website.Client.Shared
{
    public class AddressPicker : ComponentBase
    {
        private List<CustomerLocation> customerLocations;

        private IEnumerable<System.Security.Claims.Claim> claims;
        private string sageAccount;
        /// <summary>
        /// Holds the raw response body of get_default_address, which is compared with each
        /// location's Id.
        /// </summary>
        private string defaultAddressId;


        [Inject]
        HttpClient http { get; set; }

        [Inject]
        AuthenticationStateProvider authenticationStateProvider { get; set; }

        [Inject]
        SignOutSessionStateManager signOutManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            // Stays null, keeping the loader on screen, when the user has no sageaccount claim.
            if (customerLocations == null)
            {
                builder.OpenComponent<Loader>(2);
                builder.CloseComponent();
            }
            else
            {
                foreach (var cl in customerLocations)
                {
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "address");
                    builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckBoxClickHandler(cl)));
                    // Stops the click from bubbling up to enclosing elements once the card has
                    // handled it.
                    builder.AddEventStopPropagationAttribute(6, "onclick", true);

                    builder.OpenElement(7, "p");
                    if (!string.IsNullOrEmpty(cl.Name))
                    {
                        builder.OpenElement(8, "span");
                        builder.AddAttribute(9, "style", "font-weight: 600;");
                        builder.AddContent(10, cl.Name);
                        builder.AddMarkupContent(11, "<br>");
                        builder.CloseElement();
                    }
                    // Null or empty address parts are skipped, so a location with only Addr1 and
                    // PostCode renders two lines with no gaps.
                    foreach (var line in new[] { cl.Addr1, cl.Addr2, cl.Addr3, cl.Addr4, cl.PostCode })
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            builder.AddContent(12, line);
                            builder.AddMarkupContent(13, "<br>");
                        }
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(14, "\n            ");

                    builder.OpenElement(15, "label");
                    builder.OpenElement(16, "input");
                    builder.AddAttribute(17, "type", "checkbox");
                    builder.AddAttribute(18, "checked", BindConverter.FormatValue(cl.IsDefault));
                    // The binder ORs the checkbox value into IsDefault, so a change can set it but
                    // never clear it. Clearing the other locations happens in CheckBoxClickHandler
                    // through the card's click.
                    builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => cl.IsDefault |= value, cl.IsDefault));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.AddContent(20, " Default Address");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {

            var authState = await authenticationStateProvider.GetAuthenticationStateAsync();
            var user = authState.User;
            claims = user.Claims;

            // Is null when the claim is absent, and in that case no locations are requested.
            sageAccount = claims.FirstOrDefault(i => i.Type == "sageaccount")?.Value;

            if(sageAccount != null)
            {
                customerLocations = await http.GetFromJsonAsync<List<CustomerLocation>>("api/account/get_customer_locations/?account_code=" + sageAccount);
            }

            var response = await http.GetAsync("api/account/get_default_address");
            // On a non-success status, the first location (if there is one) is saved as the
            // default through a GET to set_default_address and flagged locally. The response to
            // that GET is not checked.
            if (response.IsSuccessStatusCode)
            {
                defaultAddressId = await response.Content.ReadAsStringAsync();
                var def = customerLocations?.FirstOrDefault(i => i.Id == defaultAddressId);
                if(def != null)
                {
                    def.IsDefault = true;
                };
            }
            else
            {
                if (customerLocations != null && customerLocations.Count > 0)
                {
                    var first = customerLocations.First();
                    await http.GetAsync("api/account/set_default_address/?address_id=" + first.Id);
                    first.IsDefault = true;
                }
            }
        }

        private async Task CheckBoxClickHandler(CustomerLocation cl)
        {
            // Sets IsDefault on every location so that only the one with a matching Id stays true,
            // then tells the server.
            foreach(var l in customerLocations)
            {
                l.IsDefault = l.Id == cl.Id;
            }
            await http.GetStringAsync("api/account/set_default_address/?address_id=" + cl.Id);
        }
    }
}
