/*
 * Tests the item manifest, entity manifest and craft calculator pages without signing anyone in;
 * the class has no Collection attribute. Field finds an input by the text of its surrounding
 * control, and FirstCells reads each body row's first cell, trimmed.
 */
using AngleSharp.Dom;
using Website.Client;

namespace Website.Tests;

public class RustToolsTests : ClientContext
{
    private static IElement Field(IRenderedComponent<App> app, string label)
        => app.FindAll(".mud-input-control").First(c => c.TextContent.Contains(label)).QuerySelector("input");

    private static List<string> FirstCells(IRenderedComponent<App> app)
        => app.FindAll("tbody tr").Select(r => r.QuerySelector("td").TextContent.Trim()).ToList();

    [Fact]
    public void ManifestItemsListsTheManifestAndSearchNarrowsByNameOrShortname()
    {
        var app = Open("/ManifestItems");
        // The table has one row per item in Data.RustItems.
        app.WaitForAssertion(() => Assert.Equal(Data.RustItems.Count, app.FindAll("tbody tr").Count));
        var boots = app.FindAll("tbody tr").First(r => r.TextContent.Contains("shoes.boots"));
        // The image is fetched from the ItemImage endpoint by shortname.
        Assert.Equal("./api/ItemImage/shoes.boots", boots.QuerySelector("img").GetAttribute("src"));
        // Skip(1) passes over the image cell; the rest are shortname, name, id, type, a value
        // shown as "None", and prefab path.
        Assert.Equal(new[] { "shoes.boots", "Boots", "-1549739227", "ItemModWearable", "None", "assets/prefabs/clothes/boots/boots.worldmodel.prefab" },
            boots.QuerySelectorAll("td").Skip(1).Select(td => td.TextContent.Trim()));

        app.Find("input[placeholder=Search]").Change("rifle");
        // "rifle" matches both shortnames and names, and the rows keep this order.
        app.WaitForAssertion(() => Assert.Equal(new[] { "rifle.ak", "ammo.rifle", "rifle.bolt" },
            app.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td")[1].TextContent.Trim())));
    }

    [Fact]
    public void ManifestEntitiesReadsTheMarkdownTableAndSearchNarrowsIt()
    {
        var app = Open("/ManifestEntities");
        // Rows follow the order of Data.RustEntities.
        app.WaitForAssertion(() => Assert.Equal(Data.RustEntities.Select(e => e.Shortname), FirstCells(app)));
        var cupboard = app.Find("tbody tr").QuerySelectorAll("td");
        Assert.Equal("assets/prefabs/deployable/tool cupboard/cupboard.tool.deployed.prefab", cupboard[1].TextContent.Trim());
        Assert.Equal("2476970476", cupboard[2].TextContent.Trim());
        // The class column puts each type in its own paragraph.
        Assert.Equal(new[] { "BuildingPrivlidge", "DecayEntity" }, cupboard[3].QuerySelectorAll("p").Select(p => p.TextContent));

        // The lowercase search still matches "DecayEntity", leaving four rows in this order.
        app.Find("input[placeholder=Search]").Change("decayentity");
        app.WaitForAssertion(() => Assert.Equal(new[] { "cupboard.tool.deployed", "sleepingbag_leather_deployed", "door.hinged.wood", "box.wooden.large" }, FirstCells(app)));
    }

    [Fact]
    public void CraftCalculatorBuildsTheBindFromSearchPresetsRemovalAndCounts()
    {
        var app = Open("/CraftCalculator");
        // Reads the h4 holding the bind line, which starts "bind j".
        string Bind() => app.FindAll("h4").First(h => h.TextContent.StartsWith("bind j")).TextContent;
        // The default list gives six craft.add entries, each with count 1.
        app.WaitForAssertion(() => Assert.Equal("bind j craft.add 1751045826 1;craft.add 237239288 1;craft.add -1549739227 1;craft.add -194953424 1;craft.add 1110385766 1;craft.add 1850456855 1;", Bind()));

        // "BOLT" in capitals still finds rifle.bolt, and the first grid shows that single result.
        Field(app, "Add New Item").Change("BOLT");
        app.WaitForAssertion(() => Assert.Equal("./api/ItemImage/rifle.bolt", Assert.Single(app.FindAll(".mud-grid").First().QuerySelectorAll("img")).GetAttribute("src")));
        app.Find(".mud-grid button").Click();
        // After the click the bind holds only the bolt entry and one grid remains.
        app.WaitForAssertion(() => Assert.Equal("bind j craft.add 1588298435 1;", Bind()));
        Assert.Single(app.FindAll(".mud-grid"));

        // The preset fills the list with its items in its own order, one of them with count 32.
        app.FindAll("button").First(b => b.TextContent == "Full Kit with AK").Click();
        app.WaitForAssertion(() => Assert.Equal("bind j craft.add 1751045826 1;craft.add 237239288 1;craft.add -194953424 1;craft.add 1110385766 1;craft.add 1850456855 1;craft.add -1549739227 1;craft.add 1545779598 1;craft.add -1211166256 32;", Bind()));

        // A click on an item's image takes it off the list; a count is set per item.
        app.Find(".mud-grid button").Click();
        // Clicking the first item's image drops its entry, so the list now starts with the next.
        app.WaitForAssertion(() => Assert.StartsWith("bind j craft.add 237239288 1;", Bind()));
        // The first Count field belongs to the first item, so only its count becomes 3.
        Field(app, "Count").Change("3");
        app.WaitForAssertion(() => Assert.Equal("bind j craft.add 237239288 3;craft.add -194953424 1;craft.add 1110385766 1;craft.add 1850456855 1;craft.add -1549739227 1;craft.add 1545779598 1;craft.add -1211166256 32;", Bind()));
    }
}
