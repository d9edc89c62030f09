/*
 * Admin-only page for editing one user's name, email, phone, email-confirmed flag, role and linked
 * account, identified by the UserId route value. OnParametersSetAsync loads the user's options,
 * the role list and the account list in parallel, replaces null names and phone with empty
 * strings, then validates every field so the error texts and allValid match the loaded data. Each
 * text input's OnInput passes the typed value through a Validate method, which writes it into
 * options and stores a validity flag and error message, then recomputes allValid. The Save button
 * stays disabled until all four fields are valid and an account is chosen; UpdateUser then posts
 * options and returns to the user list on success.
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
[Route("/admin/edit-user/{UserId}")]
public class EditUser : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element and markup tag so that style rules scoped to this
    /// attribute apply to them.
    /// </summary>
    private const string CssScope = "b-ph4jaf8tor";

    [Inject]
    NavigationManager nav { get; set; }

    [Inject]
    SessionData session { get; set; }

    [Inject]
    HttpClient http { get; set; }

    [Parameter]
    public string UserId { get; set; }

    /// <summary>
    /// Stays null until OnParametersSetAsync finishes, and the render shows the Loader while it is
    /// null; afterwards it holds the edited values that UpdateUser posts.
    /// </summary>
    private EditUserOptions options;

    private List<string> roles = new List<string>();

    private List<AccountInfo> accounts = new();

    /// <summary>
    /// A fresh id for each component instance, shared by the label's for attribute and the
    /// checkbox's id so that clicking the label toggles the box.
    /// </summary>
    private string checkboxId = Helpers.Base64Guid();

    private EditUserValidator validator = new();

    /// <summary>
    /// All four flags start false, and SetAllValid ANDs them into allValid, which gates the Save
    /// button.
    /// </summary>
    private bool firstNameValid = false;
    private bool lastNameValid = false;
    private bool emailValid = false;
    private bool phoneValid = false;
    private bool allValid = false;

    /// <summary>
    /// Passed as the Error of each Input component; they stay empty until the matching field has
    /// been validated.
    /// </summary>
    private string firstNameError = "";
    private string lastNameError = "";
    private string emailError = "";
    private string phoneError = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-full pad2");
        builder.AddAttribute(2, CssScope);
        // Shows the Loader until loading completes, and for good when UserId is empty, because
        // options is then never set.
        if (options == null)
        {
            builder.OpenComponent<Loader>(3);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");
            builder.AddAttribute(6, CssScope);
            builder.AddMarkupContent(7, $"<h1 {CssScope}>Edit User</h1>");

            // Each call takes its own outer sequence number, 8 to 11, and AddInput opens a region
            // so its inner numbers 0 to 5 don't clash between the four inputs.
            AddInput(builder, 8, "First Name", "text", options.FirstName, firstNameError, ValidateFirstName);
            AddInput(builder, 9, "Last Name", "text", options.LastName, lastNameError, ValidateLastName);
            AddInput(builder, 10, "Email", "email", options.Email, emailError, ValidateEmail);
            AddInput(builder, 11, "Phone", "text", options.Phone, phoneError, ValidatePhone);

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "form-grid");
            builder.AddAttribute(14, CssScope);

            builder.OpenElement(15, "label");
            builder.AddAttribute(16, "for", checkboxId);
            builder.AddAttribute(17, CssScope);
            builder.AddMarkupContent(18, $"<strong {CssScope}>Email Confirmed</strong>");
            builder.CloseElement();

            builder.OpenElement(19, "input");
            builder.AddAttribute(20, "type", "checkbox");
            builder.AddAttribute(21, "id", checkboxId);
            builder.AddAttribute(22, "checked", BindConverter.FormatValue(options.EmailConfirmed));
            // The binder writes the checkbox's boolean into options.EmailConfirmed, and
            // SetUpdatesAttributeName marks checked as the attribute this handler updates so that
            // the renderer keeps the DOM state in step.
            builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => options.EmailConfirmed = value, options.EmailConfirmed));
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(24, CssScope);
            builder.CloseElement();

            builder.AddMarkupContent(25, $"<strong {CssScope}>Role</strong>");
            builder.OpenElement(26, "select");
            builder.AddAttribute(27, "value", BindConverter.FormatValue(options.Role));
            builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, value => options.Role = value, options.Role));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(29, CssScope);
            foreach (var role in roles)
            {
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "value", role);
                // Marks the option equal to the current role, so the loaded role is shown as
                // selected on the first render.
                builder.AddAttribute(32, "selected", role == options.Role);
                builder.AddAttribute(33, CssScope);
                builder.AddContent(34, role);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(35, $"<strong {CssScope}>Sage Account</strong>");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "account-field");
            builder.AddAttribute(38, CssScope);
            builder.OpenElement(39, "button");
            // Hands the loaded accounts and the AccountSelected callback to the session's account
            // picker, which reports the choice back through that callback.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => session.ShowAccountPicker(accounts, AccountSelected)));
            builder.AddAttribute(41, CssScope);
            builder.AddContent(42, "Choose Sage Account");
            builder.CloseElement();
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, CssScope);
            builder.AddContent(45, options.SageAccount ?? "None Selected");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(46, "button");
            // For example, with all four fields valid but SageAccount null, this evaluates to true
            // and the button stays disabled.
            builder.AddAttribute(47, "disabled", !allValid || string.IsNullOrEmpty(options.SageAccount));
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateUser));
            builder.AddAttribute(49, CssScope);
            builder.AddContent(50, "Save Changes");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenComponent<PageTitle>(51);
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Cyralor B2B - Edit User")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs the field's validate action, which stores the value and its error, and then
    /// SetAllValid, so the re-render that follows the event shows the new error and the updated
    /// state of the Save button.
    /// </summary>
    private void AddInput(RenderTreeBuilder builder, int sequence, string name, string type, string value, string error, Action<string> validate)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Input>(0);
        builder.AddAttribute(1, "Name", name);
        builder.AddAttribute(2, "Type", type);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "Error", error);
        builder.AddAttribute(5, "OnInput", EventCallback.Factory.Create<string>(this, e =>
        {
            validate(e);
            SetAllValid();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnParametersSetAsync()
    {
        // With no id, the method returns before loading anything.
        if (string.IsNullOrEmpty(UserId))
        {
            return;
        }

        var optionsTask = http.GetFromJsonAsync<EditUserOptions>($"api/admin/edit_user_options?id={UserId}");
        var rolesTask = http.GetFromJsonAsync<List<string>>("api/admin/get_all_roles");
        var accountsTask = http.GetFromJsonAsync<List<AccountInfo>>("api/admin/get_all_sage_accounts");

        // The three requests run at the same time; the awaits after WhenAll only read results that
        // are already complete, and a failure in any request is rethrown here.
        await Task.WhenAll(optionsTask, rolesTask, accountsTask);

        options = await optionsTask;
        roles = await rolesTask;
        accounts = await accountsTask;

        // Null names and phone become empty strings before they are validated and bound; Email is
        // left as loaded.
        options.FirstName = options.FirstName ?? "";
        options.LastName = options.LastName ?? "";
        options.Phone = options.Phone ?? "";

        // Validating the loaded values sets the flags and messages before the first full render;
        // without this step, Save would stay disabled until every field had been edited.
        ValidateFirstName(options.FirstName);
        ValidateLastName(options.LastName);
        ValidateEmail(options.Email);
        ValidatePhone(options.Phone);
        SetAllValid();

        StateHasChanged();
    }

    private void SetAllValid()
    {
        allValid = firstNameValid && lastNameValid && emailValid && phoneValid;
    }

    private void ValidateFirstName(string value)
    {
        options.FirstName = value;
        (firstNameValid, firstNameError) = validator.Validate("FirstName", value);
    }

    private void ValidateLastName(string value)
    {
        options.LastName = value;
        (lastNameValid, lastNameError) = validator.Validate("LastName", value);
    }

    private void ValidateEmail(string value)
    {
        options.Email = value;
        (emailValid, emailError) = validator.Validate("Email", value);
    }

    private void ValidatePhone(string value)
    {
        options.Phone = value;
        (phoneValid, phoneError) = validator.Validate("Phone", value);
    }

    /// <summary>
    /// Stores only the account number. StateHasChanged is needed because the callback comes through
    /// the session's picker rather than through an event of this component, so no re-render happens
    /// on its own.
    /// </summary>
    private void AccountSelected(AccountInfo accountInfo)
    {
        options.SageAccount = accountInfo.AccountNumber;
        StateHasChanged();
    }

    /// <summary>
    /// A non-success status and an HttpRequestException both show the same notification and keep
    /// the admin on the page. Only a successful post navigates back to the user list.
    /// </summary>
    private async void UpdateUser()
    {
        try
        {
            var result = await http.PostAsJsonAsync<EditUserOptions>("api/admin/update_user_options", options);
            if (!result.IsSuccessStatusCode)
            {
                session.ShowNotifiction("Error", "An error occurred when updating the user");
                return;
            }
            nav.NavigateTo("admin/manage-users");
        }
        catch (HttpRequestException)
        {
            session.ShowNotifiction("Error", "An error occurred when updating the user");
        }
    }
}
