/*
 * Fails with the message when the first value is null or empty. Whitespace-only strings such as "
 * " pass.
 */
namespace Website.Client.Validation
{
    public class RequiredValidator: IValidator
    {
        private string message = "";

        public RequiredValidator(string message)
        {
            this.message = message;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            bool conditionFail = values[0] switch
            {
                null => true,
                "" => true,
                _ => false
            };

            return new(!conditionFail, conditionFail ? message : null);
        }
    }
}
