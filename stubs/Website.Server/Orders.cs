// Part of the stand-in back end: the signed-in trade user's basket, priced from the catalogue and the account's discounts.
using Website.Shared;

namespace Website.Server;

public static class Orders
{
    public const decimal VatRate = 0.2m;

    public static void MapOrders(this WebApplication app)
    {
        app.MapGet("api/basket/add_to_basket", (Store store, HttpContext context, long item_id, int qty) =>
        {
            var user = store.ShopUser(context.User);
            if (!user.Roles.Intersect(new[] { "Admin", "TradeUser" }).Any())
                return Results.Forbid();
            var (product, variant) = store.FindVariant(item_id);
            if (product == null || qty < 1)
                return Results.BadRequest();
            lock (store)
            {
                var basket = store.Basket(user);
                var line = basket.BasketItems.FirstOrDefault(i => i.ItemId == item_id);
                if (line == null)
                {
                    line = new BasketItem { Id = basket.BasketItems.Select(i => i.Id).DefaultIfEmpty().Max() + 1, ItemId = item_id, UserId = user.Id };
                    basket.BasketItems.Add(line);
                }
                line.Qty += qty;
                Price(store, store.Account(user), line);
                return Results.Json(basket);
            }
        }).RequireAuthorization();
    }

    /// <summary>
    /// Fills a basket line from its variant: the offer price if there is one, else the trade price less the
    /// account's group discount or the largest quantity break the line reaches.
    /// </summary>
    public static void Price(Store store, AccountInfo account, BasketItem line)
    {
        var (product, variant) = store.FindVariant(line.ItemId);
        var options = string.Join(", ", new[] { variant.MatrixOption1, variant.MatrixOption2, variant.MatrixOption3 }.Where(o => o != null));
        line.ItemName = $"{product.Brand} {product.ModelName}" + (options == "" ? "" : $" - {options}");
        line.ItemCode = variant.Code;
        line.ImageFilename = variant.MainImage;
        line.Url = product.Url;
        line.ModelCodeSingle = product.ModelCode;
        line.Stock = variant.FreeStock;
        line.Eta = variant.Eta;
        line.VatRate = VatRate;
        if (variant.TradeOfferPrice > 0m)
        {
            line.UnitPrice = variant.TradeOfferPrice;
            line.Discount = 0m;
        }
        else
        {
            line.UnitPrice = variant.TradePrice;
            var group = store.ProductGroupDiscounts.FirstOrDefault(d => d.AccountNumber == account?.AccountNumber && d.ProductGroupID == product.ProductGroupID)?.Discount ?? 0m;
            var qtyBreak = store.QuantityBreakDiscounts.Where(d => d.AccountNumber == account?.AccountNumber && d.ProductGroupID == product.ProductGroupID && line.Qty >= d.QuantityBreak)
                .Select(d => d.Discount).DefaultIfEmpty().Max();
            line.Discount = Math.Max(group, qtyBreak);
        }
        line.DiscountedPrice = Math.Round(line.UnitPrice * (1m - line.Discount), 2);
    }
}
