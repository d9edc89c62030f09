/*
 * Rules for editing a user: first name, last name and email are required, and a phone number is
 * optional.
 */
namespace Website.Client.Validation;

public class EditUserValidator : FormValidator
{
    public EditUserValidator()
    {
        // Unlike CreateUserValidator, there is no VerifyEmail field or match rule. The phone
        // pattern accepts only digits, whitespace and '+', or an empty value.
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
            ["Email"] = new()
            {
                new RequiredValidator("Email is required"),
                new EmailValidator(),
                new LengthValidator(100, "Email cannot exceed 100 characters"),
            },
            ["Phone"] = new()
            {
                new RegexValidator("^[0-9\\s\\+]*$", "Phone number is not valid"),
                new LengthValidator(25, "Phone cannot exceed 25 characters"),
            }        
        };

        // Sets up an empty error list for each field.
        Init();
    }
}
