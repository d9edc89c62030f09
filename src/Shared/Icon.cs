/*
 * Renders a Blazor component as one inline SVG element whose single path comes from a lookup table
 * keyed by the Icons enum value. The parameters feed attributes directly: size, fill, extra CSS
 * classes, accessible label, optional keyboard focus and an optional click handler. The same label
 * text goes into both aria-label and a child title element, so screen readers and hover tooltips
 * give the same words.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Services;

namespace Website.Client.Shared
{
    /// <summary>A Material Design icon drawn as inline SVG.</summary>
    public class Icon : ComponentBase
    {
        /// <summary>
        /// Selects the path that is drawn. A value that the lookup table does not list renders an
        /// svg with an empty path, which draws nothing visible.
        /// </summary>
        [Parameter] public Icons Name { get; set; }
        [Parameter] public bool Focusable { get; set; }
        /// <summary>
        /// Defaults to currentColor, so the icon takes the colour of the surrounding text unless a
        /// caller passes another fill.
        /// </summary>
        [Parameter] public string Fill { get; set; } = "currentColor";
        [Parameter] public string Class { get; set; }
        [Parameter] public string Label { get; set; }
        [Parameter] public string Width { get; set; } = "24px";
        [Parameter] public string Height { get; set; } = "24px";
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals tied to each source position. The
            // conditional attributes keep 8 and 9 even when they are skipped, so Blazor's diff can
            // still match the frames between renders.
            builder.OpenElement(0, "svg");
            // The fixed icon class comes first, then any extra classes. With Class null, "icon " +
            // null gives "icon ", which Trim turns into "icon"; with Class "big", the result is
            // "icon big".
            builder.AddAttribute(1, "class", ("icon " + Class).Trim());
            builder.AddAttribute(2, "viewBox", "0 0 24 24");
            builder.AddAttribute(3, "width", Width);
            builder.AddAttribute(4, "height", Height);
            builder.AddAttribute(5, "fill", Fill);
            builder.AddAttribute(6, "role", "img");
            // Without a Label, the enum name becomes the accessible text; for example,
            // Icons.ChevronDown reads as "ChevronDown".
            builder.AddAttribute(7, "aria-label", Label ?? Name.ToString());
            if (Focusable)
            {
                // Only when Focusable is set does the svg get tabindex 0, which puts it into the
                // normal tab order. Otherwise it has no tabindex attribute at all.
                builder.AddAttribute(8, "tabindex", "0");
            }
            if (OnClick.HasDelegate)
            {
                // The attribute is added only when a handler was actually supplied, so icons
                // without one register no click handler.
                builder.AddAttribute(9, "onclick", OnClick);
            }
            builder.OpenElement(10, "title");
            builder.AddContent(11, Label ?? Name.ToString());
            builder.CloseElement();
            builder.OpenElement(12, "path");
            builder.AddAttribute(13, "d", Path(Name));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Maps each listed Icons value to SVG path data drawn in the 24 by 24 viewBox set above.
        /// Any other value, including an integer cast outside the enum, falls to the empty string.
        /// </summary>
        static string Path(Icons name) => name switch
        {
            Icons.Add => "M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z",
            Icons.ArrowDown20 => "M7 10l5 5 5-5z",
            Icons.Basket => "M17.21 9l-4.38-6.56a1 1 0 0 0-1.66 0L6.79 9H2c-.55 0-1 .45-1 1l.04.27 2.54 9.27A2 2 0 0 0 5.5 21h13c.92 0 1.69-.62 1.93-1.46l2.54-9.27L23 10c0-.55-.45-1-1-1h-4.79zM9 9l3-4.4L15 9H9z",
            Icons.Camera => "M12 15.2a3.2 3.2 0 1 0 0-6.4 3.2 3.2 0 0 0 0 6.4zM9 2L7.17 4H4a2 2 0 0 0-2 2v12a2 2 0 0 0 2 2h16a2 2 0 0 0 2-2V6a2 2 0 0 0-2-2h-3.17L15 2H9z",
            Icons.ChevronDown => "M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z",
            Icons.ChevronUp => "M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z",
            Icons.Colours => "M12 3a9 9 0 0 0 0 18c.83 0 1.5-.67 1.5-1.5 0-.39-.15-.74-.39-1.01-.23-.26-.38-.61-.38-.99 0-.83.67-1.5 1.5-1.5H16a5 5 0 0 0 5-5c0-4.42-4.03-8-9-8z",
            Icons.Delete => "M6 19a2 2 0 0 0 2 2h8a2 2 0 0 0 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z",
            Icons.Download => "M19 9h-4V3H9v6H5l7 7 7-7zM5 18v2h14v-2H5z",
            Icons.Edit => "M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04a1 1 0 0 0 0-1.41l-2.34-2.34a1 1 0 0 0-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z",
            Icons.Link => "M3.9 12c0-1.71 1.39-3.1 3.1-3.1h4V7H7a5 5 0 0 0 0 10h4v-1.9H7A3.1 3.1 0 0 1 3.9 12zM8 13h8v-2H8v2zm9-6h-4v1.9h4a3.1 3.1 0 0 1 0 6.2h-4V17h4a5 5 0 0 0 0-10z",
            Icons.Lock => "M18 8h-1V6A5 5 0 0 0 7 6v2H6a2 2 0 0 0-2 2v10a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V10a2 2 0 0 0-2-2zM9 6a3 3 0 0 1 6 0v2H9V6zm3 11a2 2 0 1 1 0-4 2 2 0 0 1 0 4z",
            Icons.Menu => "M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z",
            Icons.Password => "M12.65 10A6 6 0 1 0 12.65 14H17v4h4v-4h2v-4H12.65zM7 14a2 2 0 1 1 0-4 2 2 0 0 1 0 4z",
            Icons.Person => "M12 12a4 4 0 1 0 0-8 4 4 0 0 0 0 8zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z",
            Icons.Refresh => "M17.65 6.35A8 8 0 1 0 19.73 14h-2.08A6 6 0 1 1 12 6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z",
            Icons.Remove => "M19 13H5v-2h14v2z",
            Icons.Sale => "M21.41 11.58l-9-9A2 2 0 0 0 11 2H4a2 2 0 0 0-2 2v7c0 .55.22 1.05.59 1.42l9 9a2 2 0 0 0 2.82 0l7-7a2 2 0 0 0 0-2.84zM5.5 7a1.5 1.5 0 1 1 0-3 1.5 1.5 0 0 1 0 3z",
            Icons.Search => "M15.5 14h-.79l-.28-.27A6.5 6.5 0 1 0 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0a4.5 4.5 0 1 1 0-9 4.5 4.5 0 0 1 0 9z",
            Icons.Unlock => "M12 17a2 2 0 1 0 0-4 2 2 0 0 0 0 4zm6-9h-1V6a5 5 0 0 0-9.9-1h2A3 3 0 0 1 15 6v2H6a2 2 0 0 0-2 2v10a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V10a2 2 0 0 0-2-2z",
            Icons.Upload => "M9 16h6v-6h4l-7-7-7 7h4v6zm-4 2h14v2H5v-2z",
            _ => ""
        };
    }
}
