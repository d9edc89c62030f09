/*
 * Forgot-password rules: Email only has to be present, and its format is not checked.
 */
namespace Website.Client.Validation;
public class ForgotPasswordValidator : FormValidator
{
    public ForgotPasswordValidator()
    {
        Validators = new()
        {
            ["Email"] = new()
            {
                new RequiredValidator("Email is required"),
            }
        };

        Init();
    }
}
