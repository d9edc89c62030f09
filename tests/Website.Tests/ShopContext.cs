using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Website.Client;
using Website.Server;
using Website.Shared;

namespace Website.Tests;

/// <summary>The shop's screens: helpers to fill a user's basket in the stub and to act once a page has settled.</summary>
public abstract class ShopContext : ClientContext
{
    protected ShopUser User(string id) => Data.Users.First(u => u.Id == id);

    protected BasketClient Basket(string userId) => Data.Basket(User(userId));

    /// <summary>Puts lines (variant id, quantity) in the user's basket in the stub, priced as the stub prices them.</summary>
    protected void Fill(string userId, params (long Id, int Qty)[] lines)
    {
        var basket = Basket(userId);
        foreach (var (id, qty) in lines)
            basket.BasketItems.Add(new BasketItem { Id = basket.BasketItems.Count + 1, ItemId = id, Qty = qty, UserId = userId });
        // Pricing runs after every line is added, so the whole basket is priced together.
        Orders.Price(Data, Data.Account(User(userId)), basket);
    }

    /// <summary>Ends the stub's cookie session, as a sign-out elsewhere or an expired session does.</summary>
    protected Task EndSession() => Services.GetRequiredService<HttpClient>().GetAsync("connect/endsession");

    protected string[] Lines(string userId) => Basket(userId).BasketItems.Select(i => $"{i.ItemCode} x{i.Qty}").ToArray();

    /// <summary>Waits until the page of type T has stopped rendering as its replies arrive.</summary>
    protected static IRenderedComponent<App> Settle<T>(IRenderedComponent<App> app) where T : IComponent
    {
        var page = app.FindComponent<T>();
        // Starts at -1 so there is at least one 300 ms wait. The page counts as settled when it
        // did not render during a wait, and a page that never stops rendering keeps this looping.
        for (var count = -1; count != page.RenderCount; Thread.Sleep(300))
            count = page.RenderCount;
        return app;
    }

    /// <summary>Acts on the page once the element is there and the page has stopped re-rendering under it.</summary>
    protected static void Act(Action action)
    {
        // Retry lets the exception through after 50 tries, about 5 seconds.
        for (var n = 0; ; n++)
            try { action(); return; }
            catch (Exception e) when (Retry(e, n)) { Thread.Sleep(100); }
    }

    /// <summary>
    /// As Act, awaiting the event, so that a handler the page rendered away since the element was found comes back
    /// here and the event is sent again to a fresh element.
    /// </summary>
    protected static async Task Act(Func<Task> action)
    {
        for (var n = 0; ; n++)
            try { await action(); return; }
            catch (Exception e) when (Retry(e, n)) { await Task.Delay(100); }
    }

    /// <summary>What Act tries again, up to 50 times: the element is not there yet, or the page rendered it away.</summary>
    static bool Retry(Exception e, int n)
        => n < 50 && e is Bunit.Rendering.UnknownEventHandlerIdException or InvalidOperationException or ElementNotFoundException;

    protected static IElement Button(IRenderedComponent<App> app, string text)
        => app.FindAll("button").First(b => b.TextContent.Trim() == text);
}
