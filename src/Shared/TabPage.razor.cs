/*
 * Registers itself with the enclosing TabControl, which it receives as a cascading value, when it
 * is initialised. It renders its ChildContent only while that control's activePage is this page.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace Website.Client.Shared
{
    public class TabPage : ComponentBase
    {
        [CascadingParameter]
        private TabControl Parent { get; set; }

        [Parameter]
        public string Header { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void OnInitialized()
        {
            // With no cascading TabControl the page throws during initialisation, so it must sit
            // inside one.
            if (Parent == null)
            {
                throw new ArgumentNullException(nameof(Parent), "TabPage can only be a child of a TabControl");
            }

            Parent.AddPage(this);
            base.OnInitialized();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Parent.activePage == this)
            {
                __builder.AddContent(0, ChildContent);
            }
        }
    }
}
