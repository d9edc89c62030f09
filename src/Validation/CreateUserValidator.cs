/*
 * Rules for a create-user form with first and last names, a repeated email and an optional phone
 * number.
 */
namespace Website.Client.Validation;

public class CreateUserValidator : FormValidator
{
    public CreateUserValidator()
    {
        // Email and VerifyEmail carry the same four rules, so a mismatch is reported on whichever
        // field is validated. Validate hands all of its values to each rule. The phone pattern
        // allows only digits, whitespace and '+', and it accepts an empty value.
        Validators = new()
        {
            ["FirstName"] = new()
            {
                new RequiredValidator("First Name is required"),
                new LengthValidator(50, "First Name cannot exceed 50 characters")
            },
            ["LastName"] = new()
            {
                new RequiredValidator("Last Name is required"),
                new LengthValidator(50, "Last Name cannot exceed 50 characters")
            },
            ["Email"] = new()
            {
                new RequiredValidator("Email is required"),
                new EmailValidator(),
                new LengthValidator(100, "Email cannot exceed 100 characters"),
                new MatchesValidator("Emails must match")
            },
            ["VerifyEmail"] = new()
            {
                new RequiredValidator("Email is required"),
                new EmailValidator(),
                new LengthValidator(100, "Email cannot exceed 100 characters"),
                new MatchesValidator("Emails must match")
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
