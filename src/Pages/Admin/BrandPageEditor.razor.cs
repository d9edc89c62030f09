/*
 * Lets an Admin user edit per-brand page settings: which sections a brand page shows, and the
 * page's HTML. It also hosts an image upload widget. The render tree is built by hand, with a
 * brand table on one side and an HTML editor for the selected row on the other. Each time
 * parameters are set, RefreshData loads brands and page infos from the server, adds one unsaved
 * default entry and selects the last row. Save and Delete post one row to the server and, on HTTP
 * 200, reload everything, so unsaved edits in other rows are lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Shared;
using Website.Shared;
using System.Net.Http.Json;

namespace Website.Client.Pages.Admin
{
    /// <summary>
    /// Only users in the Admin role are routed to this page.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/admin/edit-brands")]
    public class BrandPageEditor : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to every element and to every tag inside the raw markup
        /// strings, so stylesheet selectors keyed on it match this component's elements.
        /// </summary>
        private const string Scope = "b-gu3572zdhc";

        [Inject] HttpClient http { get; set; }

        /// <summary>
        /// Replaced wholesale by RefreshData and never merged. The starting empty lists let the
        /// first render run before the data arrives.
        /// </summary>
        List<BrandInfo> brandInfos =new List<BrandInfo>();
        List<BrandPageInfo> brandPageInfos = new List<BrandPageInfo>();
        /// <summary>
        /// Held by reference. The table highlights the row that is the same object, and the detail
        /// pane edits it directly.
        /// </summary>
        BrandPageInfo selectedBpi;

        /// <summary>
        /// Opens the outer page and layout divs, renders the table pane and then the detail pane
        /// inside them, then adds the page title component after both divs close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page page-shadow pad2");
            builder.AddAttribute(2, "style", "background-color: white; height: calc(100% - var(--page-top))");
            builder.AddAttribute(3, Scope);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "layout");
            builder.AddAttribute(6, Scope);

            BuildList(builder);
            BuildDetail(builder);

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<PageTitle>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Cyralor B2B - Brand Page Editor")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers inside the loop repeat for every row. The diff then pairs rows by
        /// position, so each frame keeps the same number from one render to the next.
        /// </summary>
        private void BuildList(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "list");
            builder.AddAttribute(102, Scope);

            builder.AddMarkupContent(103, "<h2 " + Scope + ">Upload Images</h2>");
            builder.OpenComponent<UploadFiles>(104);
            builder.AddAttribute(105, "Endpoint", "api/admin/upload_brand_images");
            builder.CloseComponent();

            builder.AddMarkupContent(106, "<h2 " + Scope + ">Edit Brand Page Info</h2>");
            builder.OpenElement(107, "table");
            builder.AddAttribute(108, Scope);
            builder.AddMarkupContent(109,
                "<thead " + Scope + "><tr " + Scope + ">" +
                "<th " + Scope + ">Brand</th>" +
                "<th " + Scope + ">Show Latest</th>" +
                "<th " + Scope + ">Show Deals</th>" +
                "<th " + Scope + ">Show Popular</th>" +
                "<th " + Scope + "></th>" +
                "<th " + Scope + "></th>" +
                "</tr></thead>");
            builder.OpenElement(110, "tbody");
            builder.AddAttribute(111, Scope);

            foreach (var bpi in brandPageInfos)
            {
                builder.OpenElement(120, "tr");
                builder.AddAttribute(121, "class", "row " + (bpi == selectedBpi ? "selected" : ""));
                // Changing the selection takes no extra call: an EventCallback created with this
                // as receiver re-renders the component after the handler runs.
                builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => { selectedBpi = bpi; }));
                builder.AddAttribute(123, Scope);

                builder.OpenElement(130, "td");
                builder.AddAttribute(131, Scope);
                builder.OpenElement(132, "select");
                builder.AddAttribute(133, "name", "brands");
                // Writes the new brand and the changed flag on every input. Because of that, the
                // option filter treats the new brand as taken by this row from the next render on.
                builder.AddAttribute(134, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    bpi.HasChanged = true;
                    bpi.Brand = e.Value as string;
                }));
                builder.AddAttribute(135, Scope);
                // brands without a page yet, plus the brand of this row
                foreach (var b in brandInfos.Where(i => brandPageInfos.FirstOrDefault(j => j.Brand == i.Brand) == null || i.Brand == bpi.Brand))
                {
                    // Example: with brands A, B, C and rows for A and B, row A lists A and C, and
                    // row B lists B and C.
                    builder.OpenElement(136, "option");
                    builder.AddAttribute(137, "value", b.Brand);
                    builder.AddAttribute(138, "selected", b.Brand == bpi.Brand);
                    builder.AddAttribute(139, Scope);
                    builder.AddContent(140, b.Brand);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Each checkbox uses ten sequence numbers, so 150, 160 and 170 leave room for its
                // offsets 0 to 8 without clashing with 180.
                BuildCheckbox(builder, 150, bpi, bpi.ShowLatest, value => bpi.ShowLatest = value);
                BuildCheckbox(builder, 160, bpi, bpi.ShowDeals, value => bpi.ShowDeals = value);
                BuildCheckbox(builder, 170, bpi, bpi.ShowPopular, value => bpi.ShowPopular = value);

                builder.OpenElement(180, "td");
                builder.AddAttribute(181, Scope);
                builder.OpenElement(182, "button");
                builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Delete(bpi)));
                builder.AddAttribute(184, Scope);
                builder.AddContent(185, "Delete");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(190, "td");
                builder.AddAttribute(191, Scope);
                builder.OpenElement(192, "button");
                // A null attribute value is left out, so the Save button loses the hidden class
                // only once the row has changed.
                builder.AddAttribute(193, "class", bpi.HasChanged ? null : "hidden");
                builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Save(bpi)));
                builder.AddAttribute(195, Scope);
                builder.AddContent(196, "Save");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The checkbox needs two handlers. oninput only flags the row as changed. The onchange
        /// binder converts the new value and passes it to setValue. SetUpdatesAttributeName tells
        /// the renderer that the browser updates checked, which keeps the rendered state in line
        /// with what the user clicked.
        /// </summary>
        private void BuildCheckbox(RenderTreeBuilder builder, int sequence, BrandPageInfo bpi, bool value, Action<bool> setValue)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", "centre");
            builder.AddAttribute(sequence + 2, Scope);
            builder.OpenElement(sequence + 3, "input");
            builder.AddAttribute(sequence + 4, "type", "checkbox");
            builder.AddAttribute(sequence + 5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { bpi.HasChanged = true; }));
            builder.AddAttribute(sequence + 6, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(sequence + 8, Scope);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The detail pane stays empty until a row is selected. The textarea edits selectedBpi.Html
        /// directly.
        /// </summary>
        private void BuildDetail(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "detail-display");
            builder.AddAttribute(202, Scope);
            if (selectedBpi != null)
            {
                builder.OpenElement(203, "h2");
                builder.AddAttribute(204, Scope);
                builder.AddContent(205, selectedBpi.Brand + " HTML");
                builder.CloseElement();

                builder.OpenElement(206, "textarea");
                // Marks the row as changed on each keystroke. Html itself is only written when the
                // change event fires, usually when the textarea loses focus.
                builder.AddAttribute(207, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { selectedBpi.HasChanged = true; }));
                builder.AddAttribute(208, "value", BindConverter.FormatValue(selectedBpi.Html));
                builder.AddAttribute(209, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => selectedBpi.Html = value, selectedBpi.Html));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(210, Scope);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Runs on the first load and again whenever parameters are set, and each time it reloads
        /// all data from the server.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await RefreshData();
        }

        private async Task RefreshData()
        {
            // GetFromJsonAsync throws on a non-success status, so a failed load leaves the
            // previous lists in place.
            var data = await http.GetFromJsonAsync<BrandPageEditData>("api/admin/brand_page_admin_data");
            brandInfos = data.BrandInfos;
            brandPageInfos = data.BrandPageInfos;
            // add one new entry with default values for the first brand which is not already in brandPageInfos
            var newBrand = brandInfos.Where(i => brandPageInfos.FirstOrDefault(j => j.Brand == i.Brand) == null).FirstOrDefault()?.Brand;
            if (newBrand != null) brandPageInfos.Add(new BrandPageInfo { Brand = newBrand, Html="<h1>"+newBrand+"</h1>", HasChanged = true, ShowDeals = true, ShowLatest = true, ShowPopular = true  });
            // This selects the new default row if one was added, otherwise the last saved row. It
            // is null when both lists are empty.
            selectedBpi = brandPageInfos.LastOrDefault();
            // Save and Delete call this after their event callback has already returned, so the
            // automatic re-render has happened before the data arrives. Hence the explicit call.
            StateHasChanged();
        }

        /// <summary>
        /// Sends the whole row, including HasChanged. On any status other than 200 nothing is
        /// reloaded, and the row keeps its edits and its visible Save button.
        /// </summary>
        private async void Save(BrandPageInfo bpi)
        {
            var response = await http.PostAsJsonAsync("api/admin/save_brand_page_info", bpi);
            if (response.StatusCode == HttpStatusCode.OK) await RefreshData();
        }

        private async void Delete(BrandPageInfo bpi)
        {
            // The brand is passed in the query string and escaped. A null brand is sent as an
            // empty value.
            var response = await http.GetAsync("api/admin/delete_brand_page_info?brand=" + Uri.EscapeDataString(bpi.Brand ?? string.Empty));
            if (response.StatusCode == HttpStatusCode.OK) await RefreshData();
        }
    }
}
