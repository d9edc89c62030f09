// Part of the stand-in back end: the Rust item manifest and item images, and a stand-in for the outside Rust
// entities list (a Markdown table: a title, a blank line, the header and its rule, then one row an entity).
using System.Text;
using Website.Server.Features.Bases;

namespace Website.Server;

public static class RustTools
{
    public static void MapRustTools(this WebApplication app)
    {
        app.MapGet("api/manifest/latest", (Store store) => new RustManifestDTO { Items = store.RustItems });

        app.MapGet("api/ItemImage/{shortname}", (Store store, string shortname)
            => store.RustItems.Any(i => i.Shortname == shortname)
                ? Results.Text(FrontPage.Placeholder, "image/svg+xml")
                : Results.NotFound());

        app.MapGet("api/manifest/entities", (Store store) =>
        {
            var table = new StringBuilder("# Entities\n\n|Shortname|Full Name|Prefab ID|Components|\n|---|---|---|---|\n");
            foreach (var e in store.RustEntities)
                table.Append($"|{e.Shortname}|{e.Fullname}|{e.PrefabID}|{string.Join("<br>", e.Components)}|\n");
            return Results.Text(table.ToString(), "text/plain");
        });
    }
}
