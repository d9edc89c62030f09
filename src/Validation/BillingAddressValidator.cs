/*
 * Validation rules for a billing address form, keyed by field name, which the FormValidator base
 * runs in listed order. Name, Addr1 and City have a RequiredValidator, and every field has a
 * LengthValidator limit: 10 for PostCode and 40 for the rest.
 */
namespace Website.Client.Validation;

public class BillingAddressValidator : FormValidator
{
    public BillingAddressValidator()
    {
        // Each pattern is anchored and uses *, so an empty value passes and only the required
        // rules reject blanks. Text fields allow the A-z range, U+00C0 to U+017E, digits,
        // whitespace and & . , ' \ / -, and all but Name also allow : ( ) +. PostCode allows only
        // A-z, digits, hyphen and whitespace.
        Validators = new()
        {
            ["Name"] = new()
            {
                new RequiredValidator("Name is required"),
                new LengthValidator(40, "Name cannot exceed 40 characters"),
                new RegexValidator("^[A-z\\u00C0-\\u017E0-9\\&\\.\\,\\'\\\\\\/\\-\\s]*$", "Only a-Z, 0-9, accents, &.,'\\/- and space allowed")
            },
            ["Company"] = new()
            {
                new LengthValidator(40, "Company cannot exceed 40 characters"),
                new RegexValidator("^[A-z\\u00C0-\\u017E0-9\\&\\.\\,\\'\\\\\\/\\-\\s\\:\\(\\)\\+]*$", "Only a-Z, 0-9, accents, &.,'\\/-:()+ and space allowed")
            },
            ["Addr1"] = new()
            {
                new RequiredValidator("Addr1 is required"),
                new LengthValidator(40, "Addr1 cannot exceed 40 characters"),
                new RegexValidator("^[A-z\\u00C0-\\u017E0-9\\&\\.\\,\\'\\\\\\/\\-\\s\\:\\(\\)\\+]*$", "Only a-Z, 0-9, accents, &.,'\\/-:()+ and space allowed")
            },
            ["Addr2"] = new()
            {
                new LengthValidator(40, "Addr2 cannot exceed 40 characters"),
                new RegexValidator("^[A-z\\u00C0-\\u017E0-9\\&\\.\\,\\'\\\\\\/\\-\\s\\:\\(\\)\\+]*$", "Only a-Z, 0-9, accents, &.,'\\/-:()+ and space allowed")
            },
            ["Addr3"] = new()
            {
                new LengthValidator(40, "Addr3 cannot exceed 40 characters"),
                new RegexValidator("^[A-z\\u00C0-\\u017E0-9\\&\\.\\,\\'\\\\\\/\\-\\s\\:\\(\\)\\+]*$", "Only a-Z, 0-9, accents, &.,'\\/-:()+ and space allowed")
            },
            ["City"] = new()
            {
                new RequiredValidator("City is required"),
                new LengthValidator(40, "City cannot exceed 40 characters"),
                new RegexValidator("^[A-z\\u00C0-\\u017E0-9\\&\\.\\,\\'\\\\\\/\\-\\s\\:\\(\\)\\+]*$", "Only a-Z, 0-9, accents, &.,'\\/-:()+ and space allowed")
            },
            ["PostCode"] = new()
            {
                new LengthValidator(10, "Postcode cannot exceed 10 characters"),
                new RegexValidator("^[A-z0-9\\-\\s]*$", "Only a-Z, 0-9, - and space allowed")
            }
        };

        // Must follow the Validators assignment so that Errors gets an entry for each field.
        Init();
    }
}
