/*
 * Login rules: Email and Pass are each checked only for presence, with no format or length rules.
 */
namespace Website.Client.Validation;

public class LoginValidator : FormValidator
{
    public LoginValidator()
    {
        Validators = new()
        {
            ["Email"] = new()
            {
                new RequiredValidator("Email is required")
            },
            ["Pass"] = new()
            {
                new RequiredValidator("Password is required")
            }
        };

        Init();
    }
}
