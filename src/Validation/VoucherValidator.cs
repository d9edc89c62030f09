/*
 * Configures a FormValidator for voucher fields, keyed by field name. Code and Description are
 * required and have length limits, and Code is limited to letters and digits. ItemCode, ModelCode
 * and ModelCodeSingle have only maximum lengths. The numeric fields are checked by parsing.
 * Validators is assigned before Init is called.
 */
namespace Website.Client.Validation
{
    public class VoucherValidator : FormValidator
    {
        public VoucherValidator()
        {
            Validators = new()
            {
                { "Code", new()
                    {
                        new RequiredValidator("Code is required"),
                        new LengthValidator(10, "Code cannot exceed 10 characters"),
                        new RegexValidator("^[a-zA-Z0-9]+$", "Code must only container letters and numbers"),
                    }
                },
                { "Description", new()
                    {
                        new RequiredValidator("Description is required"),
                        new LengthValidator(200, "Description cannot exceed 200 characters"),
                    }
                },
                { "ItemCode", new()
                    {
                        new LengthValidator(30, "ItemCode cannot exceed 30 characters"),
                    }
                },
                { "ModelCode", new()
                    {
                        new LengthValidator(50, "ModelCode cannot exceed 50 characters"),
                    }
                },
                { "ModelCodeSingle", new()
                    {
                        new LengthValidator(50, "ModelCodeSingle cannot exceed 50 characters"),
                    }
                },
                { "MinSpend", new()
                    {
                        new FuncValidator(value =>
                        {
                            // decimal.TryParse returns false for null or empty text, so MinSpend
                            // and DiscountAmount fail when blank. Parsing follows the current
                            // culture's number format.
                            return decimal.TryParse(value, out var dec);
                        }, "Not a valid decimal"),
                    }
                },
                { "MinQuantity", new()
                    {
                        new FuncValidator(value =>
                        {
                            // A blank MinQuantity fails, as do "3.5" and a number beyond the Int32
                            // range.
                            return int.TryParse(value, out var i);
                        }, "Not a valid integer"),
                    }
                },
                { "DiscountAmount", new()
                    {
                        new FuncValidator(value =>
                        {
                            return decimal.TryParse(value, out var dec);
                        }, "Not a valid decimal"),
                    }
                },
                { "UseLimit", new()
                    {
                        new FuncValidator(value =>
                        {
                            // Unlike the other numeric fields, UseLimit accepts null or empty
                            // text, so a blank use limit passes.
                            return string.IsNullOrEmpty(value) || int.TryParse(value, out var i);
                        }, "Not a valid integer"),
                    }
                },
            };

            Init();
        }
    }
}
