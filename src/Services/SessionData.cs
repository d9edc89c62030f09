/*
 * Acts as a shared hub for the client UI. It holds the basket and exposes events through which any
 * component can ask another to open the main menu, zoom an image, show a notification, show a
 * modal dialog or pick an account. Each Show or Fire method only raises its event with the given
 * data, so nothing happens when no component has subscribed.
 */
using Website.Shared;

namespace Website.Client.Services
{
    public class SessionData
    {
        /// <summary>
        /// Starts with an empty item list so readers can use BasketItems before the first
        /// assignment.
        /// </summary>
        private BasketClient basket = new()
        {
            BasketItems = new()
        };
        public BasketClient Basket
        { 
            get => basket;
            // Only replacing the whole basket raises BasketChanged; changes made inside the
            // current basket do not.
            set { basket = value; BasketChanged?.Invoke(this, null!); }
        }
        public event System.EventHandler? BasketChanged;

        public event System.EventHandler? MainMenuOpened;
        public void FireMainMenuOpened(object sender) { MainMenuOpened?.Invoke(sender, null!); }

        public event System.EventHandler<(List<StockItemImage>, StockItemImage)>? RequestShowZoomImage;
        public void ShowZoomImage(List<StockItemImage> images, StockItemImage selected) { RequestShowZoomImage?.Invoke(null, (images, selected)); }

        public event System.EventHandler<NotificationInfo>? NotificationShown;
        /// <summary>
        /// Each call builds a new NotificationInfo, so each notification gets its own Id.
        /// </summary>
        public void ShowNotifiction(string title, string message) { NotificationShown?.Invoke(null, NotificationInfo.Build(title, message)); }

        public event System.EventHandler<DialogInfo>? ModalDialogShown;
        /// <summary>
        /// Both callbacks default to null for dialogs that need no response handling.
        /// </summary>
        public void ShowModalDialog(string title, string message, DialogButtons buttons, Action? OkYesCallback = null, Action? CancelNoCallback = null)
        { ModalDialogShown?.Invoke(null, new DialogInfo() { Title = title, Message = message, Buttons = buttons, OkYesCallback = OkYesCallback, CancelNoCallback = CancelNoCallback }); }
        public void ShowModalDialog(DialogInfo dialogInfo) { ModalDialogShown?.Invoke(null, dialogInfo); }

        public event System.EventHandler<(List<AccountInfo>, Action<AccountInfo>)>? AccountPickerShown;
        public void ShowAccountPicker(List<AccountInfo> accounts, Action<AccountInfo> selectedCallback) { AccountPickerShown?.Invoke(null, (accounts, selectedCallback)); }
    }
}
