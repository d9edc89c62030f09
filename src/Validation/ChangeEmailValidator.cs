/*
 * Rules for a change-email form: the single Email field must be present, pass EmailValidator and
 * stay within 100 characters.
 */
namespace Website.Client.Validation;

public class ChangeEmailValidator : FormValidator
{
    public ChangeEmailValidator()
    {
        Validators = new()
        {
            ["Email"] = new()
            {
                new RequiredValidator("Email is required"),
                new EmailValidator(),
                new LengthValidator(100, "Email cannot exceed 100 characters"),
            }
        };

        Init();
    }
}
