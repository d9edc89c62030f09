// Part of the stand-in back end: what checkout needs (delivery addresses, postage, holidays, vouchers, billing
// addresses), the web orders and back orders it creates, invoice payments and the classified kit builder's parts.
using Website.Shared;

namespace Website.Server;

public partial class Store
{
    public List<PostageCharge> PostageCharges { get; set; } = new();
    public List<Holiday> Holidays { get; set; } = new();
    public List<ShopVoucher> Vouchers { get; set; } = new();
    /// <summary>Billing addresses by user id.</summary>
    public Dictionary<string, BillingAddress> BillingAddresses { get; set; } = new();
    public long LastOrderNumber { get; set; }
    public List<InvoicePayment> InvoicePayments { get; set; } = new();
    public List<ClassifiedPart> ClassifiedItems { get; set; } = new();
    public List<ClassifiedBuilderStageName> ClassifiedStages { get; set; } = new();

    public (CatalogueProduct Product, StockItemPP Variant) FindVariant(string code)
    {
        var product = Products.FirstOrDefault(p => p.Variants.Any(v => string.Equals(v.Code, code, StringComparison.OrdinalIgnoreCase)));
        return product == null ? (null, null) : FindVariant(product.Variants.First(v => string.Equals(v.Code, code, StringComparison.OrdinalIgnoreCase)).ID);
    }
}

/// <summary>A voucher code: a fraction off (PercentOff) or an amount off (ValueOff) a basket of at least MinSpend.</summary>
public class ShopVoucher
{
    public string Code { get; set; }
    public decimal PercentOff { get; set; }
    public decimal ValueOff { get; set; }
    public decimal MinSpend { get; set; }
}

/// <summary>A card payment of invoices; only a paid one has details to show.</summary>
public class InvoicePayment : PaymentDetails
{
    public string VendorTxCode { get; set; }
    public string AccountCode { get; set; }
    public bool Paid { get; set; }
}

/// <summary>A part of a classified kit, by the catalogue code of its variant.</summary>
public class ClassifiedPart
{
    public long Id { get; set; }
    public ClassifiedKitType KitType { get; set; }
    public int Stage { get; set; }
    public ClassifiedItemType ItemType { get; set; }
    public string Code { get; set; }
}
