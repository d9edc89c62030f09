// The type-inference helper the Razor compiler writes beside Search for its generic VirtualizeRows component.
namespace __Blazor.Website.Client.Pages.Search
{
    #line hidden
    internal static class TypeInference
    {
        /// <summary>
        /// TItem is inferred from the Items collection and the child fragment, so the call site
        /// never names it. Each argument gets its own sequence number.
        /// </summary>
        public static void CreateVirtualizeRows_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.ICollection<TItem> __arg0, int __seq1, global::System.Int32 __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg2)
        {
        // The sequence numbers come from the caller, which keeps them stable across renders.
        __builder.OpenComponent<global::Website.Client.Shared.VirtualizeRows<TItem>>(seq);
        __builder.AddAttribute(__seq0, "Items", __arg0);
        __builder.AddAttribute(__seq1, "ItemsPerRow", __arg1);
        __builder.AddAttribute(__seq2, "ChildContent", __arg2);
        __builder.CloseComponent();
        }
    }
}
