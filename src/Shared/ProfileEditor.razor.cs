/*
 * Edits a user's first name, last name and phone and posts the whole User to the server. Each
 * Validate method writes its value into User and stores the validator's flag and message for that
 * field. SetAllValid then combines the three flags into allValid. Every parameter set revalidates
 * all three fields, so the flags always describe the User passed in.
 */
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using Website.Shared;
using Website.Client.Validation;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public partial class ProfileEditor
    {
        [Inject] private SessionData session { get; set; }
        [Inject] private HttpClient http { get; set; }

        [Parameter] public ClientUser User { get; set; }

        ProfileValidator validator = new();

        bool firstNameValid;
        string firstNameError = "";
        bool lastNameValid;
        string lastNameError = "";
        bool phoneValid;
        string phoneError = "";
        bool allValid;

        
        protected override void OnParametersSet()
        {
            // A missing field is validated as an empty string, and that empty string is stored
            // back into User.
            ValidateFirstName(User?.FirstName ?? "");
            ValidateLastName(User?.LastName ?? "");
            ValidatePhone(User?.Phone ?? "");
            SetAllValid();
        }
        
        /// <summary>
        /// Posts the whole User object, whatever allValid says; a non-success status shows the
        /// error dialog and returns before the success dialog.
        /// </summary>
        async Task UpdateProfile()
        {
            var response = await http.PostAsJsonAsync("api/auth/update_profile", User);
            if (!response.IsSuccessStatusCode)
            {
                session.ShowModalDialog("Error", "Could not update profile data", DialogButtons.Ok);
                return;
            }
            session.ShowModalDialog("Success", "Profile updated", DialogButtons.Ok);
        }

        private void SetAllValid()
        {
            allValid = firstNameValid && lastNameValid && phoneValid;
        }

        void ValidateFirstName(string value)
        {
            User.FirstName = value;
            (firstNameValid, firstNameError) = validator.Validate("FirstName", value);
        }

        void ValidateLastName(string value)
        {
            User.LastName = value;
            (lastNameValid, lastNameError) = validator.Validate("LastName", value);
        }

        void ValidatePhone(string value)
        {
            User.Phone = value;
            (phoneValid, phoneError) = validator.Validate("Phone", value);
        }

    }
}
