/*
 * Renders a 100px-wide button inside a wrapper div. When IsBusy is false, the button shows Text
 * and forwards clicks to the Click callback. When IsBusy is true, it shows an animated ellipsis
 * and has no click handler. The parent owns IsBusy and switches it to choose between the two
 * views.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Website.Client.Shared
{
    public class BusyButton : ComponentBase
    {
        [Parameter]
        public string Text { get; set; }

        [Parameter]
        public bool IsBusy { get; set; }

        [Parameter]
        public EventCallback Click { get; set; }

        [Parameter]
        public string ButtonStyle { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");

            // The busy branch uses sequence numbers 6 to 9 rather than reusing 1 to 5, so the
            // renderer treats the two buttons as different elements. Because it adds no onclick
            // attribute, a click while busy reaches no handler.
            if (!IsBusy)
            {
                builder.OpenElement(1, "button");
                builder.AddAttribute(2, "class", ButtonStyle);
                builder.AddAttribute(3, "style", "width: 100px");
                // The mouse event arguments are discarded, and the parent's Click callback is
                // invoked with this component as its argument.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { Click.InvokeAsync(this); }));
                builder.AddContent(5, Text);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "class", ButtonStyle);
                builder.AddAttribute(8, "style", "width: 100px");
                builder.AddMarkupContent(9, "<div class=\"lds-ellipsis-update\"><div></div><div></div><div></div><div></div></div>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
