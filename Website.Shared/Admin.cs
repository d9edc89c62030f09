/*
 * Data for the admin screens. UploadResult reports what happened to one uploaded file, and
 * BrandPageEditData pairs the list of brands with their item counts and the editable settings of
 * each brand page.
 */
namespace Website.Shared
{
    /// <summary>The outcome of one uploaded file.</summary>
    public class UploadResult
    {
        /// <summary>
        /// None is the enum's first member and so its default, so a newly created UploadResult
        /// reports no error until ErrorCode is set.
        /// </summary>
        public enum ErrCode { None, CantCopy }

        public string FileName { get; set; }
        public ErrCode ErrorCode { get; set; }
        public bool Uploaded { get; set; }
    }

    public class BrandInfo
    {
        public string Brand { get; set; }
        public int ItemCount { get; set; }
    }

    /// <summary>A brand's own page: its HTML and which highlights it shows.</summary>
    public class BrandPageInfo
    {
        public string Brand { get; set; }
        public string Html { get; set; }
        public bool ShowLatest { get; set; }
        public bool ShowDeals { get; set; }
        public bool ShowPopular { get; set; }
        public bool HasChanged { get; set; }
    }

    public class BrandPageEditData
    {
        public List<BrandInfo> BrandInfos { get; set; }
        public List<BrandPageInfo> BrandPageInfos { get; set; }
    }
}
