using System.Globalization;
using System.Text.RegularExpressions;

namespace Website.Client.Util
{
    /// <summary>
    /// Orders matrix options the way a shopper reads sizes: lettered sizes from XXS to XXXL, then by the
    /// leading number (52cm before 54cm, 9 before 10), then by text. Null and empty options come first.
    /// </summary>
    public class SizeComparer : IComparer<string>
    {
        private static readonly string[] lettered = { "XXXS", "XXS", "XS", "S", "M", "L", "XL", "XXL", "XXXL" };
        private static readonly Regex number = new(@"^\s*(\d+(\.\d+)?)");

        public int Compare(string x, string y)
        {
            if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
                return string.IsNullOrEmpty(y).CompareTo(string.IsNullOrEmpty(x));

            var lx = Array.IndexOf(lettered, x.Trim().ToUpperInvariant());
            var ly = Array.IndexOf(lettered, y.Trim().ToUpperInvariant());
            // Only when both are lettered. "M" against "10" drops to text order, where digits come
            // before letters.
            if (lx >= 0 && ly >= 0)
                return lx.CompareTo(ly);

            var nx = number.Match(x);
            var ny = number.Match(y);
            if (nx.Success && ny.Success)
            {
                var byNumber = decimal.Parse(nx.Groups[1].Value, CultureInfo.InvariantCulture)
                    .CompareTo(decimal.Parse(ny.Groups[1].Value, CultureInfo.InvariantCulture));
                // Equal numbers such as "52cm" and "52 cm" fall through to the text comparison.
                if (byNumber != 0)
                    return byNumber;
            }

            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }
}
