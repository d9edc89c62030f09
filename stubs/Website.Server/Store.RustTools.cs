// Part of the stand-in back end: the Rust item manifest and the Rust entities list, seeded from seed.json.
using Website.Server.Features.Bases;

namespace Website.Server;

public partial class Store
{
    public List<RustManifestDTO.RustItem> RustItems { get; set; } = new();
    public List<RustEntity> RustEntities { get; set; } = new();
}

public class RustEntity
{
    public string Shortname { get; set; }
    public string Fullname { get; set; }
    public string PrefabID { get; set; }
    public List<string> Components { get; set; } = new();
}
