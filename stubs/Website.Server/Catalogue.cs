// Part of the stand-in back end: search and facets, the product page, brand pages, the trade account's
// prices, the dealer map and the data files, worked out from the seeded catalogue.
using Website.Shared;
using Website.Shared.Facets;
using Website.Shared.Util;

namespace Website.Server;

public static class Catalogue
{
    public static void MapCatalogue(this WebApplication app)
    {
        app.MapGet("api/search/get_facets", (Store store) => store.Facets);
        app.MapGet("api/search/get_facet_option_names", (Store store) => store.FacetOptionNames);
        app.MapGet("api/search/get_facet_option_values", (Store store) => store.FacetOptionValues);

        app.MapGet("api/search", (Store store, string search_text, string title) => Search(store, search_text ?? "", title));

        app.MapGet("api/product", (Store store, string url)
            => store.Products.Where(p => p.Url == url).SelectMany(p => p.Variants.Select(v => store.Variant(p, v))));

        app.MapGet("api/product/get_images", (Store store, long stock_item_id) =>
        {
            var (product, variant) = store.FindVariant(stock_item_id);
            if (product == null)
                return Results.NotFound();
            var files = new[] { variant.MainImage }.Concat(product.Images).Where(f => f != null);
            return Results.Json(files.Select(f => new StockItemImage { ImageFile = f }));
        });

        app.MapGet("api/product/get_description", (Store store, long stock_item_id) =>
        {
            var (product, variant) = store.FindVariant(stock_item_id);
            if (product == null)
                return Results.NotFound();
            var options = new[] { (variant.MatrixLabel1, variant.MatrixOption1), (variant.MatrixLabel2, variant.MatrixOption2), (variant.MatrixLabel3, variant.MatrixOption3) }
                .Where(o => o.Item1 != null)
                .Select(o => $"<li>{o.Item1}: {o.Item2}</li>");
            return Results.Text($"<p>{product.Description}</p><ul><li>Code: {variant.Code}</li>{string.Concat(options)}</ul>", "text/html");
        });

        app.MapGet("api/product/get_bought_together", (Store store, string url)
            => store.Products.Where(p => p.Url == url).SelectMany(p => p.BoughtWith)
                .Select(u => store.Products.FirstOrDefault(p => p.Url == u)).Where(p => p != null).Select(p => Result(store, p)));

        app.MapGet("api/product/get_also_in_range", (Store store, string url) =>
        {
            var product = store.Products.FirstOrDefault(p => p.Url == url);
            return store.Products.Where(p => product != null && p != product && p.Brand == product.Brand && p.CatFacetID == product.CatFacetID)
                .Select(p => Result(store, p));
        });

        app.MapGet("api/brand_page", (Store store, string brand) =>
        {
            var products = BrandProducts(store, brand).ToList();
            var name = products.FirstOrDefault()?.Brand ?? brand;
            var links = new List<BrandPageLinkData>();
            foreach (var (type, ids) in new[] { (0, products.Select(p => p.DeptFacetID)), (1, products.Select(p => p.CatFacetID)), (2, products.Select(p => p.DisciplineFacetID)) })
            {
                links.AddRange(store.Facets.Where(f => ids.Contains(f.Id)).OrderBy(f => f.Name)
                    .Select(f => new BrandPageLinkData { Brand = name, FacetName = f.Name, FacetType = type }));
            }
            return new BrandPagePackage
            {
                BrandInfo = new BrandInfo { Brand = name, ItemCount = products.Count },
                BrandPageInfo = store.BrandPages.FirstOrDefault(b => string.Equals(b.Brand, brand, StringComparison.OrdinalIgnoreCase)),
                BrandPageLinkData = links
            };
        });

        app.MapGet("api/brand_page/get_latest", (Store store, string brand)
            => BrandProducts(store, brand).OrderByDescending(p => p.Added).Take(10).Select(p => Result(store, p)));

        app.MapGet("api/brand_page/get_deals", (Store store, string brand)
            => BrandProducts(store, brand).Where(p => p.Variants.Any(v => v.TradeOfferPrice > 0m))
                .OrderByDescending(p => p.Variants.Where(v => v.TradeOfferPrice > 0m).Max(v => 1m - v.TradeOfferPrice / v.TradePrice))
                .Take(10).Select(p => Result(store, p)));

        app.MapGet("api/brand_page/get_popular", (Store store, string brand)
            => BrandProducts(store, brand).OrderByDescending(p => p.Sold).Take(10).Select(p => Result(store, p)));

        app.MapGet("api/account/get_product_group_discount", (Store store, HttpContext context, long product_group_id) =>
        {
            var account = store.Account(store.ShopUser(context.User));
            var discount = store.ProductGroupDiscounts.FirstOrDefault(d => d.AccountNumber == account?.AccountNumber && d.ProductGroupID == product_group_id);
            return discount == null ? Results.NotFound() : Results.Json(new ProductGroupDiscount { Discount = discount.Discount });
        }).RequireAuthorization();

        app.MapGet("api/account/get_quantity_break_discounts", (Store store, HttpContext context, long product_group_id) =>
        {
            var account = store.Account(store.ShopUser(context.User));
            return store.QuantityBreakDiscounts.Where(d => d.AccountNumber == account?.AccountNumber && d.ProductGroupID == product_group_id)
                .OrderBy(d => d.QuantityBreak).Select(d => new QuantityBreakDiscount { QuantityBreak = d.QuantityBreak, Discount = d.Discount });
        }).RequireAuthorization();

        app.MapGet("api/account/get_data_file_info", (Store store, HttpContext context)
            => store.ShopUser(context.User).Roles.Intersect(new[] { "Admin", "TradeUser" }).Any() ? Results.Json(store.DataFiles) : Results.Forbid())
            .RequireAuthorization();

        app.MapGet("api/dealer_map", (Store store) => store.Dealers);
        app.MapGet("api/dealer_map/dealer_codes", (Store store) => store.DealerCodes);
    }

