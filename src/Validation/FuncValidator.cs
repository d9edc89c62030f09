/*
 * Wraps a caller-supplied predicate as a validator. The first value is passed to the function;
 * true gives a null message and false gives the stored message.
 */
using System;

namespace Website.Client.Validation
{
    public class FuncValidator: IValidator
    {
        private Func<string, bool> func;

        private string message = "";

        public FuncValidator(Func<string, bool> func, string message)
        {
            this.message = message;
            this.func = func;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            // A null value reaches the predicate unchanged, so the function decides how null is
            // treated.
            var success = func.Invoke(values[0]);

            return new(success, success ? null : message);
        }
    }
}
