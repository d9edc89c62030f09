/*
 * Shows the basket icon with a count badge. On initialisation it subscribes to
 * SessionData.BasketChanged and, for a signed-in user, loads the basket from the server into the
 * shared session. Each change event triggers a re-render. Dispose unsubscribes, so the session no
 * longer holds the component. A click invokes RequestShowBasket.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared
{
    /// <summary>The toolbar's basket icon with the number of items; a click asks the toolbar to show <see cref="BasketView"/>.</summary>
    public class BasketIcon : ComponentBase, IDisposable
    {
        [Parameter] public EventCallback RequestShowBasket { get; set; }
        [Parameter] public EventCallback RequestHideBasket { get; set; }

        [Inject] SessionData session { get; set; }
        [Inject] HttpClient http { get; set; }
        [Inject] AuthenticationStateProvider asp { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Subscribes before the awaits, so a change raised while the basket is loading still
            // re-renders the icon.
            session.BasketChanged += OnBasketChanged;
            var user = (await asp.GetAuthenticationStateAsync()).User;
            if (user.Identity?.IsAuthenticated == true)
            {
                // Writing session.Basket here does not re-render by itself; the render that
                // follows OnInitializedAsync shows the loaded count.
                session.Basket = await http.GetFromJsonAsync<BasketClient>("api/basket/get_basket");
            }
        }

        /// <summary>
        /// InvokeAsync moves the re-render onto the renderer's context, since the event may be
        /// raised from another component or task.
        /// </summary>
        private void OnBasketChanged(object sender, EventArgs e) => InvokeAsync(StateHasChanged);

        private Task Show() => RequestShowBasket.InvokeAsync();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Counts units, not lines: items with Qty 2 and 3 give 5. A null basket or item list
            // gives 0, which hides the badge.
            int count = session.Basket?.BasketItems?.Sum(i => i.Qty) ?? 0;
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "basket-icon hover-pointer");
            builder.OpenComponent<Icon>(2);
            builder.AddAttribute(3, "Name", Icons.Basket);
            builder.AddAttribute(4, "Fill", "var(--dark-grey)");
            builder.AddAttribute(5, "Label", "Basket");
            builder.AddAttribute(6, "Focusable", true);
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Show));
            builder.CloseComponent();
            if (count > 0)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "basket-count");
                builder.AddContent(10, count);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        public void Dispose() => session.BasketChanged -= OnBasketChanged;
    }
}
