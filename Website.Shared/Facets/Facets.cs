/*
 * The search filter's options. Facets carry a FacetType, and each facet can have option names with
 * option values under it. Facet and FacetOptionValue implement IFilterOption, so a filter can show
 * either as a checkbox by Name and IsChecked.
 */
namespace Website.Shared.Facets
{
    /// <summary>An option a filter shows as a checkbox; a null <see cref="IsChecked"/> is disabled.</summary>
    public interface IFilterOption
    {
        string Name { get; }
        bool? IsChecked { get; set; }
    }

    public enum FacetType
    {
        /// <summary>
        /// The explicit numbers match the int FacetType of BrandPageLinkData, so a cast between the
        /// two keeps its meaning.
        /// </summary>
        Department = 0,
        Category = 1,
        Discipline = 2
    }

    public class Facet : IFilterOption
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public FacetType FacetType { get; set; }
        public bool? IsChecked { get; set; }
    }

    /// <summary>
    /// Has Name and IsChecked but does not implement IFilterOption, so code that takes
    /// IFilterOption cannot be handed one.
    /// </summary>
    public class FacetOptionName
    {
        public long Id { get; set; }
        public long FacetParentId { get; set; }
        public string Name { get; set; }
        public bool? IsChecked { get; set; }
    }

    public class FacetOptionValue : IFilterOption
    {
        public long Id { get; set; }
        public long FacetOptionNameId { get; set; }
        public string Name { get; set; }
        public bool? IsChecked { get; set; }
    }

    /// <summary>
    /// Three flat lists, not a tree; a consumer relates them through the Id fields of the child
    /// types.
    /// </summary>
    public class FacetPackage
    {
        public List<Facet> Facets { get; set; }
        public List<FacetOptionName> FacetOptionNames { get; set; }
        public List<FacetOptionValue> FacetOptionValues { get; set; }
    }
}
