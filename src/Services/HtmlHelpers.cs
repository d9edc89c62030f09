/*
 * Adds styling classes to description HTML and calls page JavaScript functions to measure the
 * browser window or a given element, returning the result as a SizePos.
 */
using Microsoft.JSInterop;

namespace Website.Client.Services
{
    public class HtmlHelpers
    {
        private readonly IJSRuntime js;

        public HtmlHelpers(IJSRuntime js)
        { 
            this.js = js;
        }

        /// <summary>
        /// Replacements are exact text matches. Only tags written exactly as shown change, so
        /// "&lt;table border=1&gt;" stays as it is, while every "&lt;a href" gains target="_blank".
        /// </summary>
        public string HtmlDescriptionAddClasses(string rawHtml)
        {
            return rawHtml
                .Replace("<table>", "<table class=\"description-table\">")
                .Replace("<p><img ", "<p class=\"align-centre\"><img class=\"description-image\" ")
                .Replace("<blockquote>", "<blockquote class=\"description-quote\">")
                .Replace("<a href", "<a target=\"_blank\" href");
        }

        public async Task<SizePos> GetBrowserDims()
        {
            return await js.InvokeAsync<SizePos>("getBrowserDims");
        }

        public async Task<SizePos> GetElementDims(string id)
        {
            return await js.InvokeAsync<SizePos>("getElementDims", id);
        }
    }

    /// <summary>
    /// Shape the JavaScript measuring functions must return for deserialization.
    /// </summary>
    public class SizePos { public float Width { get; set; } public float Height { get; set; } public float Left { get; set; } public float Top { get; set; } }
}
