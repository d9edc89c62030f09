/*
 * Compares the first two values for equality, such as a password and its confirmation, and fails
 * with the message when they differ.
 */
using System;
using System.Linq;

namespace Website.Client.Validation
{
    public class MatchesValidator: IValidator
    {
        private string message = "";

        public MatchesValidator(string message)
        {
            this.message = message;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            // Fewer than two values throws instead of returning a failure. The comparison is
            // ordinal, so two nulls count as a match.
            if (values.Count() <= 1)
            {
                throw new Exception("Second value not supplied");
            }

            bool match = values[0] == values[1];

            return new(match, match ? null : message);
        }
    }
}
