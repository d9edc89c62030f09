/*
 * Serves both the accept-invite and reset-password routes, with the type query parameter choosing
 * the heading, the button text and the endpoint Submit posts to. OnInitialized reads user, token
 * and type from the query string, and OnParametersSetAsync then loads the matching ClientUser.
 * Until userId, token and user are all present, only a Loader renders. Each keystroke in either
 * password field revalidates both fields, because the confirmation is checked against Password.
 * Submit builds ConfirmUserOptions from the loaded user and the typed password. Results appear
 * through session modal dialogs, and on success OK navigates to the home page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Client.Validation;
using Website.Shared;

namespace Website.Client.Pages.Auth;

[Layout(typeof(AuthLayout))]
[Route("/auth/accept-invite")]
[Route("/auth/reset-password")]
public partial class ResetPassword : ComponentBase
{
    [Inject]
    private NavigationManager nav { get; set; }
    [Inject]
    private SessionData session { get; set; }
    [Inject]
    private PublicHttp pubHttp { get; set; }

    private ConfirmUserValidator validator = new();
    /// <summary>
    /// Stays null until OnParametersSetAsync fills it, and while it is null the Loader is shown
    /// instead of the form.
    /// </summary>
    private ClientUser? user;
    private string Password { get; set; } = "";
    private string ConfirmPassword { get; set; } = "";
    private string passwordError = "";
    private string confirmError = "";
    private string buttonMessage = "";
    private bool passwordValid = false;
    private bool confirmValid = false;
    private bool allValid = false;
    /// <summary>
    /// Set when query parameters are missing and never cleared. The button is disabled whenever
    /// this is true or allValid is false.
    /// </summary>
    private bool submitDisabled = false;
    private HttpClient http;
    private string? userId;
    private string? token;
    /// <summary>
    /// Expected to be "invite" or "reset". Any other value renders no heading, shows "Invalid
    /// Params" on the button and makes Submit post nothing.
    /// </summary>
    private string? type;

    private string responseError;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // type is not part of this check, so a loaded user with an unknown type still gets the
        // password fields.
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || user == null)
        {
            builder.OpenComponent<Loader>(0);
            builder.CloseComponent();
        }
        else
        {
            if (type == "invite")
            {
                builder.AddMarkupContent(1, "<h1>Confirm User Account</h1>\r\n        ");
                builder.OpenElement(2, "div");
                builder.OpenElement(3, "p");
                builder.AddContent(4, $"Welcome {user.FirstName} {user.LastName},");
                builder.CloseElement();
                builder.AddMarkupContent(5, "\r\n            ");
                builder.AddMarkupContent(6, "<p>Please enter and confirm your password to complete your account set up.</p>");
                builder.CloseElement();
            }
            else if (type == "reset")
            {
                builder.AddMarkupContent(7, "<h1>Reset Password</h1>\r\n        ");
                builder.OpenElement(8, "div");
                builder.OpenElement(9, "p");
                builder.AddContent(10, $"Welcome {user.FirstName} {user.LastName},");
                builder.CloseElement();
                builder.AddMarkupContent(11, "\r\n            ");
                builder.AddMarkupContent(12, "<p>Please enter and confirm your new password.</p>");
                builder.CloseElement();
            }

            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "class", "email");
            builder.AddAttribute(15, "type", "email");
            // The email shown comes from the loaded user and is read-only, so it cannot be changed
            // on this page.
            builder.AddAttribute(16, "value", user.Email);
            builder.AddAttribute(17, "readonly", true);
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n    ");

            builder.OpenComponent<Input>(19);
            builder.AddAttribute(20, "Name", "Password");
            builder.AddAttribute(21, "Type", "password");
            builder.AddAttribute(22, "Value", Password);
            builder.AddAttribute(23, "Error", passwordError);
            // The confirmation is rerun after Password changes because it is validated against
            // Password. For example, with the confirmation at "abc" and the password changed from
            // "abc" to "abcd", the confirmation is revalidated against "abcd" instead of keeping
            // its old result.
            builder.AddAttribute(24, "OnInput", EventCallback.Factory.Create<string>(this, e =>
            {
                ValidatePassword(e);
                ValidateConfirm(ConfirmPassword);
                SetAllValid();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\r\n    ");

            builder.OpenComponent<Input>(26);
            builder.AddAttribute(27, "Name", "Confirm Password");
            builder.AddAttribute(28, "Type", "password");
            builder.AddAttribute(29, "Value", ConfirmPassword);
            builder.AddAttribute(30, "Error", confirmError);
            builder.AddAttribute(31, "OnInput", EventCallback.Factory.Create<string>(this, e =>
            {
                // ValidatePassword(Password) assigns Password to itself and only refreshes
                // passwordValid and passwordError.
                ValidateConfirm(e);
                ValidatePassword(Password);
                SetAllValid();
            }));
            builder.AddAttribute(32, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyUp));
            builder.CloseComponent();
            builder.AddMarkupContent(33, "\r\n    ");

            // Receives the current Password on every render, so the strength display follows each
            // keystroke.
            builder.OpenComponent<PasswordStrength>(34);
            builder.AddAttribute(35, "Password", Password);
            builder.CloseComponent();
            builder.AddMarkupContent(36, "\r\n    ");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "disabled", !allValid || submitDisabled);
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddContent(40, buttonMessage);
            builder.CloseElement();
        }

        builder.OpenComponent<PageTitle>(41);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(title => title.AddContent(43, "Cyralor B2B - Reset Password")));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        http = pubHttp.Client;

        var request = nav.ToAbsoluteUri(nav.Uri);

        // Each parameter is read from a fresh parse of the query. A missing key leaves its field
        // null.
        if (QueryHelpers.ParseQuery(request.Query).TryGetValue("user", out var id))
        {
            userId = Convert.ToString(id);
        }
        if (QueryHelpers.ParseQuery(request.Query).TryGetValue("token", out var t))
        {
            token = Convert.ToString(t);
        }
        if (QueryHelpers.ParseQuery(request.Query).TryGetValue("type", out var tp))
        {
            type = Convert.ToString(tp);
        }

        // With a parameter missing, the error dialog opens and submit is disabled. An empty userId
        // or token also keeps the Loader in place.
        if(string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(type))
        {
            session.ShowModalDialog("Error", $"One or more parameters are missing or invalid", DialogButtons.Ok, null, null);
            submitDisabled = true;
        }

        buttonMessage = type switch
        {
            "invite" => "Create Account",
            "reset" => "Reset Password",
            _ => "Invalid Params",
        };
    }

    /// <summary>
    /// Runs after OnInitialized and fetches the user even when userId is null, sending an empty id
    /// in the query string. A null result opens the error dialog and leaves the Loader showing.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        user = await http.GetJsonOrNull<ClientUser>($"api/account/get_user_info?id={userId}");
        if (user == null)
            session.ShowModalDialog("Error", $"One or more parameters are missing or invalid", DialogButtons.Ok, null, null);
    }

    private async Task Submit()
    {
        // Checked again here because KeyUp calls Submit without looking at allValid.
        if (!allValid)
        {
            session.ShowModalDialog("Error", "Please ensure password is valid.", 
                DialogButtons.Ok, null, null);
            return;
        }
   
        // Reading user.Id and user.Email needs a loaded user. The form, and with it the button and
        // Enter handler, renders only after user is set.
        var options = new ConfirmUserOptions()
        {
            Id = user.Id,
            Email = user.Email,
            Pass = Password,
            Token = token
        };

        // No request is sent for any type other than "invite" or "reset".
        if (type == "invite")
            await SendConfirmation(options);
        else if (type == "reset")
            await SendReset(options);

    }

    /// <summary>
    /// Posts the options to api/account/reset_password. Success opens a dialog whose OK callback
    /// navigates to "/", and failure opens an error dialog with no callback.
    /// </summary>
    private async Task SendReset(ConfirmUserOptions options)
    {
        var response = await http.PostAsJsonAsync("api/account/reset_password", options);

        if (response.IsSuccessStatusCode)
        {
            session.ShowModalDialog("Success", 
                "Your password has been reset. "+
                "When you click OK you will be redirected to the home page. " +
                "You cans ign in by clicking on the person icon at the top right " +
                "of the window and entering your email and your newly created password", 
                DialogButtons.Ok, () => { nav.NavigateTo("/", false, false); }, null);
        }
        else
        {
            session.ShowModalDialog("Error", "Failed to reset password",
                DialogButtons.Ok, null, null);
        }
    }

    /// <summary>
    /// Posts the options to api/account/confirm_user, with the same success and failure dialog
    /// pattern as SendReset.
    /// </summary>
    private async Task SendConfirmation(ConfirmUserOptions options)
    {
        var response = await http.PostAsJsonAsync("api/account/confirm_user", options);

        if (response.IsSuccessStatusCode)
        {
            session.ShowModalDialog("Success",
               "Your acount set up has been completed. " +
                "When you click OK you will be redirected to the home page. " +
                "You can sign in by clicking on the person icon at the top right " +
                "of the window and entering your email and your newly created password",
                DialogButtons.Ok, () => { nav.NavigateTo("/", false, false); }, null);
        }
        else
        {
            session.ShowModalDialog("Error", "Failed to finish account set up",
                DialogButtons.Ok, null, null);
        }
    }

    private void SetAllValid()
    => allValid = passwordValid && confirmValid;

    /// <summary>
    /// Stores the value before validating, so ValidateConfirm, which runs after it in the handlers,
    /// compares against the new password.
    /// </summary>
    private void ValidatePassword(string value)
    {
        Password = value;
        var result = validator.Validate("Password", Password);
        passwordValid = result.IsValid;
        passwordError = result.Message;

    }

    private void ValidateConfirm(string value)
    {
        ConfirmPassword = value;
        // Password is passed as a third argument, which is why both input handlers rerun this
        // whenever Password may have changed.
        var result = validator.Validate("ConfirmPassword", ConfirmPassword, Password);
        confirmValid = result.IsValid;
        confirmError = result.Message;
    }

    public async Task KeyUp(KeyboardEventArgs e)
    {
        // Any invalid state is handled by Submit, which shows the error dialog instead of posting.
        if (e.Key == "Enter" || e.Key == "Return")
        {
            await Submit();
        }
    }
}
