/*
 * Carries the title, message, button set and optional callbacks for one modal dialog, defaulting
 * to an empty message with an Ok button.
 */
using Website.Shared;

namespace Website.Client.Services
{
    public class DialogInfo
    {
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public DialogButtons Buttons { get; set; } = DialogButtons.Ok;
        public Action? OkYesCallback { get; set; }
        public Action? CancelNoCallback { get; set; }
    }
}
