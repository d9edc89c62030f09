/*
 * Renders the admin's create-user form by hand: five Input components whose OnInput handlers copy
 * the typed value into user or verifyEmail and run CreateUserValidator, storing a valid flag and
 * error text per field. The button stays disabled until all five flags are true. Phone starts
 * valid while the other four start invalid, so an untouched phone field never blocks the button.
 * Create posts user to the server. On success it moves to the manage-users page; on failure it
 * shows a notification and stays.
 */
using System.Net.Http.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Website.Client.Services;
using Website.Client.Shared;
using Website.Client.Validation;
using Website.Shared;

namespace Website.Client.Pages.Admin;

[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/admin/create-user")]
public class CreateUser : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to each element so that CSS rules scoped by this attribute apply
    /// to them.
    /// </summary>
    private const string CssScope = "b-ph4jaf8tor";

    [Inject]
    NavigationManager nav { get; set; }

    [Inject]
    SessionData session { get; set; }

    [Inject]
    HttpClient http { get; set; }

    /// <summary>
    /// The form sets only these four fields; the rest of ClientUser is posted with its default
    /// values.
    /// </summary>
    private ClientUser user = new() { FirstName = "", LastName = "", Email = "", Phone = "" };

    /// <summary>
    /// Held apart from user: it is only compared with user.Email and is never posted.
    /// </summary>
    private string verifyEmail = "";

    private CreateUserValidator validator = new();

    private bool firstNameValid = false;
    private bool lastNameValid = false;
    private bool emailValid = false;
    private bool verifyEmailValid = false;
    private bool phoneValid = true;

    private string firstNameError = "";
    private string lastNameError = "";
    private string emailError = "";
    private string verifyEmailError = "";
    private string phoneError = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-full pad2");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container");
        builder.AddAttribute(5, CssScope);
        builder.AddMarkupContent(6, $"<h1 {CssScope}>Create User</h1>");

        AddInput(builder, 7, "First Name", "text", user.FirstName, firstNameError, ValidateFirstName);
        AddInput(builder, 8, "Last Name", "text", user.LastName, lastNameError, ValidateLastName);
        AddInput(builder, 9, "Email", "email", user.Email, emailError, ValidateEmail);
        AddInput(builder, 10, "Verify Email", "email", verifyEmail, verifyEmailError, ValidateVerifyEmail);
        AddInput(builder, 11, "Phone", "text", user.Phone, phoneError, ValidatePhone);

        builder.OpenElement(12, "button");
        // When the value is true, Blazor renders disabled; when it is false, it drops the
        // attribute. For example, four valid fields plus one invalid one give true, so the button
        // is disabled.
        builder.AddAttribute(13, "disabled", !(firstNameValid && lastNameValid && emailValid && verifyEmailValid && phoneValid));
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
        builder.AddAttribute(15, CssScope);
        builder.AddContent(16, "Create User");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<PageTitle>(17);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Cyralor B2B - Create User")));
        builder.CloseComponent();
    }

    private void AddInput(RenderTreeBuilder builder, int sequence, string name, string type, string value, string error, Action<string> validate)
    {
        // The region gives each Input its own sequence space, so inner numbers 0 to 5 repeat
        // across the five calls without clashing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<Input>(0);
        builder.AddAttribute(1, "Name", name);
        builder.AddAttribute(2, "Type", type);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "Error", error);
        // validate runs on every input event. Because the callback is bound to this, the page
        // re-renders afterwards and shows the new errors and button state.
        builder.AddAttribute(5, "OnInput", EventCallback.Factory.Create<string>(this, validate));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void ValidateFirstName(string value)
    {
        user.FirstName = value;
        (firstNameValid, firstNameError) = validator.Validate("FirstName", value);
    }

    private void ValidateLastName(string value)
    {
        user.LastName = value;
        (lastNameValid, lastNameError) = validator.Validate("LastName", value);
    }

    // Each email is checked against the other, so a change to either re-checks both.
    private void ValidateEmail(string value)
    {
        user.Email = value;
        ValidateEmails();
    }

    private void ValidateVerifyEmail(string value)
    {
        verifyEmail = value;
        ValidateEmails();
    }

    private void ValidateEmails()
    {
        (emailValid, emailError) = validator.Validate("Email", user.Email, verifyEmail);
        (verifyEmailValid, verifyEmailError) = validator.Validate("VerifyEmail", verifyEmail, user.Email);
    }

    private void ValidatePhone(string value)
    {
        user.Phone = value;
        (phoneValid, phoneError) = validator.Validate("Phone", value);
    }

    private async Task Create()
    {
        // Posts the whole ClientUser, including the fields the form never sets.
        var result = await http.PostAsJsonAsync<ClientUser>("api/admin/create_user", user);
        if (!result.IsSuccessStatusCode)
        {
            // On a non-success status the form keeps its values, so the admin can try again.
            session.ShowNotifiction("Error", "An error occurred when creating the user");
            return;
        }
        // The relative path resolves against the app's base URI.
        nav.NavigateTo("admin/manage-users");
    }
}
