/*
 * Configures a FormValidator for a password change. NewPass must be present, 6 to 128 characters
 * long, and contain an upper-case letter, a lower-case letter and a non-alphanumeric character.
 * ConfirmPass must be present and must equal the second value it is given. Validators is assigned
 * before Init is called.
 */
namespace Website.Client.Validation
{
    public class UpdatePasswordValidator : FormValidator
    {
        public UpdatePasswordValidator()
        {
            Validators = new()
            {
                { "NewPass", new()
                    {
                        new RequiredValidator("Password is required"),
                        new MinLengthValidator(6, "Password must be 6 characters or longer"),
                        new LengthValidator(128, "Password must not exceed 128 characters"),
                        new RegexValidator("(?=.*[A-Z])", "Password must contain at least 1 upper-case letter"),
                        new RegexValidator("(?=.*[a-z])", "Password must contain at least 1 lower-case letter"),
                        new RegexValidator("([^A-Za-z0-9])", "Password must contain at least 1 symbol")

                    }
                },
                { "ConfirmPass", new()
                    {
                        new RequiredValidator("Please confirm your password"),
                        new MatchesValidator("Passwords do not match")
                    }
                }
            };

            Init();
        }
    }
}
