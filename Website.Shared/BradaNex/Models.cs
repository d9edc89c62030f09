namespace BradaNex.Models
{
    /// <summary>A stored mute: the embed that describes it, who muted, and when it ends (none once unmuted).</summary>
    public class MuteStorage
    {
        public Guid _id { get; set; }
        public WebEmbed Embed { get; set; }
        public AdminInfo AdminInfo { get; set; }
        public DateTime? ExpireTime { get; set; }
    }

    public class AdminInfo
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }

    /// <summary>A mute as an admin enters it.</summary>
    public class MuteData
    {
        public string Reason { get; set; }
        public string Notes { get; set; }
        public string SteamID { get; set; }
        public DateTime ExpireTime { get; set; }
    }

    /// <summary>A Discord-style embed describing an alert or a mute, with the commands it offers.</summary>
    public class WebEmbed
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Thumbnail { get; set; }
        public string Image { get; set; }
        public List<EmbedField> Fields { get; set; } = new();
        public List<EmbedButton> Buttons { get; set; } = new();
    }

    public class EmbedField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class EmbedButton
    {
        public string Text { get; set; }
        public MudBlazor.Color Color { get; set; }
        public string Command { get; set; }
        public string Data { get; set; }
    }

    /// <summary>A table attached to an alert; each row's cells are separated by whitespace.</summary>
    public class TableData
    {
        public string Title { get; set; }
        public IEnumerable<string> Headings { get; set; }
        public IEnumerable<string> Rows { get; set; }
    }
}
