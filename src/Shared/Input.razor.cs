/*
 * Renders a labelled input with an error message beside the label, and gives each instance a
 * generated id that links the label, the input and a JavaScript focus call. A click anywhere in
 * the wrapper moves focus to the input. Input, change and keyup events go to the parent through
 * callbacks, and typed text is kept in Value so that a re-render shows it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Website.Client.Shared
{
    public class Input : ComponentBase
    {
        /// <summary>
        /// Every element gets this as a bare attribute with no value, so that styles scoped to this
        /// component match.
        /// </summary>
        private const string CssScope = "b-2v8rfwxpax";

        [Inject] private IJSRuntime? js { get; set; }

        /// <summary>
        /// This is not a parameter, so each instance gets its own GUID string; the label's for, the
        /// input's id and FocusInput all depend on it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        [Parameter] public string? Name { get; set; }
        [Parameter] public string? Type { get; set; }
        [Parameter] public string? Value { get; set; }
        [Parameter] public string? Error { get; set; }
        [Parameter] public EventCallback<string?> OnInput { get; set; }
        [Parameter] public EventCallback<string?> OnChange { get; set; }
        [Parameter] public EventCallback<KeyboardEventArgs> OnKeyUp { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            // A click on the label, the error span or any padding inside the wrapper focuses the
            // input through FocusInput.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FocusInput));
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "label-container");
            builder.AddAttribute(6, CssScope);
            builder.OpenElement(7, "label");
            builder.AddAttribute(8, "for", Id);
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, Name);
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, CssScope);
            builder.AddContent(14, Error);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(15, " ");
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "type", Type);
            builder.AddAttribute(18, "value", Value);
            builder.AddAttribute(19, "id", Id);
            builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, FireOnInput));
            builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FireOnChange));
            builder.AddAttribute(22, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OnKeyUp.InvokeAsync(e)));
            builder.AddAttribute(23, CssScope);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Calls a JavaScript function named focusElement on the page with this instance's Id.
        /// </summary>
        public void FocusInput() => js!.InvokeVoidAsync("focusElement", Id);

        private void FireOnInput(ChangeEventArgs e)
        {
            // Keeps the typed text so that the next render writes it back into value rather than
            // the last parameter value; an event value that is not a string becomes null.
            Value = e.Value as string;
            OnInput.InvokeAsync(Value);
        }

        private void FireOnChange(ChangeEventArgs e)
        {
            // Unlike FireOnInput, this leaves Value unchanged and only passes the committed text
            // to the parent.
            OnChange.InvokeAsync(e.Value as string);
        }
    }
}
