/*
 * Checkout and account data. Covered here are CSV import results, postage options, holidays and
 * the billing address. The rest are the result of submitting an order and paying, stored web
 * orders with their lines, and payments with the invoices they settle. The classified builder
 * types pick stock items by kit type and stage.
 */
namespace Website.Shared
{
    public class CodeQtyPair
    {
        public string Code { get; set; }
        public int Qty { get; set; }
    }

    /// <summary>
    /// Both lists start empty; ErrorText stays null unless an error is set.
    /// </summary>
    public class ImportCsvResults
    {
        public List<CodeQtyPair> Imported { get; set; } = new();
        public List<CodeQtyPair> NotImported { get; set; } = new();
        public string ErrorText { get; set; }
    }

    public class PostageCharge
    {
        public long Id { get; set; }
        public string Service { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        /// <summary>Working days from dispatch to delivery.</summary>
        public int ServiceDays { get; set; }
    }

    public class Holiday
    {
        public DateTime Date { get; set; }
    }

    public class BillingAddress
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Addr3 { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
    }

    /// <summary>
    /// Ok is the first member and so the default, so a SubmitOrderResults whose Result was never
    /// set reads Ok.
    /// </summary>
    public enum SubmitPaymentResult
    {
        Ok,
        Redirect,
        Failed
    }

    public class SubmitOrderResults
    {
        /// <summary>
        /// Two numbers, for the order and its back order; both read 0 unless set.
        /// </summary>
        public long OrderNumber { get; set; }
        public long BackOrderNumber { get; set; }
        public SubmitPaymentResult Result { get; set; }
        /// <summary>Where the browser goes next when <see cref="Result"/> is Redirect (the card payment page).</summary>
        public string NextUrl { get; set; }
        public string ErrorMesssage { get; set; }
        public string ExceptionMessage { get; set; }
    }

    public class OrderDetails
    {
        public WebOrder Order { get; set; }
        public List<WebOrderLine> OrderLines { get; set; }
    }

    public class Payment
    {
        public decimal PaymentValue { get; set; }
        public decimal DiscountValue { get; set; }
    }

    /// <summary>The part of a payment set against one invoice.</summary>
    public class PaymentAllocation
    {
        /// <summary>
        /// Shares its name and type with CustomerTransaction's field, the only link between the two
        /// lists in PaymentDetails.
        /// </summary>
        public long SLPostedCustomerTranID { get; set; }
        public decimal AllocatedValue { get; set; }
        public decimal AllocatedDiscount { get; set; }
    }

    public class CustomerTransaction
    {
        public long SLPostedCustomerTranID { get; set; }
        public string TransactionReference { get; set; }
        public DateTime TransactionDate { get; set; }
    }

    /// <summary>
    /// Holds a payment, its allocations and the transactions as three separate parts; consistency
    /// between them is up to whoever fills it in.
    /// </summary>
    public class PaymentDetails
    {
        public Payment Payment { get; set; }
        public List<PaymentAllocation> PaymentAllocations { get; set; }
        public List<CustomerTransaction> CustomerTransactions { get; set; }
    }

    /// <summary>Personal is the "Hub Only Kit", Professional the "Wheels Kit".</summary>
    public enum ClassifiedKitType
    {
        Personal,
        Professional
    }

    public enum ClassifiedItemType
    {
        /// <summary>
        /// Mandatory is the default for an item whose type was never set.
        /// </summary>
        Mandatory,
        SinglePick,
        MultiPick,
        Selectable
    }

    public class ClassifiedBuilderItem
    {
        public long Id { get; set; }
        public ClassifiedKitType KitType { get; set; }
        /// <summary>
        /// An item belongs to a stage of a kit type; the same pair keys ClassifiedBuilderStageName,
        /// which gives that stage's title.
        /// </summary>
        public int Stage { get; set; }
        public ClassifiedItemType ItemType { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Carries the whole stock item, not just its id.
        /// </summary>
        public StockItem StockItem { get; set; }
    }

    public class ClassifiedBuilderStageName
    {
        public ClassifiedKitType KitType { get; set; }
        public int Stage { get; set; }
        public string Title { get; set; }
    }
}
