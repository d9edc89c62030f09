// Part of the stand-in back end: the signed-in user's account status, delivery addresses, orders and back orders.
using MiniExcel = MiniExcelLibs.MiniExcel;
using Website.Shared;
using Website.Shared.Orders;

namespace Website.Server;

public static class Account
{
    public static void MapAccount(this WebApplication app)
    {
        var api = app.MapGroup("api").RequireAuthorization();

        api.MapGet("account/get_account_info", (Store store, HttpContext context)
            => store.Accounts.FirstOrDefault(a => a.AccountNumber == Code(store, context)) ?? new AccountInfo { AccountId = -1 });

        api.MapGet("account/get_customer_locations", (Store store, HttpContext context, string account_code)
            => account_code == Code(store, context) ? store.Locations.GetValueOrDefault(account_code, new()) : new());

        api.MapGet("account/get_default_address", (Store store, HttpContext context)
            => store.DefaultAddresses.TryGetValue(store.ShopUser(context.User).Id, out var id) ? Results.Text(id) : Results.NotFound());

        api.MapGet("account/set_default_address", (Store store, HttpContext context, string address_id) =>
        {
            var user = store.ShopUser(context.User);
            if (!store.Locations.GetValueOrDefault(user.SageAccount, new()).Any(l => l.Id == address_id))
                return Results.NotFound();
            lock (store)
                store.DefaultAddresses[user.Id] = address_id;
            return Results.Text(address_id);
        });

        api.MapGet("account/get_address_change_email_text", (Store store) => store.AddressChangeEmail);

        api.MapGet("account/get_web_orders", (Store store, HttpContext context)
            => store.WebOrders.Where(o => o.AccountCode == Code(store, context)).OrderByDescending(o => o.Date).Cast<WebOrder>().ToList());

        api.MapGet("account/get_web_order", (Store store, HttpContext context, long web_order_id)
            => WebOrder(store, context, web_order_id) is { } order ? Results.Json<WebOrder>(order) : Results.Text("null", "application/json"));

        api.MapGet("account/get_web_order_lines", (Store store, HttpContext context, long web_order_id)
            => WebOrder(store, context, web_order_id)?.Lines ?? new());

        api.MapGet("account/get_orders", (Store store, HttpContext context, string account_code)
            => store.SalesOrders.Where(o => o.AccountCode == account_code && account_code == Code(store, context))
                .OrderByDescending(o => o.DocumentDate).Cast<Order>().ToList());

        api.MapGet("account/get_order", (Store store, HttpContext context, long order_id)
            => Results.Json<Order>(SalesOrder(store, context, order_id) ?? new Order { OrderId = -1 }));

        api.MapGet("account/get_order_lines", (Store store, HttpContext context, long order_id)
            => SalesOrder(store, context, order_id)?.Lines ?? new());

        // Back orders are for the roles that order: Admin and TradeUser.
        var backOrders = api.MapGroup("backorder").AddEndpointFilter((filter, next) =>
        {
            var roles = filter.HttpContext.RequestServices.GetRequiredService<Store>().ShopUser(filter.HttpContext.User)?.Roles ?? new();
            return roles.Contains("Admin") || roles.Contains("TradeUser") ? next(filter) : ValueTask.FromResult<object>(Results.StatusCode(403));
        });

        backOrders.MapGet("get_backorders", (Store store, HttpContext context)
            => BackOrders(store, context).Cast<BackOrder>().ToList());

        // The back orders as an Excel workbook, one row each.
        backOrders.MapGet("download", (Store store, HttpContext context) =>
        {
            var rows = BackOrders(store, context).Select(b => new Dictionary<string, object>
            {
                ["Order Number"] = b.OrderNumber,
                ["Customer Ref"] = b.CustomerRef,
                ["Item Code"] = b.ItemCode,
                ["Item Name"] = b.ItemName,
                ["Brand"] = b.Brand,
                ["Allocated"] = b.Allocated
            }).ToList();
            var stream = new MemoryStream();
            MiniExcel.SaveAs(stream, rows);
            return Results.File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "backorders.xlsx");
        });
    }

    private static string Code(Store store, HttpContext context) => store.ShopUser(context.User)?.SageAccount;

    private static AccountWebOrder WebOrder(Store store, HttpContext context, long id)
        => store.WebOrders.FirstOrDefault(o => o.Id == id && o.AccountCode == Code(store, context));

    private static AccountOrder SalesOrder(Store store, HttpContext context, long id)
        => store.SalesOrders.FirstOrDefault(o => o.OrderId == id && o.AccountCode == Code(store, context));

    private static IEnumerable<AccountBackOrder> BackOrders(Store store, HttpContext context)
        => store.BackOrders.Where(b => b.AccountCode == Code(store, context));
}
