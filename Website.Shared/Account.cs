/*
 * Data shared by client and server for sign-in and a trade account. Credentials carries the login
 * details, LoginResponse reports success and lockout as two separate flags, and AccountInfo holds
 * the account's hold state, balance and credit limit.
 */
namespace Website.Shared
{
    public class AccountInfo
    {
        public long AccountId { get; set; }
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public string DealerCode { get; set; }
        public string CountryCode2 { get; set; }
        public bool IsProforma { get; set; }
        public bool IsOnHold { get; set; }
        public decimal Balance { get; set; }
        public decimal CreditLimit { get; set; }
        /// <summary>
        /// Nullable, so an account with no date stored here reads null instead of a default date.
        /// </summary>
        public DateTime? OldestInvoice { get; set; }
    }

    public class Credentials
    {
        public string Email { get; set; }
        public string Pass { get; set; }
        public bool Remember { get; set; }
    }

    public class LoginResponse
    {
        public bool Success { get; set; }
        public bool LockedOut { get; set; }
    }
}
