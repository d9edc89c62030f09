/*
 * Passes when the first value has at most maxLength characters and returns the message otherwise.
 */
namespace Website.Client.Validation
{
    public class LengthValidator: IValidator
    {
        private int maxLength;
        private string message = "";

        public LengthValidator(int maxLength, string message)
        {
            this.maxLength = maxLength;
            this.message = message;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            // A value of exactly maxLength passes. A null value throws NullReferenceException
            // instead of failing.
            var success = values[0].Length <= maxLength;

            return new (success, success ? null : message);
        }
    }
}
