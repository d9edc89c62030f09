// Part of the stand-in back end: the catalogue's data (products and their variants, facets, brand pages,
// trade discounts, dealers, data files), seeded from seed.json.
using Website.Shared;
using Website.Shared.Facets;

namespace Website.Server;

public partial class Store
{
    public List<CatalogueProduct> Products { get; set; } = new();
    public List<Facet> Facets { get; set; } = new();
    public List<FacetOptionName> FacetOptionNames { get; set; } = new();
    public List<FacetOptionValue> FacetOptionValues { get; set; } = new();
    public List<AccountDiscount> ProductGroupDiscounts { get; set; } = new();
    public List<AccountQuantityBreak> QuantityBreakDiscounts { get; set; } = new();
    public List<DealerMapInfo> Dealers { get; set; } = new();
    public List<DealerCodeInfo> DealerCodes { get; set; } = new();
    public List<DataFileInfo> DataFiles { get; set; } = new();

    public AccountInfo Account(ShopUser user)
        => user == null ? null : Accounts.FirstOrDefault(a => a.AccountNumber == user.SageAccount);

    /// <summary>A variant with the fields its product holds for all of them filled in.</summary>
    public StockItemPP Variant(CatalogueProduct product, StockItemPP variant)
    {
        variant.Brand = product.Brand;
        variant.ModelName = product.ModelName;
        variant.DealerCode = product.DealerCode;
        variant.ModelCodeSingle = product.ModelCode;
        variant.ProductGroupID = product.ProductGroupID;
        variant.MatrixLabel1 = product.MatrixLabel1;
        variant.MatrixLabel2 = product.MatrixLabel2;
        variant.MatrixLabel3 = product.MatrixLabel3;
        variant.StockItemID = variant.ID;
        return variant;
    }

    public (CatalogueProduct Product, StockItemPP Variant) FindVariant(long id)
    {
        var product = Products.FirstOrDefault(p => p.Variants.Any(v => v.ID == id));
        return product == null ? (null, null) : (product, Variant(product, product.Variants.First(v => v.ID == id)));
    }
}

/// <summary>A model of the catalogue with its variants (sizes, colours...).</summary>
public class CatalogueProduct
{
    public string Url { get; set; }
    public string Brand { get; set; }
    public string ModelName { get; set; }
    public string ModelCode { get; set; }
    public string DealerCode { get; set; }
    public long ProductGroupID { get; set; }
    public string Description { get; set; }
    /// <summary>Images shown after each variant's own main image.</summary>
    public List<string> Images { get; set; } = new();
    public DateTime Added { get; set; }
    public int Sold { get; set; }
    /// <summary>Urls of the products customers bought with this one.</summary>
    public List<string> BoughtWith { get; set; } = new();
    public long? DisciplineFacetID { get; set; }
    public long? DeptFacetID { get; set; }
    public long? CatFacetID { get; set; }
    /// <summary>The facet option values the product has (for its department and category).</summary>
    public List<long> OptionValueIDs { get; set; } = new();
    public string MatrixLabel1 { get; set; }
    public string MatrixLabel2 { get; set; }
    public string MatrixLabel3 { get; set; }
    public List<StockItemPP> Variants { get; set; } = new();
}

public class AccountDiscount : ProductGroupDiscount
{
    public string AccountNumber { get; set; }
    public long ProductGroupID { get; set; }
}

public class AccountQuantityBreak : QuantityBreakDiscount
{
    public string AccountNumber { get; set; }
    public long ProductGroupID { get; set; }
}
