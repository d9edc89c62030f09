/*
 * Rules for a carousel editor form: URL, object position and title are required, and every field
 * has a length limit.
 */
namespace Website.Client.Validation;

public class CarouselEditorValidator : FormValidator
{
    public CarouselEditorValidator()
    {
        // The 9-character limit on ObjectPosition fits the widest two-percentage value, "100%
        // 100%"; ObjectPositionValidator then checks the format.
        Validators = new()
        {
            ["Url"] = new()
            {
                new RequiredValidator("URL is required"),
                new LengthValidator(200, "URL cannot exceed 200 characters")
            },
            ["ObjectPosition"] = new()
            {
                new RequiredValidator("Object Position is required"),
                new LengthValidator(9, "Object Position cannot exceed 9 characters"),
                new ObjectPositionValidator("Must be in the format 50% 50%"),
            },
            ["Title"] = new()
            {
                new RequiredValidator("Title is required"),
                new LengthValidator(20, "Title cannot exceed 20 characters")
            },
            ["SubTitle"] = new()
            {
                new LengthValidator(30, "SubTitle cannot exceed 30 characters")
            },
            ["Description"] = new()
            {
                new LengthValidator(100, "Description cannot exceed 100 characters")
            }
        };

        // Creates an empty Errors entry for each of the five fields.
        Init();
    }
}
