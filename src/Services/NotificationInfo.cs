/*
 * Holds one notification's title and message, a Base64 GUID Id generated per instance, and a flag
 * marking it while it is being removed.
 */
using Website.Shared;

namespace Website.Client.Services
{
    public class NotificationInfo
    {
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public string Id { get; set; } = Helpers.Base64Guid();
        public bool BeingRemoved { get; set; } = false;
        public static NotificationInfo Build(string title, string message) { return new NotificationInfo { Title = title, Message = message}; }
    }
}
