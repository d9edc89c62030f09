/*
 * Walks the user through four numbered steps to import basket lines from a CSV file: say whether
 * the data has a heading row, pick a file, submit it, then review which rows were and were not
 * imported. OnFileChange checks the picked file and stores either the file or an error message.
 * BuildRenderTree shows the Submit button only while a file is held and no selection error is set.
 * SubmitFile posts the file with the heading flag, stores the returned results and reloads the
 * shared basket. Each handler calls StateHasChanged so the page redraws from the updated fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Website.Client.Shared;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Pages
{
    /// <summary>
    /// The page can only be reached by users in the Admin or TradeUser roles.
    /// </summary>
    [Route("/upload-csv")]
    [Layout(typeof(MainLayout))]
    [Authorize(Roles = "Admin,TradeUser")]
    public class BasketCsvUpload : ComponentBase
    {
        /// <summary>
        /// Scoped-CSS attribute added to every element so the component's isolated styles match it;
        /// the same value is also written literally inside the markup strings below, so both must
        /// change together.
        /// </summary>
        const string Scope = "b-35pxqzgov3";
        /// <summary>
        /// 1 MiB (1024 × 1024 bytes), used both to reject larger files on selection and as the read
        /// limit when the upload stream is opened.
        /// </summary>
        const long MaxFileSize = 1048576L;

        [Inject]
        private SessionData sessionData { get; set; }

        [Inject]
        private HttpClient http { get; set; }

        /// <summary>
        /// True while SubmitFile is in progress; passed to BusyButton as IsBusy.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Server response from the last upload; null until a submit completes and reset to null
        /// when a submit throws, which hides the results tables.
        /// </summary>
        ImportCsvResults results;
        /// <summary>
        /// Last file that passed the checks in OnFileChange; a later invalid pick sets
        /// fileSelectError but leaves this value in place.
        /// </summary>
        IBrowserFile file;
        string fileSelectError;
        /// <summary>
        /// Set from the server's ErrorText or from the catch block in SubmitFile; shown under the
        /// Submit step.
        /// </summary>
        string fileUploadError;
        /// <summary>
        /// Sent to the server as use_headers; defaults to true so the first checkbox starts ticked.
        /// </summary>
        bool hasHeaders = true;

        /// <summary>
        /// Inverse view of hasHeaders so the second checkbox can bind to the same flag; ticking
        /// "does not have headings" sets hasHeaders to false, which unticks the first box on the
        /// next render.
        /// </summary>
        bool NoHeaders
        {
            get { return !hasHeaders; }
            set { hasHeaders = !value; }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page page-shadow pl pr pb");
            builder.AddAttribute(2, "style", "background-color: white; height: calc(100% - var(--page-top));");
            builder.AddAttribute(3, Scope);
            builder.AddMarkupContent(4, "<h1 b-35pxqzgov3>Upload CSV to Basket</h1>\r\n    ");
            builder.OpenElement(5, "ol");
            builder.AddAttribute(6, "class", "upload-csv-ol");
            builder.AddAttribute(7, Scope);

            // Step 1: headings
            builder.OpenElement(8, "li");
            builder.AddAttribute(9, Scope);
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, Scope);
            builder.AddMarkupContent(12, "<h3 b-35pxqzgov3>Tell us about your data.</h3>\r\n                ");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, Scope);
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "checkbox");
            builder.AddAttribute(17, "checked", BindConverter.FormatValue(hasHeaders));
            // The binder writes the checkbox value back into hasHeaders on change, and
            // SetUpdatesAttributeName marks "checked" as the attribute this event updates.
            builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => hasHeaders = value, hasHeaders));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(19, Scope);
            builder.CloseElement();
            builder.AddContent(20, "\u00A0My data has headings.");
            builder.CloseElement();
            builder.AddMarkupContent(21, "<br b-35pxqzgov3>\r\n                ");
            builder.OpenElement(22, "label");
            builder.AddAttribute(23, Scope);
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "type", "checkbox");
            builder.AddAttribute(26, "checked", BindConverter.FormatValue(NoHeaders));
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => NoHeaders = value, NoHeaders));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(28, Scope);
            builder.CloseElement();
            builder.AddContent(29, "\u00A0My data does not have headings.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n        ");

            // Step 2: file selection
            builder.OpenElement(31, "li");
            builder.AddAttribute(32, Scope);
            builder.OpenElement(33, "p");
            builder.AddAttribute(34, Scope);
            builder.AddMarkupContent(35, "<h3 b-35pxqzgov3>Choose the file you wish to import.</h3>\r\n                ");
            builder.AddMarkupContent(36, "<span style=\"display: block\" b-35pxqzgov3>Data must be in the format CODE, QTY.<br b-35pxqzgov3></span>\r\n                ");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "style", "display: block");
            builder.AddAttribute(39, Scope);
            // OnFileChange runs on each selection, including a re-pick after an earlier error.
            builder.OpenComponent<InputFile>(40);
            builder.AddAttribute(41, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileChange));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(43, "Select File")));
            builder.CloseComponent();
            builder.CloseElement();
            if (fileSelectError != null)
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "upload-csv-error-text");
                builder.AddAttribute(46, Scope);
                builder.AddContent(47, fileSelectError);
                builder.AddMarkupContent(48, "<br b-35pxqzgov3>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n        ");

            // Step 3: submit
            builder.OpenElement(50, "li");
            builder.AddAttribute(51, Scope);
            builder.OpenElement(52, "p");
            builder.AddAttribute(53, Scope);
            builder.AddMarkupContent(54, "<h3 b-35pxqzgov3>Submit your file for processing.</h3>\r\n                ");
            builder.AddMarkupContent(55, "<span class=\"mb\" b-35pxqzgov3>Depending on the size of your file, this may take some time to process.<br b-35pxqzgov3></span>");
            // Submit is hidden until a valid file is held, and it is hidden again whenever the
            // latest pick failed validation.
            if (fileSelectError == null && file != null)
            {
                builder.OpenComponent<BusyButton>(56);
                builder.AddAttribute(57, "Text", "Submit");
                builder.AddAttribute(58, "IsBusy", isBusy);
                builder.AddAttribute(59, "Click", EventCallback.Factory.Create(this, SubmitFile));
                builder.CloseComponent();
            }
            if (fileUploadError != null)
            {
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "upload-csv-error-text");
                builder.AddAttribute(62, Scope);
                builder.AddContent(63, fileUploadError);
                builder.AddMarkupContent(64, "<br b-35pxqzgov3>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n        ");

            // Step 4: results
            builder.OpenElement(66, "li");
            builder.AddAttribute(67, Scope);
            builder.AddMarkupContent(68, "<h3 b-35pxqzgov3>Review Results:</h3>");
            // Both tables appear only after a submit has returned results.
            if (results != null)
            {
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "upload-csv-result-container");
                builder.AddAttribute(71, Scope);
                // Each table sits in its own region so RenderResultTable can restart its sequence
                // numbers at 0 without clashing with the numbers used in this method or with the
                // other table.
                builder.OpenRegion(72);
                RenderResultTable(builder, "Imported", results.Imported);
                builder.CloseRegion();
                builder.AddMarkupContent(73, "\r\n                ");
                builder.OpenRegion(74);
                RenderResultTable(builder, "Not Imported", results.NotImported);
                builder.CloseRegion();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n\r\n");
            builder.OpenComponent<PageTitle>(76);
            builder.AddAttribute(77, "ChildContent", (RenderFragment)(title => title.AddContent(78, "Cyralor B2B - Upload CSV to Basket")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one headed table with a row per code/quantity pair; an empty sequence gives a
        /// table with only the header row. Every loop iteration reuses sequence numbers 13–22, so
        /// rows are matched by position when the tree is diffed.
        /// </summary>
        void RenderResultTable(RenderTreeBuilder builder, string heading, IEnumerable<CodeQtyPair> rows)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "upload-csv-result");
            builder.AddAttribute(2, Scope);
            builder.OpenElement(3, "h4");
            builder.AddAttribute(4, Scope);
            builder.AddContent(5, heading);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n                    ");
            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "class", "upload-csv-result-table");
            builder.AddAttribute(9, Scope);
            builder.AddMarkupContent(10, "<thead b-35pxqzgov3><tr b-35pxqzgov3><th b-35pxqzgov3>Code</th>\r\n                                <th style=\"text-align: right\" b-35pxqzgov3>Qty</th></tr></thead>\r\n                        ");
            builder.OpenElement(11, "tbody");
            builder.AddAttribute(12, Scope);
            foreach (var row in rows)
            {
                builder.OpenElement(13, "tr");
                builder.AddAttribute(14, Scope);
                builder.OpenElement(15, "td");
                builder.AddAttribute(16, Scope);
                builder.AddContent(17, row.Code);
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n                                    ");
                builder.OpenElement(19, "td");
                builder.AddAttribute(20, "style", "text-align: right");
                builder.AddAttribute(21, Scope);
                builder.AddContent(22, row.Qty);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        async Task OnFileChange(InputFileChangeEventArgs e)
        {
            // Messages are appended rather than replaced, so a 2 MB ".txt" file shows both the
            // size and the type message together.
            string error = string.Empty;
            if (e.File.Size > MaxFileSize)
                error += "File must be under 1MB. ";
            // Lowercasing first lets names such as "DATA.CSV" pass.
            if (!e.File.Name.ToLower().EndsWith(".csv"))
                error += "File type must be CSV. ";

            // An empty string means both checks passed.
            if (error != string.Empty)
            {
                fileSelectError = error;
            }
            else
            {
                fileSelectError = null;
                file = e.File;
            }
            StateHasChanged();
        }

        async Task SubmitFile()
        {
            // Guards against a call while no valid file is held, matching the condition that shows
            // the button.
            if (file == null || fileSelectError != null)
                return;

            isBusy = true;
            // Renders the busy state before the awaits below.
            StateHasChanged();

            using var content = new MultipartFormDataContent();
            // The read limit matches the size check in OnFileChange.
            using var fileContent = new StreamContent(file.OpenReadStream(MaxFileSize));
            // Adds the stream as the multipart field "file", with the original file name attached.
            content.Add(fileContent, "\"file\"", file.Name);

            try
            {
                // The bool is formatted by interpolation, so the query string reads
                // use_headers=True or use_headers=False.
                var response = await http.PostAsync($"api/basket/upload_csv/?use_headers={hasHeaders}", content);
                results = await response.Content.ReadFromJsonAsync<ImportCsvResults>();
                // An empty or null ErrorText becomes null, so the error span is not rendered.
                fileUploadError = string.IsNullOrEmpty(results.ErrorText) ? null : results.ErrorText;

                // The basket is fetched again so the session reflects the imported lines.
                sessionData.Basket = await http.GetFromJsonAsync<BasketClient>("api/basket/get_basket");
            }
            catch (Exception)
            {
                results = null;
                fileUploadError = "An error occurred while uploading your file.";
            }
            // Reached on both paths, so the button always leaves the busy state.
            isBusy = false;
            StateHasChanged();
        }
    }
}
