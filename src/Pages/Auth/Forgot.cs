/*
 * Lets a user request a password reset link by email. Each input event goes through Validate,
 * which stores the text and asks ForgotPasswordValidator whether it is acceptable, and the Submit
 * button stays disabled until it is. Submit sends the escaped address as a GET query and stores a
 * result message. Once message is non-empty the form is replaced by that message, whether the
 * request succeeded or failed.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Shared;

namespace Website.Client.Pages.Auth
{
    [Layout(typeof(AuthLayout))]
    [Route("/auth/forgot")]
    public class Forgot : ComponentBase
    {
        [Inject]
        private Website.Client.Services.PublicHttp pubHttp { get; set; }

        private Website.Client.Validation.ForgotPasswordValidator validator = new Website.Client.Validation.ForgotPasswordValidator();

        private bool valid;

        private string error = "";

        private string message;

        private string Email { get; set; }

        private HttpClient http;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null or empty message means no request has completed yet, so the form is shown;
            // after any Submit finishes, only the message remains.
            if (string.IsNullOrEmpty(message))
            {
                builder.AddMarkupContent(0, "<h1>Forgot your password?</h1>");
                builder.AddMarkupContent(1, "<h4>Enter your email.</h4>");

                builder.OpenComponent<Input>(2);
                builder.AddAttribute(3, "Name", "Email");
                builder.AddAttribute(4, "Type", "email");
                builder.AddAttribute(5, "Error", error);
                builder.AddAttribute(6, "Value", Email);
                builder.AddAttribute(7, "OnInput", EventCallback.Factory.Create<string>(this, (string e) => Validate(e)));
                builder.CloseComponent();

                builder.OpenElement(8, "button");
                // Bound to the last validation result, so the button cannot be clicked before at
                // least one valid input event.
                builder.AddAttribute(9, "disabled", !valid);
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                builder.AddContent(11, "Submit");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "p");
                builder.AddContent(13, message);
                builder.CloseElement();
            }

            builder.OpenComponent<PageTitle>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(16, "Cyralor B2B - Forgot Password");
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            http = pubHttp.Client;
        }

        private void Validate(string value)
        {
            Email = value;
            (valid, error) = validator.Validate("Email", value);
        }

        private async Task Submit()
        {
            // A null Email is sent as an empty value, and escaping keeps characters such as + or &
            // from breaking the query string.
            var res = await http.GetAsync("api/auth/forgot?email=" + Uri.EscapeDataString(Email ?? string.Empty));

            // Any non-success status sets a generic message, and the form is not shown again.
            if (!res.IsSuccessStatusCode)
            {
                message = "Server error";
                return;
            }

            message = "Please check your inbox for your password reset link.";
        }
    }
}
