/*
 * Rules for a profile form: first and last names are required and limited to 50 characters, and a
 * phone number is optional.
 */
namespace Website.Client.Validation;

public class ProfileValidator : FormValidator
{
    public ProfileValidator()
    {
        // There is no Email entry, so Validate("Email", ...) returns valid with a null message.
        Validators = new()
        {
            ["FirstName"] = new()
            {
                new RequiredValidator("First name is required"),
                new LengthValidator(50, "First name cannot exceed 50 characters")
            },
            ["LastName"] = new()
            {
                new RequiredValidator("Last name is required"),
                new LengthValidator(50, "Last name cannot exceed 50 characters")
            },
            ["Phone"] = new()
            {
                new RegexValidator("^[0-9\\s\\+]*$", "Phone number is not valid"),
                new LengthValidator(25, "Phone cannot exceed 25 characters"),
            }        
        };

        Init();
    }
}
