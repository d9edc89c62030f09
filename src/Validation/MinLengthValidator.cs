/*
 * Passes when the first value has at least minLength characters. As in LengthValidator, a null
 * value throws rather than failing.
 */
namespace Website.Client.Validation
{
    public class MinLengthValidator: IValidator
    {
        private int minLength;
        private string message = "";

        public MinLengthValidator(int minLength, string message)
        {
            this.minLength = minLength;
            this.message = message;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            // With minLength 6, "abcde" (5 characters) fails and "abcdef" passes.
            var success = values[0].Length >= minLength;

            return new (success, success ? null : message);
        }
    }
}
