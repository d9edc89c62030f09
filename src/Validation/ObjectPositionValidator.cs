/*
 * Accepts exactly two space-separated integer percentages of at most nine characters in total,
 * such as "50% 25%". Anything else fails with the message.
 */
using System;

namespace Website.Client.Validation
{
    public class ObjectPositionValidator: IValidator
    {
        private string message = "";

        public ObjectPositionValidator(string message)
        {
            this.message = message;
        }

        public (bool success, string message) IsValid(params string[] values)
        {
            var position = values[0];
            var splitPos = position?.Split(" ");
            
            // The null check comes first, so a null splitPos is never dereferenced. "100% 100%" is
            // exactly nine characters and passes the length check.
            if (position == null || position.Length > 9 || 
                splitPos.Length != 2 || 
                !splitPos[0].EndsWith("%") ||
                !splitPos[1].EndsWith("%"))
            {
                return new(false, message);
            }
            
            for (int i = 0; i < 2; i++)
            {
                // [..^1] strips the trailing percent sign. int.TryParse accepts a leading sign and
                // does not check the range, so "-5% 120%" passes.
                if (!int.TryParse(splitPos[i][..^1], out var posInt))
                {
                    return new(false, message);
                }
            }
            
                
            return new(true, null);
        }
    }
}
