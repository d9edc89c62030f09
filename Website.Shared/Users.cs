namespace Website.Shared
{
    /// <summary>A shop user as the account screens show and edit it.</summary>
    public class ClientUser
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string SageAccount { get; set; }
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