    /// <summary>
    /// The products every search term is found in (brand, name, codes, facet and option names); a brand page's
    /// "{brand}-{facet}" slug gives that brand's products in that facet.
    /// </summary>
    static SearchResults Search(Store store, string text, string title)
    {
        foreach (var product in store.Products)
        {
            foreach (var facet in store.Facets.Where(f => f.Id == product.DeptFacetID || f.Id == product.CatFacetID || f.Id == product.DisciplineFacetID))
            {
                if (text == ItemUrl.Sanitize(product.Brand.ReplaceAmpersand().ToLower()) + "-" + ItemUrl.Sanitize(facet.Name.ReplaceAmpersand().ToLower()))
                {
                    var items = store.Products.Where(p => p.Brand == product.Brand && new[] { p.DeptFacetID, p.CatFacetID, p.DisciplineFacetID }.Contains(facet.Id));
                    return new SearchResults { Title = $"{product.Brand} {facet.Name}", Items = items.Select(p => Result(store, p)).ToList() };
                }
            }
        }

        var terms = SearchHelper.GetTerms(text.Replace('-', ' '));
        var hits = store.Products.Where(p => SearchHelper.SearchHit(terms, Words(store, p)));
        return new SearchResults
        {
            Title = string.IsNullOrEmpty(title) ? $"Search Results for \"{string.Join(' ', terms)}\"" : title,
            Items = hits.Select(p => Result(store, p)).ToList()
        };
    }

    static List<string> Words(Store store, CatalogueProduct p)
    {
        var words = new List<string> { p.Brand, p.ModelName, p.ModelCode };
        words.AddRange(p.Variants.Select(v => v.Code));
        words.AddRange(store.Facets.Where(f => f.Id == p.DeptFacetID || f.Id == p.CatFacetID || f.Id == p.DisciplineFacetID).Select(f => f.Name));
        words.AddRange(store.FacetOptionValues.Where(v => p.OptionValueIDs.Contains(v.Id)).Select(v => v.Name));
        return words;
    }

    static IEnumerable<CatalogueProduct> BrandProducts(Store store, string brand)
        => store.Products.Where(p => string.Equals(p.Brand, brand, StringComparison.OrdinalIgnoreCase));

    /// <summary>A product as search results and highlight rows list it.</summary>
    public static StockItemSR Result(Store store, CatalogueProduct p)
    {
        var offers = p.Variants.Where(v => v.TradeOfferPrice > 0m).Select(v => v.TradeOfferPrice).ToList();
        int Options(string label)
        {
            var n = new[] { p.MatrixLabel1, p.MatrixLabel2, p.MatrixLabel3 }.ToList().FindIndex(l => l != null && l.ToLower().Contains(label));
            return n < 0 ? 0 : p.Variants.Select(v => new[] { v.MatrixOption1, v.MatrixOption2, v.MatrixOption3 }[n]).Distinct().Count();
        }
        var sr = new StockItemSR
        {
            ModelName = p.ModelName,
            Brand = p.Brand,
            Url = p.Url,
            MainImage = p.Variants.FirstOrDefault()?.MainImage,
            DealerCode = p.DealerCode,
            AnySkuHasStock = p.Variants.Any(v => v.FreeStock > 0),
            AnySkuHasOffer = offers.Count > 0,
            MinTradeOffer = offers.Count > 0 ? offers.Min() : null,
            RetailPrice = p.Variants.Min(v => v.RetailPrice),
            TradePrice = p.Variants.Min(v => v.TradePrice),
            ColoursAvailable = Math.Max(Options("colour"), Options("color")),
            SizesAvailable = Options("size"),
            FlavoursAvailable = Options("flavour"),
            NumSkus = p.Variants.Count,
            DisciplineFacetID = p.DisciplineFacetID,
            DeptFacetID = p.DeptFacetID,
            CatFacetID = p.CatFacetID
        };
        var dept = OptionValues(store, p, p.DeptFacetID);
        var cat = OptionValues(store, p, p.CatFacetID);
        (sr.DeptFacetOptionName0ID, sr.DeptFacetOptionValue0ID) = dept.ElementAtOrDefault(0);
        (sr.DeptFacetOptionName1ID, sr.DeptFacetOptionValue1ID) = dept.ElementAtOrDefault(1);
        (sr.DeptFacetOptionName2ID, sr.DeptFacetOptionValue2ID) = dept.ElementAtOrDefault(2);
        (sr.CatFacetOptionName0ID, sr.CatFacetOptionValue0ID) = cat.ElementAtOrDefault(0);
        (sr.CatFacetOptionName1ID, sr.CatFacetOptionValue1ID) = cat.ElementAtOrDefault(1);
        (sr.CatFacetOptionName2ID, sr.CatFacetOptionValue2ID) = cat.ElementAtOrDefault(2);
        return sr;
    }

    /// <summary>The product's (option name, option value) pairs under one facet.</summary>
    static List<(long?, long?)> OptionValues(Store store, CatalogueProduct p, long? facetId)
        => store.FacetOptionValues.Where(v => p.OptionValueIDs.Contains(v.Id))
            .Join(store.FacetOptionNames.Where(n => n.FacetParentId == facetId), v => v.FacetOptionNameId, n => n.Id, (v, n) => ((long?)n.Id, (long?)v.Id))
            .ToList();
}
