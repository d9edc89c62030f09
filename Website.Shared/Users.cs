namespace Website.Shared
{
    /// <summary>A shop user as the client shows and edits it.</summary>
    public class ClientUser
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string SageAccount { get; set; }
        public string AccountName { get; set; }
        public string Role { get; set; }
        public DateTime? LockOutEnd { get; set; }
        public bool EmailConfirmed { get; set; }
    }

    /// <summary>What an admin may change of a user; the server hands out its Id and takes it back.</summary>
    public class EditUserOptions
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public bool EmailConfirmed { get; set; }
        public string Role { get; set; }
        public string SageAccount { get; set; }
    }

    /// <summary>One row of a tab-separated user upload.</summary>
    public class ImportUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string AccountCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
    }

    /// <summary>Sets a user's password with the one-time token mailed to them (invite or reset).</summary>
    public class ConfirmUserOptions
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Pass { get; set; }
        public string Token { get; set; }
    }

    public class ChangePassRequest
    {
        public string Email { get; set; }
        public string OldPass { get; set; }
        public string NewPass { get; set; }
    }

    public class ChangeEmailRequest
    {
        public string OldEmail { get; set; }
        public string NewEmail { get; set; }
    }
}
