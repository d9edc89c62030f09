namespace Website.Shared
{
    public enum CurrentUserRole
    {
        Admin,
        TradeUser,
        TradeBrowser
    }

    public class SearchResults
    {
        public List<StockItemSR> Items { get; set; }
        public string Title { get; set; }
    }

    /// <summary>The trade account's discount on a product group, as a fraction (0.1 = 10%).</summary>
    public class ProductGroupDiscount
    {
        public decimal Discount { get; set; }
    }

    /// <summary>A discount (a fraction) for buying at least <see cref="QuantityBreak"/> of a product group.</summary>
    public class QuantityBreakDiscount
    {
        public int QuantityBreak { get; set; }
        public decimal Discount { get; set; }
    }

    /// <summary>A facet a brand's items are in; <see cref="FacetType"/> 0 = Department, 1 = Category, 2 = Discipline.</summary>
    public class BrandPageLinkData
    {
        public string Brand { get; set; }
        public string FacetName { get; set; }
        public int FacetType { get; set; }
    }

    public class BrandPagePackage
    {
        public BrandInfo BrandInfo { get; set; }
        public BrandPageInfo BrandPageInfo { get; set; }
        public List<BrandPageLinkData> BrandPageLinkData { get; set; }
    }

    public class DealerMapInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Addr3 { get; set; }
        public string Addr4 { get; set; }
        public string Postcode { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        /// <summary>Comma-separated codes of the brands the dealer sells.</summary>
        public string DealerCode { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
    }

    public class DealerCodeInfo
    {
        public string DealerCode { get; set; }
        public string BrandName { get; set; }
    }

    public class MapPin
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum DataFileType
    {
        DataPack,
        ImagePack
    }

    public class DataFileInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public DataFileType Type { get; set; }
    }
}

namespace Website.Shared.Facets
{
    /// <summary>A brand in the search filter.</summary>
    public class FilterOption : IFilterOption
    {
        public string Name { get; set; }
        public bool? IsChecked { get; set; }
    }
}

namespace Website.Shared.Util
{
    public static class ItemUrl
    {
        /// <summary>The URL slug of a name: lower-case letters and digits, everything else one hyphen.</summary>
        public static string Sanitize(string text) => SearchHelper.Sanitize(text);
    }

    public static class StringExtensions
    {
        public static string ReplaceAmpersand(this string text) => text?.Replace("&", "and");
    }
}
