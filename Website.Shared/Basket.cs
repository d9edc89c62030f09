/*
 * The basket as client and server pass it: the user's items with their quantity, stock, prices and
 * VAT rate, plus any voucher code and its discount.
 */
namespace Website.Shared
{
    public class BasketClient
    {
        public string UserId { get; set; }
        /// <summary>
        /// No initializer, so the list is null until something assigns it.
        /// </summary>
        public List<BasketItem> BasketItems { get; set; }
        public string VoucherCode { get; set; }
        public decimal VoucherDiscount { get; set; }
    }

    public class BasketItem
    {
        public long Id { get; set; }
        public long ItemId { get; set; }
        public string UserId { get; set; }
        public string ItemName { get; set; }
        public string ItemCode { get; set; }
        public string ImageFilename { get; set; }
        public string Url { get; set; }
        public string ModelCodeSingle { get; set; }
        public int Qty { get; set; }
        public int Stock { get; set; }
        /// <summary>
        /// Three price values are stored side by side; this type does not derive one from another.
        /// </summary>
        public decimal DiscountedPrice { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Discount { get; set; }
        public decimal VatRate { get; set; }
        /// <summary>
        /// Nullable: a missing date reads null.
        /// </summary>
        public DateTime? Eta { get; set; }
    }
}
