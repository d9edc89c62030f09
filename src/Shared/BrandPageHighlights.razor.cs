/*
 * Fetches a list of stock items from the URL in ApiCall and shows them as ItemCards under a
 * heading, with a Loader until a non-empty list is present. OnInitialized takes the HttpClient
 * from PublicHttp. OnParametersSetAsync then uses it for the fetch and reads the user's roles. The
 * Admin or TradeUser check goes to every card as Authorized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared;

public class BrandPageHighlights : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = null!;

    [Parameter]
    public string ApiCall { get; set; } = null!;

    public List<StockItemSR> Items { get; set; } = null!;

    const string ScopeId = "b-dc4crnothd";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null list (no ApiCall, or not yet loaded) and an empty result both fall through to the
        // Loader.
        if (Items != null && Items.Count() > 0)
        {
            builder.OpenElement(0, "h2");
            builder.AddAttribute(1, ScopeId);
            builder.AddContent(2, Title);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");
            builder.AddAttribute(6, ScopeId);
            foreach (var item in Items)
            {
                builder.OpenComponent<ItemCard>(7);
                builder.AddAttribute(8, "StockItem", item);
                builder.AddAttribute(9, "WidthPc", 100f);
                builder.AddAttribute(10, "Authorized", authorized);
                builder.AddAttribute(11, "IndicateNoStock", false);
                builder.CloseComponent();
            }
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<Loader>(12);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        http = pubHttp.Client;
    }
    protected override async Task OnParametersSetAsync()
    {
        // With an empty ApiCall no request is made, so Items keeps its previous value.
        if (!String.IsNullOrEmpty(ApiCall))
        {
            Items = await http.GetFromJsonAsync<List<StockItemSR>>(ApiCall);
        }

        var state = await asp.GetAuthenticationStateAsync();

        authorized = state.User.IsInRole("Admin") || state.User.IsInRole("TradeUser");
    }


    [Inject]
    AuthenticationStateProvider asp { get; set; } = null!;
    bool authorized = false;

    [Inject]
    PublicHttp pubHttp { get; set; } = null!;
    HttpClient http = null!;

}
