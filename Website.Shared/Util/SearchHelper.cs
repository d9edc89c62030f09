using System.Text.RegularExpressions;

namespace Website.Shared.Util
{
    public static class SearchHelper
    {
        /// <summary>Makes search text safe for a URL path segment: letters, digits and single hyphens for everything else.</summary>
        public static string Sanitize(string text)
        {
            var slug = Regex.Replace((text ?? "").Trim().ToLowerInvariant(), "[^a-z0-9]+", "-");
            return slug.Trim('-');
        }

        /// <summary>The lower-case words of a search box; none for empty text.</summary>
        public static List<string> GetTerms(string text)
        {
            return (text ?? "").ToLowerInvariant()
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
        }

        /// <summary>True when every term is found in at least one of the values.</summary>
        public static bool SearchHit(List<string> terms, List<string> values)
        {
            return terms.All(t => values.Any(v => v != null && v.ToLowerInvariant().Contains(t)));
        }
    }
}
