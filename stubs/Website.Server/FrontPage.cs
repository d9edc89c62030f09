// Part of the stand-in back end: the front page, the navigation, the basket and the placeholder for every image.
using Website.Shared;

namespace Website.Server;

public static class FrontPage
{
    internal const string Placeholder = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"300\" viewBox=\"0 0 400 300\"><rect width=\"400\" height=\"300\" fill=\"#dcdcdc\"/></svg>";

    public static void MapFrontPage(this WebApplication app)
    {
        app.MapGet("api/front_page/get_carousel_items", (Store store)
            => store.Carousel.Where(c => c.Enabled).OrderBy(c => c.SortOrder));

        app.MapGet("api/front_page/get_page_data", (Store store) => store.FrontPage);

        app.MapGet("api/search/get_navigation", (Store store) => store.Navigation);

        app.MapGet("api/basket/get_basket", (Store store, HttpContext context)
            => store.Basket(store.ShopUser(context.User))).RequireAuthorization();

        app.MapGet("content/{**path}", () => Results.Text(Placeholder, "image/svg+xml"));
    }
}
