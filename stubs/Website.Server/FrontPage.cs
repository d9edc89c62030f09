// Part of the stand-in back end: the front page, the navigation, the basket, uploaded brand images and the placeholder for every other image.
using Microsoft.AspNetCore.StaticFiles;
using Website.Shared;

namespace Website.Server;

public static class FrontPage
{
    static readonly FileExtensionContentTypeProvider ContentTypes = new();

    internal const string Placeholder = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"300\" viewBox=\"0 0 400 300\"><rect width=\"400\" height=\"300\" fill=\"#dcdcdc\"/></svg>";

    public static void MapFrontPage(this WebApplication app)
    {
        app.MapGet("api/front_page/get_carousel_items", (Store store)
            => store.Carousel.Where(c => c.Enabled).OrderBy(c => c.SortOrder));

        app.MapGet("api/front_page/get_page_data", (Store store) => store.FrontPage);

        app.MapGet("api/search/get_navigation", (Store store) => store.Navigation);

        app.MapGet("api/basket/get_basket", (Store store, HttpContext context)
            => store.Basket(store.ShopUser(context.User))).RequireAuthorization();

        // An uploaded brand image answers by its file name, in whatever folder; any other path gets the placeholder.
        app.MapGet("content/{**path}", (Store store, string path)
            => store.BrandImages.TryGetValue(Path.GetFileName(path), out var image)
                ? Results.File(image, ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream")
                : Results.Text(Placeholder, "image/svg+xml"));
    }
}
