/*
 * Describes the item manifest: a list of items, each with numeric id, short and display names,
 * component names, held entity and model. The namespace is Website.Server even though the file is
 * in the shared project.
 */
namespace Website.Server.Features.Bases
{
    /// <summary>The Rust item manifest served by <c>api/manifest/latest</c>.</summary>
    public class RustManifestDTO
    {
        /// <summary>
        /// Both lists start empty, so a manifest with no items has an empty list, not null.
        /// </summary>
        public List<RustItem> Items { get; set; } = new();

        public class RustItem
        {
            public int Id { get; set; }
            public string Shortname { get; set; }
            public string Name { get; set; }
            public List<string> Components { get; set; } = new();
            public string HeldEntity { get; set; }
            public string Model { get; set; }
        }
    }
}
