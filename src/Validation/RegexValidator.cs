/*
 * Tests the first value against a caller-supplied pattern. The pattern is compiled once in the
 * constructor with a 250 ms match timeout. A null value is reported as a general Exception rather
 * than a failed result.
 */
using System;
using System.Text.RegularExpressions;

namespace Website.Client.Validation
{
    public class RegexValidator: IValidator
    {
        private Regex regex;

        private string message = "";

        public RegexValidator(string regex, string message)
        {
            // An invalid pattern throws ArgumentException here, at construction.
            this.regex = new(regex,
                            RegexOptions.Compiled,
                            TimeSpan.FromMilliseconds(250));
            this.message = message;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            try
            {
                // IsMatch succeeds on a match anywhere in the value unless the pattern anchors
                // itself, so "(?=.*[A-Z])" needs only one upper-case letter somewhere.
                var success = regex.IsMatch(values[0]);

                return new(success, success ? null : message);
            }
            catch (ArgumentNullException)
            {
                throw new Exception("Value must be of type string");
            }
        }
    }
}
