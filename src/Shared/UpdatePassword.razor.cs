/*
 * A change-password form with old, new and confirm fields. Each input in the new or confirm field
 * stores the value, re-validates both fields against each other through UpdatePasswordValidator,
 * and recomputes allValid, which enables the Submit button. Submit takes the email from the
 * signed-in user's claims and posts it with the old and new passwords to api/auth/update_pass. The
 * outcome is reported in a modal dialog, with navigation home after a success.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using System.Security.Claims;
using Website.Client.Services;
using Website.Client.Validation;
using Website.Shared;

namespace Website.Client.Shared;

public class UpdatePassword : ComponentBase {
	[Inject] NavigationManager nav { get; set; }
	[Inject] AuthenticationStateProvider authStateProvider { get; set; }
	[Inject] SessionData session { get; set; }
	[Inject] HttpClient http { get; set; }

	[Parameter] public ClientUser User { get; set; }

	string OldPass { get; set; }
	string NewPass { get; set; } = "";
	string ConfirmNewPass { get; set; } = "";

	string newPassError { get; set; }
	string confirmNewPassError { get; set; }

	/// <summary>
	/// Both start false, so Submit stays disabled until each field has passed validation at least
	/// once.
	/// </summary>
	bool newPassValid { get; set; } = false;
	bool confirmNewPassValid { get; set; } = false;

	bool allValid { get; set; } = false;

	UpdatePasswordValidator validator = new UpdatePasswordValidator();

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "container");
		builder.AddMarkupContent(2, "<h2>Change Password</h2>");

		builder.OpenComponent<Input>(3);
		builder.AddAttribute(4, "Name", "Old Password");
		builder.AddAttribute(5, "Type", "password");
		builder.AddAttribute(6, "Value", OldPass);
		builder.AddAttribute(7, "OnInput", EventCallback.Factory.Create<string>(this, value => {
			OldPass = value;
		}));
		builder.CloseComponent();

		builder.OpenComponent<Input>(8);
		builder.AddAttribute(9, "Name", "New Password");
		builder.AddAttribute(10, "Type", "password");
		builder.AddAttribute(11, "Error", newPassError);
		builder.AddAttribute(12, "Value", NewPass);
		builder.AddAttribute(13, "OnInput", EventCallback.Factory.Create<string>(this, value => {
			// ValidateNewPass stores NewPass first, so the confirm check that follows compares
			// against the value just typed; both are re-checked because a change to either can
			// make or break the match.
			ValidateNewPass(value);
			ValidateConfirmNewPass(ConfirmNewPass);
			SetAllValid();
		}));
		builder.CloseComponent();

		builder.OpenComponent<Input>(14);
		builder.AddAttribute(15, "Name", "Confirm New Password");
		builder.AddAttribute(16, "Type", "password");
		builder.AddAttribute(17, "Error", confirmNewPassError);
		builder.AddAttribute(18, "Value", ConfirmNewPass);
		builder.AddAttribute(19, "OnInput", EventCallback.Factory.Create<string>(this, value => {
			ValidateConfirmNewPass(value);
			// The mirror of the new-password handler: ConfirmNewPass is stored before NewPass is
			// validated against it.
			ValidateNewPass(NewPass);
			SetAllValid();
		}));
		builder.CloseComponent();

		builder.OpenElement(20, "button");
		// Blazor omits a false boolean attribute, so the button is enabled exactly when allValid
		// is true.
		builder.AddAttribute(21, "disabled", !allValid);
		builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
		builder.AddContent(23, "Submit");
		builder.CloseElement();

		builder.CloseElement();
	}

	async Task Submit() {
		AuthenticationState authState = await authStateProvider.GetAuthenticationStateAsync();
		// Only a claim of type "email" identifies the user; without one, a not-logged-in dialog is
		// shown and nothing is posted.
		Claim? emailClaim = authState.User.Claims.FirstOrDefault(i => i.Type == "email");
		if(emailClaim == null) {
			session.ShowModalDialog("Error", "Not logged in", DialogButtons.Ok, null, null);
			return;
		}

		string email = emailClaim.Value!;

		ChangePassRequest req = new ChangePassRequest() {
			Email = email,
			OldPass = OldPass,
			NewPass = NewPass,
		};

		HttpResponseMessage resp = await http.PostAsJsonAsync("api/auth/update_pass", req);
		// Any non-success status produces the same generic error dialog; the response body is not
		// read.
		if(!resp.IsSuccessStatusCode) {
			session.ShowModalDialog("Error", "There was an error updating your password", DialogButtons.Ok, null, null);
			return;
		}

		// Navigation to the home page happens only when the user presses Ok in the success dialog.
		session.ShowModalDialog("Success", "Your password has been updated", DialogButtons.Ok, () => {
			nav.NavigateTo("/");
		}, null);
	}

	// Ok/cancel enabler
	private void SetAllValid() {
		// Takes both flags as computed by the most recent validation; old-password content does
		// not affect the result.
		allValid = newPassValid && confirmNewPassValid;
	}

	// Password
	private void ValidateNewPass(string value) {
		NewPass = value;
		(bool valid, string error) = validator.Validate(nameof(NewPass), value, ConfirmNewPass);
		newPassValid = valid;
		newPassError = error;
	}

	// Confirm Password
	private void ValidateConfirmNewPass(string value) {
		ConfirmNewPass = value;
		(bool valid, string error) = validator.Validate("ConfirmPass", value, NewPass);
		confirmNewPassValid = valid;
		confirmNewPassError = error;
	}
}
