/*
 * Three views of stock. StockItem is one stocked item with its prices, free stock and up to three
 * label/option pairs. StockItemSR is a model in search results, with figures over all its variants
 * and the facet IDs the search filter checks against. StockItemPP is one variant as the product
 * page shows it, with offer, box and ETA data.
 */
namespace Website.Shared
{
    public class StockItem
    {
        public long ID { get; set; }
        public string Code { get; set; }
        public string ModelName { get; set; }
        public string Brand { get; set; }
        public string Url { get; set; }
        public string MainImage { get; set; }
        public string DealerCode { get; set; }
        /// <summary>
        /// The three labels and three options pair up by their digit; unused pairs are whatever the
        /// data leaves in them.
        /// </summary>
        public string MatrixLabel1 { get; set; }
        public string MatrixLabel2 { get; set; }
        public string MatrixLabel3 { get; set; }
        public string MatrixOption1 { get; set; }
        public string MatrixOption2 { get; set; }
        public string MatrixOption3 { get; set; }
        public int FreeStock { get; set; }
        public decimal TradePrice { get; set; }
        public decimal RetailPrice { get; set; }
        public long ProductGroupID { get; set; }
    }

    /// <summary>A model as a search result lists it.</summary>
    public class StockItemSR
    {
        public string ModelName { get; set; }
        public string Brand { get; set; }
        public string Url { get; set; }
        public string MainImage { get; set; }
        public string DealerCode { get; set; }
        /// <summary>
        /// These figures cover all variants of the model, so one variant with stock or an offer
        /// makes the flag true.
        /// </summary>
        public bool AnySkuHasStock { get; set; }
        public bool AnySkuHasOffer { get; set; }
        /// <summary>
        /// Nullable, so a model with no offer reads null rather than 0.
        /// </summary>
        public decimal? MinTradeOffer { get; set; }
        public decimal RetailPrice { get; set; }
        public decimal TradePrice { get; set; }
        /// <summary>
        /// Counts of distinct values per kind; NumSkus is the number of variants.
        /// </summary>
        public int ColoursAvailable { get; set; }
        public int SizesAvailable { get; set; }
        public int FlavoursAvailable { get; set; }
        public int NumSkus { get; set; }
        /// <summary>
        /// All facet IDs are nullable, so a model outside a facet or slot carries null instead of
        /// an id.
        /// </summary>
        public long? DisciplineFacetID { get; set; }
        public long? DeptFacetID { get; set; }
        public long? CatFacetID { get; set; }
        /// <summary>
        /// Slots 0 to 2 give up to three option name/value id pairs for each of the department and
        /// category facets.
        /// </summary>
        public long? DeptFacetOptionName0ID { get; set; }
        public long? DeptFacetOptionName1ID { get; set; }
        public long? DeptFacetOptionName2ID { get; set; }
        public long? DeptFacetOptionValue0ID { get; set; }
        public long? DeptFacetOptionValue1ID { get; set; }
        public long? DeptFacetOptionValue2ID { get; set; }
        public long? CatFacetOptionName0ID { get; set; }
        public long? CatFacetOptionName1ID { get; set; }
        public long? CatFacetOptionName2ID { get; set; }
        public long? CatFacetOptionValue0ID { get; set; }
        public long? CatFacetOptionValue1ID { get; set; }
        public long? CatFacetOptionValue2ID { get; set; }
    }

    /// <summary>One variant as the product page shows it.</summary>
    public class StockItemPP
    {
        public long ID { get; set; }
        /// <summary>
        /// Two ids: ID and StockItemID are stored separately.
        /// </summary>
        public long StockItemID { get; set; }
        public long ProductGroupID { get; set; }
        public string ModelName { get; set; }
        public string Brand { get; set; }
        public string Code { get; set; }
        public string DealerCode { get; set; }
        public string MatrixLabel1 { get; set; }
        public string MatrixLabel2 { get; set; }
        public string MatrixLabel3 { get; set; }
        public string MatrixOption1 { get; set; }
        public string MatrixOption2 { get; set; }
        public string MatrixOption3 { get; set; }
        public string MainImage { get; set; }
        public string ModelCodeSingle { get; set; }
        public decimal RetailPrice { get; set; }
        public decimal TradePrice { get; set; }
        public decimal TradeOfferPrice { get; set; }
        /// <summary>
        /// BoxPrice and BoxQuantity are both nullable; a null reads as no box offer.
        /// </summary>
        public decimal? BoxPrice { get; set; }
        public int? BoxQuantity { get; set; }
        public int FreeStock { get; set; }
        /// <summary>
        /// Null when no date is known.
        /// </summary>
        public DateTime? Eta { get; set; }
    }

    public class StockItemImage
    {
        public string ImageFile { get; set; }
    }
}
