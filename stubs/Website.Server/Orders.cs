// Part of the stand-in back end: the signed-in trade user's basket, priced from the catalogue and the account's
// discounts; CSV import; checkout (addresses, postage, holidays, vouchers, billing address, order submission) and
// the classified kit builder's parts.
// The card payment page (card-payment/{code}) stands in for the payment provider: it sits on the other name of
// this machine (127.0.0.1 / localhost), as the provider sits on another site, and it never takes a payment: it
// sends the browser back to the shop's payment-failed page. Only a test marks a payment paid, in the Store.
using Website.Shared;

namespace Website.Server;

public static class Orders
{
    public const decimal VatRate = 0.2m;
    public const string CardDeclined = "4";

    public static void MapOrders(this WebApplication app)
    {
        var basket = app.MapGroup("api/basket").RequireAuthorization();

        basket.MapGet("add_to_basket", (Store store, HttpContext context, long item_id, int qty) =>
            Change(store, context, b =>
            {
                if (store.FindVariant(item_id).Product == null || qty < 1)
                    return false;
                Line(store, b, item_id).Qty += qty;
                return true;
            }));

        basket.MapPost("add_many_to_basket", (Store store, HttpContext context, List<CodeQtyPair> pairs) =>
            Change(store, context, b =>
            {
                var variants = pairs.Select(p => (store.FindVariant(p.Code).Variant, p.Qty)).ToList();
                if (variants.Any(v => v.Variant == null || v.Qty < 1))
                    return false;
                variants.ForEach(v => Line(store, b, v.Variant.ID).Qty += v.Qty);
                return true;
            }));

        basket.MapGet("remove_from_basket", (Store store, HttpContext context, long item_id, int qty) =>
            Change(store, context, b =>
            {
                var line = b.BasketItems.FirstOrDefault(i => i.ItemId == item_id);
                if (line != null && (line.Qty -= qty) < 1)
                    b.BasketItems.Remove(line);
                return true;
            }));

        basket.MapGet("delete_from_basket", (Store store, HttpContext context, long item_id) =>
            Change(store, context, b => { b.BasketItems.RemoveAll(i => i.ItemId == item_id); return true; }));

        // Sets the quantities of the listed items (both lists comma-separated, trailing commas allowed).
        basket.MapGet("update_basket_qty", (Store store, HttpContext context, string item_id_list, string qty_list) =>
            Change(store, context, b =>
            {
                var ids = (item_id_list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                var qtys = (qty_list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (ids.Length != qtys.Length)
                    return false;
                for (var n = 0; n < ids.Length; n++)
                {
                    if (!long.TryParse(ids[n], out var id) || !int.TryParse(qtys[n], out var qty) || qty < 1 || qty > 9999)
                        return false;
                    if (b.BasketItems.FirstOrDefault(i => i.ItemId == id) is { } line)
                        line.Qty = qty;
                }
                return true;
            }));

        // Drops lines whose item has left the catalogue and prices the rest afresh (stock, discounts, voucher).
        basket.MapGet("remove_invalid_items", (Store store, HttpContext context) =>
            Change(store, context, b => { b.BasketItems.RemoveAll(i => store.FindVariant(i.ItemId).Product == null || i.Qty < 1); return true; }));

        basket.MapGet("apply_voucher", (Store store, HttpContext context, string code) =>
            Change(store, context, b => { b.VoucherCode = string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToUpperInvariant(); return true; }));

        // Rows of code,qty; the first row is skipped when it holds headings. Unknown codes and bad quantities are not imported.
        basket.MapPost("upload_csv", async (Store store, HttpContext context, bool use_headers) =>
        {
            var form = await context.Request.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null)
                return Results.BadRequest();
            using var reader = new StreamReader(file.OpenReadStream());
            var rows = (await reader.ReadToEndAsync()).Split('\n').Select(r => r.Trim()).Where(r => r != "").Skip(use_headers ? 1 : 0).ToList();
            var results = new ImportCsvResults { ErrorText = rows.Count == 0 ? "The file has no rows to import." : null };
            Change(store, context, b =>
            {
                foreach (var row in rows)
                {
                    var cells = row.Split(',').Select(c => c.Trim().Trim('"')).ToArray();
                    var pair = new CodeQtyPair { Code = cells[0], Qty = cells.Length > 1 && int.TryParse(cells[1], out var qty) ? qty : 0 };
                    var variant = store.FindVariant(pair.Code).Variant;
                    if (variant == null || pair.Qty < 1)
                    {
                        results.NotImported.Add(pair);
                        continue;
                    }
                    Line(store, b, variant.ID).Qty += pair.Qty;
                    results.Imported.Add(pair);
                }
                return true;
            });
            return Results.Json(results);
        });

        basket.MapGet("get_billing_address", (Store store, HttpContext context) =>
        {
            var address = store.BillingAddresses.GetValueOrDefault(store.ShopUser(context.User).Id) ?? new BillingAddress();
            foreach (var property in typeof(BillingAddress).GetProperties())
                property.SetValue(address, property.GetValue(address) ?? "");
            return address;
        });

        basket.MapPost("update_billing_address", (Store store, HttpContext context, BillingAddress address) =>
        {
            store.BillingAddresses[store.ShopUser(context.User).Id] = address;
            return Results.Ok();
        });

        basket.MapGet("get_postage_charges", (Store store, HttpContext context, string location_id)
            => Location(store, context, location_id) == null ? Results.NotFound() : Results.Json(store.PostageCharges));

        basket.MapGet("get_holidays", (Store store, DateTime date) => store.Holidays.Where(h => h.Date >= date.Date).OrderBy(h => h.Date));

        basket.MapGet("submit_order", (Store store, HttpContext context, string del_addr_id, long postage_id, string po_num)
            => Submit(store, context, Location(store, context, del_addr_id), postage_id, po_num));

        basket.MapGet("get_order_details", (Store store, HttpContext context, string vendor_tx_code) =>
        {
            var account = store.Account(store.ShopUser(context.User));
            var order = store.WebOrders.FirstOrDefault(o => o.VendorTxCode != null && o.VendorTxCode == vendor_tx_code && o.IsAuthorized && o.AccountCode == account?.AccountNumber);
            return order == null ? Results.Text("null", "application/json") : Results.Json(new OrderDetails { Order = order, OrderLines = order.Lines });
        });

        var account = app.MapGroup("api/account").RequireAuthorization();

        account.MapGet("get_payments", (Store store, HttpContext context, string vendor_tx_code) =>
        {
            var account = store.Account(store.ShopUser(context.User));
            var payment = store.InvoicePayments.FirstOrDefault(p => p.VendorTxCode == vendor_tx_code && p.Paid && p.AccountCode == account?.AccountNumber);
            return payment == null ? Results.Text("null", "application/json")
                : Results.Json(new PaymentDetails { Payment = payment.Payment, PaymentAllocations = payment.PaymentAllocations, CustomerTransactions = payment.CustomerTransactions });
        });

        app.MapGet("api/classified_builder/get_items", (Store store) => store.ClassifiedItems.Select(i =>
        {
            var (product, variant) = store.FindVariant(i.Code);
            var stockItem = new StockItem
            {
                ID = variant.ID, Code = variant.Code, ModelName = $"{product.Brand} {product.ModelName}", Brand = product.Brand, Url = product.Url,
                MainImage = variant.MainImage, DealerCode = product.DealerCode, MatrixLabel1 = variant.MatrixLabel1, MatrixOption1 = variant.MatrixOption1,
                MatrixLabel2 = variant.MatrixLabel2, MatrixOption2 = variant.MatrixOption2, MatrixLabel3 = variant.MatrixLabel3, MatrixOption3 = variant.MatrixOption3,
                FreeStock = variant.FreeStock, TradePrice = variant.TradePrice, RetailPrice = variant.RetailPrice, ProductGroupID = product.ProductGroupID
            };
            return new ClassifiedBuilderItem { Id = i.Id, KitType = i.KitType, Stage = i.Stage, ItemType = i.ItemType, StockItem = stockItem };
        })).RequireAuthorization();

        app.MapGet("api/classified_builder/get_stage_names", (Store store) => store.ClassifiedStages).RequireAuthorization();

        app.MapGet("card-payment/{code}", (HttpRequest request, string code)
            => Results.Redirect($"{OtherOrigin(request)}/transaction-payment-failed/{CardDeclined}"));
    }

    /// <summary>Changes the signed-in trade user's basket, prices it and returns it; a change that fails answers 400.</summary>
    static IResult Change(Store store, HttpContext context, Func<BasketClient, bool> change)
    {
        var user = store.ShopUser(context.User);
        if (!user.Roles.Intersect(new[] { "Admin", "TradeUser" }).Any())
            return Results.Forbid();
        lock (store)
        {
            var basket = store.Basket(user);
            if (!change(basket))
                return Results.BadRequest();
            Price(store, store.Account(user), basket);
            return Results.Json(basket);
        }
    }

    static BasketItem Line(Store store, BasketClient basket, long itemId)
    {
        var line = basket.BasketItems.FirstOrDefault(i => i.ItemId == itemId);
        if (line == null)
        {
            line = new BasketItem { Id = basket.BasketItems.Select(i => i.Id).DefaultIfEmpty().Max() + 1, ItemId = itemId, UserId = basket.UserId };
            basket.BasketItems.Add(line);
        }
        return line;
    }

    /// <summary>
    /// Prices every line, then the voucher on what the lines in stock come to (back orders are invoiced later): its
    /// share comes off each in-stock line's discounted price, and VoucherDiscount is the total that takes off.
    /// </summary>
    public static void Price(Store store, AccountInfo account, BasketClient basket)
    {
        basket.BasketItems.ForEach(line => Price(store, account, line));
        var voucher = store.Vouchers.FirstOrDefault(v => v.Code == basket.VoucherCode);
        var total = InStockTotal(basket);
        var discount = voucher == null || total < voucher.MinSpend ? 0m
            : voucher.PercentOff > 0m ? Math.Round(total * voucher.PercentOff, 2) : Math.Min(voucher.ValueOff, total);
        if (discount > 0m)
            basket.BasketItems.Where(i => i.Stock > 0).ToList().ForEach(i => i.DiscountedPrice = Math.Round(i.DiscountedPrice * (1m - discount / total), 2));
        basket.VoucherDiscount = total - InStockTotal(basket);
    }

    static decimal InStockTotal(BasketClient basket) => basket.BasketItems.Sum(i => i.DiscountedPrice * Math.Clamp(i.Stock, 0, i.Qty));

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

    static CustomerLocation Location(Store store, HttpContext context, string id)
        => store.Locations.GetValueOrDefault(store.ShopUser(context.User).SageAccount ?? "")?.FirstOrDefault(l => l.Id == id);

    /// <summary>
    /// Turns the basket into a web order of what is in stock (taking it from stock) and back orders of the rest,
    /// then empties the basket. A proforma account's order waits for its card payment.
    /// </summary>
    static SubmitOrderResults Submit(Store store, HttpContext context, CustomerLocation location, long postageId, string poNum)
    {
        var user = store.ShopUser(context.User);
        var account = store.Account(user);
        lock (store)
        {
            var basket = store.Basket(user);
            Price(store, account, basket);
            var inStock = basket.BasketItems.Where(i => i.Stock > 0).Select(i => (Line: i, Qty: Math.Min(i.Qty, i.Stock))).ToList();
            var backOrdered = basket.BasketItems.Where(i => i.Qty > i.Stock).Select(i => (Line: i, Qty: i.Qty - Math.Max(i.Stock, 0))).ToList();
            var postage = store.PostageCharges.FirstOrDefault(p => p.Id == postageId);
            var vat = account.CountryCode2 == "GB" ? VatRate : 0m;
            var net = inStock.Sum(i => i.Line.DiscountedPrice * i.Qty) + (postage?.Price ?? 0m);
            var tax = Math.Round(net * vat, 2);

            var error = basket.BasketItems.Count == 0 ? "Your basket is empty."
                : account.IsOnHold ? $"Account {account.AccountNumber} is on hold. Please contact our accounts team."
                : location == null ? "The delivery address was not found."
                : inStock.Count > 0 && postage == null ? "The delivery service was not found."
                : !account.IsProforma && account.CreditLimit > 0m && account.Balance + net + tax > account.CreditLimit ? "This order would take your account over its credit limit."
                : null;
            if (error != null)
                return new SubmitOrderResults { Result = SubmitPaymentResult.Failed, ErrorMesssage = error };

            var results = new SubmitOrderResults { Result = SubmitPaymentResult.Ok };
            if (inStock.Count > 0)
            {
                var order = new AccountWebOrder
                {
                    Id = ++store.LastOrderNumber, AccountCode = account.AccountNumber, Date = DateTime.Now, CustomerOrderNumber = poNum,
                    TotalNetValue = net, TotalTaxValue = tax, TotalGrossValue = net + tax,
                    DeliveryName = location.Name, DeliveryAddr1 = location.Addr1, DeliveryAddr2 = location.Addr2, DeliveryAddr3 = location.Addr3,
                    DeliveryAddr4 = location.Addr4, DeliveryPostCode = location.PostCode, IsAuthorized = !account.IsProforma,
                    VendorTxCode = account.IsProforma ? $"CYR-{store.LastOrderNumber}-{Guid.NewGuid():N}" : null,
                    Lines = inStock.Select(i => new WebOrderLine
                    {
                        ItemCode = i.Line.ItemCode, ItemDescription = i.Line.ItemName, Qty = i.Qty, Price = i.Line.UnitPrice,
                        DiscountValue = i.Line.UnitPrice - i.Line.DiscountedPrice, TaxValue = Math.Round(i.Line.DiscountedPrice * i.Qty * vat, 2),
                        TotalValue = i.Line.DiscountedPrice * i.Qty
                    }).ToList()
                };
                store.WebOrders.Add(order);
                inStock.ForEach(i => store.FindVariant(i.Line.ItemId).Variant.FreeStock -= i.Qty);
                results.OrderNumber = order.Id;
                if (account.IsProforma)
                {
                    results.Result = SubmitPaymentResult.Redirect;
                    results.NextUrl = $"{OtherOrigin(context.Request)}/card-payment/{order.VendorTxCode}";
                }
            }
            if (backOrdered.Count > 0)
            {
                results.BackOrderNumber = ++store.LastOrderNumber;
                store.BackOrders.AddRange(backOrdered.Select(i => new AccountBackOrder
                {
                    AccountCode = account.AccountNumber, OrderNumber = results.BackOrderNumber.ToString(), CustomerRef = poNum,
                    ItemCode = i.Line.ItemCode, ItemName = i.Line.ItemName, Brand = store.FindVariant(i.Line.ItemId).Product.Brand
                }));
            }
            basket.BasketItems.Clear();
            basket.VoucherCode = null;
            basket.VoucherDiscount = 0m;
            return results;
        }
    }

    /// <summary>This server under its other name (127.0.0.1 and localhost), the payment provider's "other site".</summary>
    static string OtherOrigin(HttpRequest request)
        => $"{request.Scheme}://{(request.Host.Host == "localhost" ? "127.0.0.1" : "localhost")}{(request.Host.Port is { } port ? ":" + port : "")}";
}
