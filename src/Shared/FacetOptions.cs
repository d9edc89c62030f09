/*
 * Renders one filter option as a label wrapping a checkbox. It changes the IFilterOption it was
 * given in place before notifying the parent, so the parent sees the new state on the same object
 * it passed in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Shared.Facets;

namespace Website.Client.Shared
{
    /// <summary>
    /// One checkbox and label of the search filter. A click flips <see cref="IFilterOption.IsChecked"/> and then
    /// calls back; an option whose IsChecked is null is disabled.
    /// </summary>
    public class FacetOptions : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to the label and the input so that CSS rules scoped by this
        /// attribute apply.
        /// </summary>
        private const string ScopeId = "b-z6z38v55xv";

        [Parameter] public IFilterOption IFilterOption { get; set; }
        [Parameter] public string LabelStyle { get; set; } = "filter-label";
        [Parameter] public string LabelStyleDisabled { get; set; } = "filter-label-disabled";
        [Parameter] public EventCallback<IFilterOption> OnClickCallback { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var disabled = IFilterOption.IsChecked == null;
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", disabled ? LabelStyleDisabled : LabelStyle);
            builder.AddAttribute(2, ScopeId);
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "checkbox");
            // Only true renders as checked; both null and false render unchecked.
            builder.AddAttribute(5, "checked", IFilterOption.IsChecked == true);
            builder.AddAttribute(6, "disabled", disabled);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Click));
            builder.AddAttribute(8, ScopeId);
            builder.CloseElement();
            builder.AddContent(9, IFilterOption.Name);
            builder.CloseElement();
        }

        private async Task Click()
        {
            // Ignores a change event on a disabled option and leaves its null state untouched.
            if (IFilterOption.IsChecked == null) return;
            // On a bool?, ! turns true into false and false into true; null would stay null, which
            // the guard above already excludes.
            IFilterOption.IsChecked = !IFilterOption.IsChecked;
            await OnClickCallback.InvokeAsync(IFilterOption);
        }
    }
}
