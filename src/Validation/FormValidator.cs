/*
 * Base for the form validators: each subclass fills Validators with ordered rules per field and
 * then calls Init. Validate records each field's latest messages in Errors, which AllValid and
 * GetErrors read.
 */
namespace Website.Client.Validation;

public class FormValidator
{
    protected Dictionary<string, List<IValidator>> Validators = new();
    protected Dictionary<string, List<string>> Errors = new();

    /// <summary>
    /// Without this step, Validate and GetErrors throw KeyNotFoundException for a field.
    /// </summary>
    protected void Init()
    {
        Errors.Clear();

        foreach (var key in Validators.Keys)
        {
            Errors.Add(key, new());
        }
    }

    /// <summary>
    /// A name with no rules counts as valid with a null message. Otherwise every rule runs, and the
    /// result is valid only if all of them pass.
    /// </summary>
    public virtual ValidationResult Validate(string name, params string[] values)
    {
        if (Validators.TryGetValue(name, out var validators))
        {
            var errors = Errors[name];
            errors.Clear();

            var allValid = true;

            foreach (var v in validators)
            {
                var (thisValid, errorMessage) = v.IsValid(values);

                if (!thisValid)
                {
                    errors.Add(errorMessage);
                }

                allValid &= thisValid;
            }

            return new(allValid, GetErrors(name));
        }

        return new(true, null);
    }

    /// <summary>
    /// Fields that have never been validated have empty lists and count as valid.
    /// </summary>
    public bool AllValid()
    {
        return Errors.Values.All(i => i.Count() == 0);
    }

    public string GetErrors(string name)
    {
        return string.Join(", ", Errors[name]);
    }
}

/// <summary>The outcome of <see cref="FormValidator.Validate"/>: callers deconstruct it or read its IsValid and Message.</summary>
public readonly record struct ValidationResult(bool IsValid, string? Message);
