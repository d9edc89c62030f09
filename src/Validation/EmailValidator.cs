using System;
using System.Text.RegularExpressions;

namespace Website.Client.Validation
{
    public class EmailValidator: IValidator
    {
        /// <summary>
        /// The 250 ms timeout bounds matching time; a longer match makes IsMatch throw
        /// RegexMatchTimeoutException.
        /// </summary>
        private Regex regex = new("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$", 
                                    RegexOptions.Compiled, 
                                    TimeSpan.FromMilliseconds(250));
        
        private string message = "Not a valid email address";

        public EmailValidator() { }

        public EmailValidator(string message) {  this.message = message; }

        public (bool success, string message) IsValid(params string[] values)
        {
            // Only the first value is examined.
            var email = values[0];
            
            if (string.IsNullOrEmpty(email))
            {
                return new(true, null);
            }

            var hasMatch = regex.IsMatch(email);

            return new(hasMatch, hasMatch ? null : message);
        }
    }
}
