/*
 * Declares validators that check several strings and return success plus a message.
 */
namespace Website.Client.Validation
{
    public interface IValidator
    {
        (bool success, string message) IsValid(params string[] values);
    }
}
