/*
 * Shows a password strength label and a bar of coloured cells for the Password parameter.
 * OnParametersSet scores the password with Helpers.PasswordStrength and derives the label from
 * that score. BuildRenderTree then draws one cell per point, all in the same colour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Website.Client.Shared
{
    public class PasswordStrength : ComponentBase
    {
        /// <summary>
        /// Scoped-CSS attribute for this component's isolated styles, set on each element.
        /// </summary>
        private const string CssScope = "b-g8x17zo6jg";

        private string message = "";
        private int strength;

        [Parameter]
        public string Password { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "message");
            builder.AddAttribute(5, CssScope);
            builder.AddContent(6, "Password Strength: ");
            builder.AddContent(7, message);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "strength");
            builder.AddAttribute(11, CssScope);
            // A null or empty password draws no cells, though the label still shows the text for
            // the score computed from it.
            if ((Password?.Length ?? 0) > 0)
            {
                for (int cell = 0; cell < strength; cell++)
                {
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "cell " + FillColour());
                    builder.AddAttribute(14, CssScope);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Recomputed on every parameter set, so the label and bar follow each new Password
            // value.
            strength = Helpers.PasswordStrength(Password);

            message = Message();

        }

        /// <summary>
        /// Uses the same buckets as Message: below 2 is red, 2 to 3 is yellow, 4 and up is green.
        /// Example: a score of 3 draws three yellow cells.
        /// </summary>
        private string FillColour()
        {
            return strength switch
            {
                < 2 => "red",
                >= 2 and < 4 => "yellow",
                >= 4 => "green"
            };
        }

        private string Message()
        {
            return strength switch
            {
                < 2 => "Weak",
                >= 2 and < 4 => "Medium",
                >= 4 => "Strong"
            };
        }
    }

}
