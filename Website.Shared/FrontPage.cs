/*
 * Front-page content: navigation entries with sort order and optional parent, carousel slides that
 * can be switched off, and named pages made of two HTML fragments.
 */
namespace Website.Shared
{
    public class NavItem
    {
        public long Id { get; set; }
        /// <summary>
        /// Nullable, so an entry may have no parent id at all.
        /// </summary>
        public long? ParentId { get; set; }
        public int SortOrder { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class CarouselItem
    {
        /// <summary>
        /// Ordering comes from SortOrder, not from list position.
        /// </summary>
        public int SortOrder { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
        public string ObjectPosition { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
    }

    public class PageData
    {
        public string Name { get; set; }
        public string HtmlFrag1 { get; set; }
        public string HtmlFrag2 { get; set; }
    }
}
