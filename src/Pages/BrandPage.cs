/*
 * Renders a public landing page for the brand named in the route. OnInitialized takes the
 * HttpClient from PublicHttp, and OnParametersSetAsync then fetches one package holding brand
 * info, optional page settings and facet links for the current BrandName. Until BrandInfo arrives,
 * BuildRenderTree shows a loader. After that it shows a column of department, category and
 * discipline links, then either custom HTML or the brand name as a heading, then up to three
 * highlight sections that each load their own data from an API path. The loading flag only
 * switches the class of a marker div.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web; 
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Website.Shared;
using Website.Shared.Util;
using Website.Client.Shared;
using Website.Client.Services;

namespace Website.Client.Pages
{
    /// <summary>
    /// BrandName comes from the URL segment and is used both in API queries and in visible text.
    /// </summary>
    [Route("/brand/{BrandName}")]
    [Layout(typeof(MainLayout))]
    public class Brand : ComponentBase
    {
        const string Scope = "b-ygk21zpz4g";

        [Parameter]
        public string BrandName { get; set; }
        /// <summary>
        /// These three are filled together from a single response in OnParametersSetAsync.
        /// </summary>
        BrandInfo BrandInfo { get; set; }
        BrandPageInfo BrandPageInfo { get; set; }
        List<BrandPageLinkData> BrandPageLinkData { get; set; }

        /// <summary>
        /// Assigned in OnInitialized, which runs before OnParametersSetAsync, so the fetch there
        /// has a client.
        /// </summary>
        HttpClient http;

        [Inject]
        PublicHttp pubHttp { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-full pl2 pb2 pt2");
            builder.AddAttribute(2, "style", "height: calc(100% - var(--page-top));");
            builder.AddAttribute(3, Scope);
            // A null BrandInfo means the package has not arrived yet, so the loader is shown
            // instead of the page body.
            if (BrandInfo != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "container");
                builder.AddAttribute(6, Scope);

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "categories");
                builder.AddAttribute(9, Scope);
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "brand-page-info");
                builder.AddAttribute(12, Scope);
                builder.AddContent(13, "We've found ");
                builder.AddContent(14, BrandInfo.ItemCount);
                builder.AddContent(15, " items in ");
                builder.AddContent(16, BrandName);
                builder.CloseElement();
                builder.AddMarkupContent(17, "\r\n            ");
                builder.OpenRegion(18);
                // Facet types 0, 1 and 2 select the departments, categories and disciplines from
                // the same link list.
                RenderLinks(builder, "Departments", 0);
                builder.CloseRegion();
                builder.AddMarkupContent(19, "\r\n            ");
                builder.OpenRegion(20);
                RenderLinks(builder, "Categories", 1);
                builder.CloseRegion();
                builder.AddMarkupContent(21, "\r\n            ");
                builder.OpenRegion(22);
                RenderLinks(builder, "Disciplines", 2);
                builder.CloseRegion();
                builder.CloseElement();
                builder.AddMarkupContent(23, "\r\n        ");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "description");
                builder.AddAttribute(26, Scope);
                // A missing settings object or missing HTML falls back to a plain heading with the
                // brand name.
                if (BrandPageInfo?.Html == null)
                {
                    builder.OpenElement(27, "h1");
                    builder.AddAttribute(28, Scope);
                    builder.AddContent(29, BrandName);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "grid-container pr2");
                    builder.AddAttribute(32, Scope);
                    // Cast to MarkupString, so the HTML is inserted as raw markup rather than
                    // encoded text.
                    builder.AddContent(33, (MarkupString)BrandPageInfo.Html);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n        ");

                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "items");
                builder.AddAttribute(37, Scope);
                // With no settings object all three sections are shown; each flag, when present,
                // decides its own section.
                if (BrandPageInfo?.ShowLatest ?? true)
                {
                    builder.OpenRegion(38);
                    RenderHighlights(builder, "Latest " + BrandName + " Products", "api/brand_page/get_latest?brand=");
                    builder.CloseRegion();
                }
                if (BrandPageInfo?.ShowDeals ?? true)
                {
                    builder.OpenRegion(39);
                    RenderHighlights(builder, "Our 10 Best " + BrandName + " Deals", "api/brand_page/get_deals?brand=");
                    builder.CloseRegion();
                }
                if (BrandPageInfo?.ShowPopular ?? true)
                {
                    builder.OpenRegion(40);
                    RenderHighlights(builder, "Popular " + BrandName + " Products", "api/brand_page/get_popular?brand=");
                    builder.CloseRegion();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "loader-container");
                builder.AddAttribute(43, Scope);
                builder.OpenComponent<Loader>(44);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n\r\n");
            builder.OpenElement(46, "div");
            // Class switches from "loading" to "loaded" once the first package is stored.
            builder.AddAttribute(47, "class", loading ? "loading" : "loaded");
            builder.AddAttribute(48, Scope);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n");
            builder.OpenComponent<PageTitle>(50);
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(52, "Cyralor B2B - ");
                title.AddContent(53, BrandName);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes a heading followed by one link per entry whose FacetType equals facetType, each
        /// showing the facet name and a "»" marker.
        /// </summary>
        void RenderLinks(RenderTreeBuilder builder, string heading, int facetType)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "links");
            builder.AddAttribute(2, Scope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, Scope);
            builder.AddContent(5, heading);
            builder.CloseElement();
            // Only called after BrandInfo is set, so BrandPageLinkData has been assigned from the
            // same package.
            foreach (var link in BrandPageLinkData.Where(i => i.FacetType == facetType))
            {
                builder.OpenElement(6, "a");
                builder.AddAttribute(7, "class", "link");
                builder.AddAttribute(8, "href", GetLink(link));
                builder.AddAttribute(9, Scope);
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, Scope);
                builder.AddContent(12, link.FacetName);
                builder.CloseElement();
                builder.AddMarkupContent(13, "\r\n                        ");
                builder.AddMarkupContent(14, "<div b-ygk21zpz4g>&raquo;</div>");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        void RenderHighlights(RenderTreeBuilder builder, string title, string apiPath)
        {
            builder.OpenComponent<BrandPageHighlights>(0);
            builder.AddAttribute(1, "Title", title);
            // The brand is escaped before being appended, e.g. "A&B" becomes "A%26B", so it cannot
            // break the query string.
            builder.AddAttribute(2, "ApiCall", apiPath + Uri.EscapeDataString(BrandName));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            http = pubHttp.Client;
        }

        /// <summary>
        /// Runs each time the parameters are set, so navigating to another brand fetches a new
        /// package; loading is never set back to true here.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // One request returns everything the page body needs, escaped the same way as the
            // highlight API paths.
            var bpp = await http.GetFromJsonAsync<BrandPagePackage>("api/brand_page?brand=" + Uri.EscapeDataString(BrandName));
            BrandInfo = bpp.BrandInfo;
            BrandPageInfo = bpp.BrandPageInfo;
            BrandPageLinkData = bpp.BrandPageLinkData;

            loading = false;
            StateHasChanged();
        }

        string GetLink(BrandPageLinkData bpld)
        {
            // Produces "/products/{brand}-{facet}", each part lowercased after ReplaceAmpersand
            // and passed through ItemUrl.Sanitize.
            return "/products/" + ItemUrl.Sanitize(bpld.Brand.ReplaceAmpersand().ToLower()) + "-" + ItemUrl.Sanitize(bpld.FacetName.ReplaceAmpersand().ToLower());
        }

        /// <summary>
        /// Starts true and is cleared after the first package is stored.
        /// </summary>
        bool loading = true;

    }
}
