/*
 * Renders a change-email form by hand in BuildRenderTree: the current address shown read-only, an
 * Input component for the new address and a submit button. Each input event from Input goes to
 * ValidateEmail, which stores the text together with the validator's verdict and message, and the
 * button stays disabled until that verdict is valid. Submit posts the old and new addresses as
 * JSON to api/auth/update_email through the injected HttpClient and reports the outcome in a modal
 * dialog on the injected SessionData.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Client.Validation;
using Website.Shared;

namespace Website.Client.Shared;

public class EmailEditor : ComponentBase
{
    /// <summary>
    /// Bare attribute in the form Blazor CSS isolation uses; every hand-built element carries it so
    /// scoped styles match it.
    /// </summary>
    private const string ScopeId = "b-zpu8xv54l3";

    [Parameter]
    public ClientUser User { get; set; } = null!;

    /// <summary>
    /// Stays null until the first input event, so the first render passes a null Value to Input.
    /// </summary>
    private string Email { get; set; } = null!;
    private ChangeEmailValidator validator = new();
    private bool emailValid = false;
    private string emailError = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.AddAttribute(2, ScopeId);
        // Markup content is raw HTML, so the scope attribute has to be written inside the tag
        // string itself.
        builder.AddMarkupContent(3, $"<h2 {ScopeId}>Change Email Address</h2>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "old-email");
        builder.AddAttribute(6, ScopeId);
        builder.AddMarkupContent(7, $"<strong {ScopeId}>Old Email</strong>");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, ScopeId);
        // Falls back to an empty string while User is still null.
        builder.AddContent(10, User?.Email ?? "");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<Input>(11);
        builder.AddAttribute(12, "Name", "New Email");
        builder.AddAttribute(13, "Type", "email");
        builder.AddAttribute(14, "Error", emailError);
        builder.AddAttribute(15, "Value", Email);
        // Created with this component as receiver, so after ValidateEmail runs the form re-renders
        // with the new error text and button state.
        builder.AddAttribute(16, "OnInput", EventCallback.Factory.Create<string>(this, ValidateEmail));
        builder.CloseComponent();

        builder.OpenElement(17, "button");
        // Blazor leaves the disabled attribute out when the value is false, which enables the
        // button once emailValid is true.
        builder.AddAttribute(18, "disabled", !emailValid);
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.AddAttribute(20, ScopeId);
        builder.AddContent(21, "Submit");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void ValidateEmail(string value)
    {
        Email = value;
        // The verdict and message replace any earlier ones, so the error shown always belongs to
        // the latest input.
        var validation = validator.Validate("Email", value);
        emailValid = validation.IsValid;
        emailError = validation.Message;
    }
    private async Task Submit()
    {
        var request = new ChangeEmailRequest { OldEmail = User.Email!, NewEmail = Email };
        var response = await http.PostAsJsonAsync("api/auth/update_email", request);
        // Only the status code picks the dialog; the response body is not read.
        if (response.IsSuccessStatusCode)
        {
            session.ShowModalDialog("Confirm Email",
                    "An email confirmation link has been sent to your new address. " +
                    "Check your inbox and click the link to complete the update.",
                    DialogButtons.Ok);
        }
        else
        {
            session.ShowModalDialog("Error", "An error occurred updating your email address",
                DialogButtons.Ok);
        }
    }

    /// <summary>
    /// Both services come from dependency injection and are set before the component renders.
    /// </summary>
    [Inject]
    private HttpClient http { get; set; } = null!;
    [Inject]
    private SessionData session { get; set; } = null!;
}
