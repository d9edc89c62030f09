/*
 * Shows a modal dialog each time the injected SessionData raises ModalDialogShown, and renders
 * nothing while hidden. The event handler stores the DialogInfo and shows the dialog. A button
 * press then runs the matching callback, sets closing so the fade-out class applies, and starts a
 * 190 ms one-shot timer that hides the dialog. After each visible render, the first button
 * present, checked in the order Ok, Yes, Cancel, No, is focused through JavaScript. Dispose
 * unsubscribes the handler and disposes the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Website.Client.Services;

namespace Website.Client.Shared
{
    public class ModalDialog : ComponentBase, IDisposable
    {
        private const string CssScope = "b-0gpgrbf7ze";

        [Inject] private IJSRuntime js { get; set; } = null!;
        [Inject] private SessionData session { get; set; } = default!;

        public DialogInfo? DialogInfo { get; set; }

        private bool showDialog;
        private bool closing;
        /// <summary>
        /// Hides the dialog 190 ms after a button press, so the fade-out class stays on the
        /// container for that long.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Kept so that Dispose can remove the exact delegate that OnInitialized subscribed.
        /// </summary>
        private EventHandler<DialogInfo> shown;

        public ModalDialog()
        {
            timer = new System.Timers.Timer(190);
            // With AutoReset false, each Start raises Elapsed once.
            timer.AutoReset = false;
            timer.Elapsed += (o, e) =>
            {
                showDialog = false;
                closing = false;
                StateHasChanged();
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!showDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
            // While closing is set, the dialog stays rendered with fade-out-anim until the timer
            // clears showDialog.
            builder.AddAttribute(1, "class", "container " + (closing ? "fade-out-anim" : ""));
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dialog");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "title");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, DialogInfo!.Title);
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "message");
            builder.AddAttribute(13, CssScope);
            builder.AddContent(14, (MarkupString)DialogInfo.Message);
            builder.CloseElement();

            builder.AddMarkupContent(15, " ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "buttons");
            builder.AddAttribute(18, CssScope);
            // Each button takes six sequence numbers, from sequence to sequence + 5, so the
            // starting values 19, 25, 31 and 37 keep the four buttons' ranges from overlapping.
            if (ShowCancelBtn())
            {
                AddButton(builder, 19, "bgc-red", ExecuteCancel, "cancel-btn", "Cancel");
            }
            if (ShowNoBtn())
            {
                AddButton(builder, 25, "bgc-red", ExecuteCancel, "no-btn", "No");
            }
            if (ShowOkBtn())
            {
                AddButton(builder, 31, "bgc-green", ExecuteOk, "ok-btn", "Ok");
            }
            if (ShowYesBtn())
            {
                AddButton(builder, 37, "bgc-green", ExecuteOk, "yes-btn", "Yes");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Cancel and No both use ExecuteCancel, and Ok and Yes both use ExecuteOk; only the id and
        /// label differ.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, Action onClick, string id, string text)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(sequence + 3, "id", id);
            builder.AddAttribute(sequence + 4, CssScope);
            builder.AddContent(sequence + 5, text);
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // If a new dialog arrives during a fade-out, the pending timer is stopped and closing
            // is cleared, so the earlier close cannot hide the new dialog.
            session.ModalDialogShown += shown = (o, e) =>
            {
                DialogInfo = e;
                timer.Stop();
                closing = false;
                showDialog = true;
                StateHasChanged();
            };
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (showDialog)
            {
                // If Buttons selects none of the four, focusElement is called with an empty id.
                string? btnId = "";
                if (ShowOkBtn())
                {
                    btnId = "ok-btn";
                }
                else if (ShowYesBtn())
                {
                    btnId = "yes-btn";
                }
                else if (ShowCancelBtn())
                {
                    btnId = "cancel-btn";
                }
                else if (ShowNoBtn())
                {
                    btnId = "no-btn";
                }

                // This runs after every render while the dialog is visible, not only after the
                // first render.
                await js.InvokeVoidAsync("focusElement", btnId);
            }
        }

        private void ExecuteOk()
        {
            // closing and the timer are set before the callback runs, so a callback that raises
            // ModalDialogShown again cancels this close through the handler's timer.Stop.
            closing = true;
            timer.Start();
            if (DialogInfo?.OkYesCallback != null)
            {
                DialogInfo.OkYesCallback();
            }
        }

        private void ExecuteCancel()
        {
            closing = true;
            timer.Start();
            if (DialogInfo?.CancelNoCallback != null)
            {
                DialogInfo.CancelNoCallback();
            }
        }

        private bool ShowOkBtn()
        {
            if (DialogInfo == null)
            {
                return false;
            }

            // Buttons is tested as flags, and each Show method checks its own bit, so a value
            // combining Yes and No shows both buttons.
            return (DialogInfo.Buttons & DialogButtons.Ok) == DialogButtons.Ok;
        }

        private bool ShowCancelBtn()
        {
            if (DialogInfo == null)
            {
                return false;
            }

            return (DialogInfo.Buttons & DialogButtons.Cancel) == DialogButtons.Cancel;
        }

        private bool ShowYesBtn()
        {
            if (DialogInfo == null)
            {
                return false;
            }

            return (DialogInfo.Buttons & DialogButtons.Yes) == DialogButtons.Yes;
        }

        private bool ShowNoBtn()
        {
            if (DialogInfo == null)
            {
                return false;
            }

            return (DialogInfo.Buttons & DialogButtons.No) == DialogButtons.No;
        }

        /// <summary>
        /// Removing the handler stops SessionData from calling into this component after disposal.
        /// </summary>
        public void Dispose()
        {
            session.ModalDialogShown -= shown;
            timer.Dispose();
        }

    }
}
