/*
 * Renders a login form directly into the render tree and checks the email and password on every
 * keystroke through LoginValidator. The Log in button stays disabled until both fields pass. Post
 * sends Credentials as JSON to api/auth/login and reads a LoginResponse from the reply. It then
 * either reloads into the account page or sets loginError, which shows in the span above the form.
 * The HttpClient comes from PublicHttp in OnInitialized, which Blazor runs before the first render
 * and so before any click or key press can reach Post.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using System.Text.Json;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages.Auth;

[Layout(typeof(AuthLayout))]
[Route("/auth/login")]
public partial class Login : ComponentBase
{
    [Inject]
    private AuthenticationStateProvider asp { get; set; }
    [Inject]
    private NavigationManager nav { get; set; }
    [Inject]
    private PublicHttp pubHttp { get; set; }

    /// <summary>
    /// Filled in by the validate methods and the checkbox binder, so Post sends whatever the user
    /// last typed, whether or not it passed validation.
    /// </summary>
    private Credentials Credentials { get; set; } = new();
    private string emailError = "";
    private string passError = "";
    private string loginError = "";
    /// <summary>
    /// The three flags start false, so the button is disabled until both fields have been edited
    /// and passed; allValid is only ever recomputed by SetAllValid.
    /// </summary>
    private bool emailValid = false;
    private bool passValid = false;
    private bool allValid = false;
    private HttpClient http;
    private Validation.LoginValidator validator = new();

    /// <summary>
    /// The sequence numbers passed to the builder are fixed per call site and let Blazor's diffing
    /// match frames between renders, so renumbering or reusing one changes how updates are applied.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>Login </h1>\r\n");
        builder.AddMarkupContent(1, "<h4>Use a local account to login.</h4>\r\n");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "error");
        builder.AddContent(4, loginError);
        // The non-breaking space means the error span always has content, even when loginError is
        // empty.
        builder.AddContent(5, "\u00A0");
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n");

        builder.OpenComponent<Input>(7);
        builder.AddAttribute(8, "Name", "Email");
        builder.AddAttribute(9, "Type", "email");
        builder.AddAttribute(10, "Value", Credentials.Email);
        builder.AddAttribute(11, "Error", emailError);
        // The order matters: the field is validated first, and only then is allValid rebuilt from
        // the fresh flag.
        builder.AddAttribute(12, "OnInput", EventCallback.Factory.Create<string>(this, e =>
        {
            ValidateEmail(e);
            SetAllValid();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n");

        builder.OpenComponent<Input>(14);
        builder.AddAttribute(15, "Name", "Password");
        builder.AddAttribute(16, "Type", "password");
        builder.AddAttribute(17, "Value", Credentials.Pass);
        builder.AddAttribute(18, "Error", passError);
        builder.AddAttribute(19, "OnInput", EventCallback.Factory.Create<string>(this, e =>
        {
            ValidatePass(e);
            SetAllValid();
        }));
        // Only the password input forwards key presses, so Enter submits from that field alone.
        builder.AddAttribute(20, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyUp));
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\r\n");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "checkbox");
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "type", "checkbox");
        builder.AddAttribute(26, "id", "remember");
        builder.AddAttribute(27, "checked", BindConverter.FormatValue(Credentials.Remember));
        // CreateBinder together with SetUpdatesAttributeName ties the checkbox two ways to
        // Credentials.Remember, the same way @bind does on a checkbox.
        builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, value => Credentials.Remember = value, Credentials.Remember));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n    ");
        builder.AddMarkupContent(30, "<label for=\"remember\">Remember me?</label>");
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n");

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "disabled", !allValid);
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Post));
        builder.AddContent(35, "Log in");
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n");
        builder.AddMarkupContent(37, "<a href=\"auth/forgot\">Forgot your password?</a>\r\n\r\n");

        builder.OpenComponent<PageTitle>(38);
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(title => title.AddContent(40, "Cyralor B2B - Login")));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        http = pubHttp.Client;
    }

    /// <summary>
    /// For example, emailValid true and passValid false gives false, so the button stays disabled.
    /// </summary>
    private void SetAllValid()
        => allValid = emailValid && passValid;

    private void ValidateEmail(string value)
    {
        Credentials.Email = value;
        // The validator receives the property name and the value, and its Message is shown as the
        // input's Error.
        var result = validator.Validate("Email", Credentials.Email);
        emailValid = result.IsValid;
        emailError = result.Message;
    }

    private void ValidatePass(string value)
    {
        Credentials.Pass = value;
        var result = validator.Validate("Pass", Credentials.Pass);
        passValid = result.IsValid;
        passError = result.Message;
    }

    private async Task Post()
    {
        var response = await http.PostAsJsonAsync("api/auth/login", Credentials);

        // For a non-success status the body is not read, and the generic message is shown.
        if(!response.IsSuccessStatusCode)
        {
            loginError = "Invalid login attempt";
            return;
        }

        // Reading the body runs inside GetResultAsync, and Match maps its Exception branch to
        // null. A body that fails to deserialize therefore ends in the same null check as a JSON
        // null body.
        var login = await ResultHelpers.GetResultAsync(async () =>
        {
            return await response.Content.ReadFromJsonAsync<LoginResponse>();
        });

        var result = login.Match(
            (LoginResponse lr) => lr,
            (Exception ex) => null);
        if(result == null)
        {
            loginError = "Invalid login attempt";
            return;
        }
        // LockedOut is checked before Success, so the lockout message wins whenever it is set.
        if(result.LockedOut)
        {
            loginError = "Acount locked";
            return;
        }
        if(result.Success)
        {
            // With forceLoad set to true, the browser loads the account page from the server
            // instead of using client-side routing.
            nav.NavigateTo("account", true);
            return;
        }
        else
        {
            loginError = "Invalid login attempt";
            return;
        }
    }

    public async Task KeyUp(KeyboardEventArgs e)
    {
        // allValid is checked here because the keyboard path bypasses the disabled button.
        if ((e.Key == "Enter" || e.Key == "Return") && allValid)
        {
            await Post();
        }
    }
}
