// Part of the stand-in back end: the shop's admin API (users, front page, brand pages); the invites and password
// resets it sends go through the e-mail stand-in (Mail.cs).
using Website.Shared;

namespace Website.Server;

public static class Admin
{
    public static readonly string[] Roles = { "Admin", "TradeUser", "TradeBrowser" };

    public static void MapAdmin(this WebApplication app)
    {
        var loggers = app.Services.GetRequiredService<ILoggerFactory>();

        // Sends the user a link to the page that sets their password, as an invite or a reset.
        void SendLink(Store store, HttpRequest request, ShopUser user, string path, string type, string subject)
        {
            var token = store.IssueToken(user, type);
            store.Send(loggers, user.Email, subject, $"{request.Scheme}://{request.Host}/{path}?user={Uri.EscapeDataString(user.Id)}&token={token}&type={type}");
        }

        ShopUser NewUser(Store store, HttpRequest request, string email, string firstName, string lastName, string phone, string sageAccount, string role)
        {
            var user = new ShopUser
            {
                Id = Guid.NewGuid().ToString(), Email = email, FirstName = firstName, LastName = lastName,
                Phone = phone, SageAccount = sageAccount, Roles = new() { role ?? "TradeBrowser" }
            };
            store.Users.Add(user);
            SendLink(store, request, user, "auth/accept-invite", "invite", "Your Cyralor B2B account");
            return user;
        }

        var admin = app.MapGroup("api/admin").AddEndpointFilter(async (context, next) =>
        {
            var store = context.HttpContext.RequestServices.GetRequiredService<Store>();
            return store.ShopUser(context.HttpContext.User)?.Roles.Contains("Admin") == true ? await next(context) : Results.StatusCode(403);
        });

        admin.MapGet("get_all_users", (Store store) => store.Users.Select(store.ClientUser).ToList());

        admin.MapGet("lock_user", (string email, Store store) => SetLockOut(store, email, DateTime.MaxValue));

        admin.MapGet("unlock_user", (string email, Store store) => SetLockOut(store, email, null));

        admin.MapPost("delete_user", (ClientUser user, Store store)
            => store.Users.RemoveAll(u => u.Id == user.Id) > 0 ? Results.Ok() : Results.NotFound());

        admin.MapPost("reset_password", (ClientUser body, Store store, HttpRequest request) =>
        {
            var user = store.Users.FirstOrDefault(u => u.Id == body.Id);
            if (user == null)
                return Results.NotFound();
            SendLink(store, request, user, "auth/reset-password", "reset", "Reset your Cyralor B2B password");
            return Results.Ok();
        });

        admin.MapGet("edit_user_options", (string id, Store store) =>
        {
            var user = store.Users.FirstOrDefault(u => u.Id == id);
            return user == null ? Results.NotFound() : Results.Ok(new EditUserOptions
            {
                Id = user.Id, FirstName = user.FirstName, LastName = user.LastName, Email = user.Email, Phone = user.Phone,
                EmailConfirmed = user.EmailConfirmed, Role = user.Roles.FirstOrDefault(), SageAccount = user.SageAccount
            });
        });

        admin.MapGet("get_all_roles", () => Roles);

        admin.MapGet("get_all_sage_accounts", (Store store) => store.Accounts);

        admin.MapPost("update_user_options", (EditUserOptions options, Store store) =>
        {
            var user = store.Users.FirstOrDefault(u => u.Id == options.Id);
            if (user == null)
                return Results.NotFound();
            if (store.UserByEmail(options.Email) is { } other && other != user)
                return Results.Conflict();
            user.FirstName = options.FirstName;
            user.LastName = options.LastName;
            user.Email = options.Email;
            user.Phone = options.Phone;
            user.EmailConfirmed = options.EmailConfirmed;
            user.SageAccount = options.SageAccount;
            user.Roles = options.Role == null ? new() : new() { options.Role };
            return Results.Ok();
        });

        admin.MapPost("create_user", (ClientUser body, Store store, HttpRequest request) =>
        {
            if (store.UserByEmail(body.Email) != null)
                return Results.Conflict();
            var user = NewUser(store, request, body.Email, body.FirstName, body.LastName, body.Phone, body.SageAccount, body.Role);
            return Results.Ok(store.ClientUser(user));
        });

        // Creates each user that has an e-mail not yet taken; answers the rows it could not create.
        admin.MapPost("upload_users", (List<ImportUser> rows, Store store, HttpRequest request) =>
        {
            var refused = new List<ImportUser>();
            foreach (var row in rows)
            {
                if (row.Email == null || store.UserByEmail(row.Email) != null)
                    refused.Add(row);
                else
                    NewUser(store, request, row.Email, row.FirstName, row.LastName, row.Phone ?? row.Mobile, row.AccountCode, null);
            }
            return refused;
        });

        admin.MapGet("get_page_data", (string name, Store store)
            => string.Equals(name, store.FrontPage.Name, StringComparison.OrdinalIgnoreCase) ? Results.Ok(store.FrontPage) : Results.NotFound());

        admin.MapPost("update_fp_grid", (PageData data, Store store) => store.FrontPage.HtmlFrag2 = data.HtmlFrag2);

        admin.MapPost("update_fp_intro", (PageData data, Store store) => store.FrontPage.HtmlFrag1 = data.HtmlFrag1);

        admin.MapGet("brand_page_admin_data", (Store store)
            => new BrandPageEditData { BrandInfos = store.Brands, BrandPageInfos = store.BrandPages });

        admin.MapPost("save_brand_page_info", (BrandPageInfo page, Store store) =>
        {
            if (!store.Brands.Any(b => b.Brand == page.Brand))
                return Results.BadRequest();
            page.HasChanged = false;
            store.BrandPages.RemoveAll(p => p.Brand == page.Brand);
            store.BrandPages.Add(page);
            return Results.Ok();
        });

        admin.MapGet("delete_brand_page_info", (string brand, Store store)
            => store.BrandPages.RemoveAll(p => p.Brand == brand) > 0 ? Results.Ok() : Results.NotFound());

        admin.MapPost("upload_brand_images", async (HttpRequest request, Store store) =>
        {
            var results = new List<UploadResult>();
            foreach (var file in (await request.ReadFormAsync()).Files)
            {
                using var copy = new MemoryStream();
                await file.CopyToAsync(copy);
                store.BrandImages[file.FileName] = copy.ToArray();
                results.Add(new UploadResult { FileName = file.FileName, Uploaded = true });
            }
            return results;
        });
    }

    static IResult SetLockOut(Store store, string email, DateTime? end)
    {
        var user = store.UserByEmail(email);
        if (user == null)
            return Results.NotFound();
        user.LockOutEnd = end;
        user.AccessFailedCount = 0;
        return Results.Ok(store.ClientUser(user));
    }
}
