/*
 * Order data shared by client and server, in two groups. The web shop's own side is
 * CustomerLocation, EmailText, WebOrder with its WebOrderLine rows, and BackOrder. The account's
 * sales documents are Order and OrderLine in the Orders sub-namespace. All are plain property bags
 * with no logic, so any totals or quantities in them are only as consistent as whoever fills them
 * in.
 */
namespace Website.Shared
{
    /// <summary>A delivery address of a customer account.</summary>
    public class CustomerLocation
    {
        /// <summary>
        /// The Id is a string here, unlike the long ids of the order types below, so callers must
        /// not assume a number.
        /// </summary>
        public string Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Addr3 { get; set; }
        public string Addr4 { get; set; }
        public string PostCode { get; set; }
        /// <summary>
        /// Nothing here stops more than one location of an account being marked default; whoever
        /// fills the list decides.
        /// </summary>
        public bool IsDefault { get; set; }
    }

    /// <summary>An e-mail to be written by the user, with {placeholders} in its text.</summary>
    public class EmailText
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
    }

    /// <summary>An order placed through the web shop.</summary>
    public class WebOrder
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public string CustomerOrderNumber { get; set; }
        /// <summary>
        /// The three totals are stored separately and nothing here recomputes one from the others.
        /// </summary>
        public decimal TotalNetValue { get; set; }
        public decimal TotalTaxValue { get; set; }
        public decimal TotalGrossValue { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryAddr1 { get; set; }
        public string DeliveryAddr2 { get; set; }
        public string DeliveryAddr3 { get; set; }
        public string DeliveryAddr4 { get; set; }
        public string DeliveryPostCode { get; set; }
        /// <summary>
        /// Four independent status flags; this type does not keep them from being set in any
        /// combination.
        /// </summary>
        public bool IsCompleted { get; set; }
        public bool IsImported { get; set; }
        public bool IsAuthorized { get; set; }
        public bool Failed { get; set; }
        public string VendorTxCode { get; set; }
    }

    public class WebOrderLine
    {
        /// <summary>
        /// A line carries the item's code and description itself, not a reference to a stock item.
        /// </summary>
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public int Qty { get; set; }
        public decimal Price { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal TaxValue { get; set; }
        public decimal TotalValue { get; set; }
    }

    /// <summary>An order line still waiting for stock; Allocated is the quantity already put aside for it.</summary>
    public class BackOrder
    {
        /// <summary>
        /// Each back order names the order and item by code, so a list can span several orders.
        /// </summary>
        public string OrderNumber { get; set; }
        public string CustomerRef { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string Brand { get; set; }
        public int Allocated { get; set; }
    }
}

namespace Website.Shared.Orders
{
    /// <summary>A sales order or a return of the account.</summary>
    public class Order
    {
        public long OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string Type { get; set; }
        public string AccountCode { get; set; }
        public string CustomerDocumentNo { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// A string, not the Website.Shared.WebOrder class of the same name.
        /// </summary>
        public string WebOrder { get; set; }
        public DateTime DocumentDate { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// The Del… and Inv… fields are two parallel address blocks of the same six parts.
        /// </summary>
        public string DelName { get; set; }
        public string DelAddr1 { get; set; }
        public string DelAddr2 { get; set; }
        public string DelAddr3 { get; set; }
        public string DelAddr4 { get; set; }
        public string DelPostCode { get; set; }
        public string InvName { get; set; }
        public string InvAddr1 { get; set; }
        public string InvAddr2 { get; set; }
        public string InvAddr3 { get; set; }
        public string InvAddr4 { get; set; }
        public string InvPostCode { get; set; }
    }

    /// <summary>
    /// The four quantities are stored independently; nothing here ties Qty to the allocated,
    /// dispatched or back-ordered counts.
    /// </summary>
    public class OrderLine
    {
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public int Qty { get; set; }
        public int AllocatedQty { get; set; }
        public int DispatchedQty { get; set; }
        public int BackOrderQty { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal VatRate { get; set; }
        public decimal GrossValue { get; set; }
    }
}
