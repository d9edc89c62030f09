/*
 * Renders an admin page that loads every user from the admin API, shows them in a virtualized
 * table, and lets the admin search, create, edit, lock, unlock, reset the password of, or delete a
 * user. OnParametersSetAsync fills users and points filtered at the same list; typing restarts a
 * one-shot timer whose DoSearch handler rebuilds filtered from users. Each row action except edit
 * opens a confirmation dialog through SessionData, and its callback calls the API. On success the
 * callback patches the in-memory list and re-renders, so the full list is never fetched again.
 * Dispose detaches and releases the search timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;
using Website.Shared.Util;

namespace Website.Client.Pages.Admin
{
    /// <summary>
    /// Reachable at this route only for users in the Admin role, and rendered inside MainLayout.
    /// </summary>
    [Route("/admin/manage-users")]
	[Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    public class ManageUsers : ComponentBase, IDisposable
    {

        [Inject] NavigationManager nav { get; set; }
        [Inject] SessionData session { get; set; }
        [Inject] HttpClient http {get; set;}

        /// <summary>
        /// Full user list as returned by the API; lock and unlock edit its objects in place, and
        /// delete removes from it.
        /// </summary>
        private List<ClientUser> users = new List<ClientUser>();
        /// <summary>
        /// Rows the table actually renders; it is the same list instance as users until the first
        /// search replaces it with a new list.
        /// </summary>
        private List<ClientUser> filtered = new List<ClientUser>();
        
        private string searchText = "";
        /// <summary>
        /// One-shot debounce timer, created in OnInitialized and disposed in Dispose.
        /// </summary>
        System.Timers.Timer searchTimer;

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor's diff can match frames across
        /// renders; the row fragment reuses 28 to 81 for every user because each row is its own
        /// fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Before the fetch completes users is empty, so only the loader shows; an API result
            // with no users also leaves the loader showing.
            if (users.Count == 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "page-full pad2");
                builder.OpenComponent<Loader>(2);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "page-full pad2");
                // Sizes the page to the viewport height minus --page-top, giving the table
                // container a bounded height to scroll within.
                builder.AddAttribute(5, "style", "height: calc(100% - var(--page-top));");

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "container");
                builder.AddMarkupContent(8, "<h1>Manage Users</h1>\r\n            ");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "toolbar");

                builder.OpenElement(11, "input");
                builder.AddAttribute(12, "type", "text");
                builder.AddAttribute(13, "placeholder", "Search users...");
                builder.AddAttribute(14, "value", searchText);
                // Each keystroke stores the text and restarts the timer, so DoSearch runs once,
                // 350 ms after the last keystroke; typing "smi" quickly schedules a single search
                // for "smi".
                builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
                {
                    searchText = e.Value as string;
                    searchTimer.Stop();
                    searchTimer.Start();
                }));
                builder.CloseElement();

                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateUser));
                builder.AddContent(18, "Create New User");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "table-container");

                builder.OpenElement(21, "table");
                builder.AddAttribute(22, "class", "orders-table");
                builder.AddMarkupContent(23,
                    "<thead><tr><th>Sage Account</th>" +
                    "<th>Account Name</th>" +
                    "<th>Contact Name</th>" +
                    "<th>Role</th>" +
                    "<th>Email</th>" +
                    "<th>Lock End</th>" +
                    "<th>Email Confirmed</th>" +
                    "<th>&nbsp;</th></tr></thead>");

                builder.OpenElement(24, "tbody");
                // Virtualize renders only the rows in view, taken from filtered, so replacing
                // filtered in DoSearch changes what the table shows.
                builder.OpenComponent<Microsoft.AspNetCore.Components.Web.Virtualization.Virtualize<ClientUser>>(25);
                builder.AddAttribute(26, "Items", filtered);
                builder.AddAttribute(27, "ChildContent", (RenderFragment<ClientUser>)(user => row =>
                {
                    row.OpenElement(28, "tr");
                    // A null LockOutEnd counts as DateTime.MinValue and so as unlocked; an end of
                    // tomorrow gives "locked-row row", while null gives " row".
                    row.AddAttribute(29, "class", ((user.LockOutEnd ?? DateTime.MinValue) > DateTime.Now ? "locked-row" : "") + " row");

                    row.OpenElement(30, "td");
                    row.AddContent(31, user.SageAccount);
                    row.CloseElement();

                    row.OpenElement(32, "td");
                    row.AddContent(33, user.AccountName);
                    row.CloseElement();

                    row.OpenElement(34, "td");
                    row.AddContent(35, user.FirstName + " " + user.LastName);
                    row.CloseElement();

                    row.OpenElement(36, "td");
                    row.AddContent(37, user.Role);
                    row.CloseElement();

                    row.OpenElement(38, "td");
                    row.AddContent(39, user.Email);
                    row.CloseElement();

                    row.OpenElement(40, "td");
                    // A null LockOutEnd leaves the cell empty.
                    row.AddContent(41, user.LockOutEnd);
                    row.CloseElement();

                    row.OpenElement(42, "td");
                    row.AddContent(43, user.EmailConfirmed ? "Yes" : "No");
                    row.CloseElement();

                    row.OpenElement(44, "td");
                    row.OpenElement(45, "div");
                    row.AddAttribute(46, "class", "controls");

                    row.OpenComponent<Icon>(47);
                    row.AddAttribute(48, "Name", Icons.Edit);
                    row.AddAttribute(49, "Focusable", true);
                    row.AddAttribute(50, "Fill", "var(--dark-grey)");
                    row.AddAttribute(51, "Class", "hover-blue hover-pointer");
                    row.AddAttribute(52, "Label", "Edit");
                    row.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditUser(user)));
                    row.CloseComponent();

                    // Shows Lock when the lockout end has passed or is null, and Unlock otherwise;
                    // an end exactly equal to the current time falls to Unlock. The two branches
                    // use different sequence numbers so the diff treats the icons as separate
                    // components.
                    if ((user.LockOutEnd ?? DateTime.MinValue) < DateTime.Now)
                    {
                        row.OpenComponent<Icon>(54);
                        row.AddAttribute(55, "Name", Icons.Lock);
                        row.AddAttribute(56, "Focusable", true);
                        row.AddAttribute(57, "Fill", "var(--dark-grey)");
                        row.AddAttribute(58, "Class", "hover-blue hover-pointer");
                        row.AddAttribute(59, "Label", "Lock");
                        row.AddAttribute(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LockUser(user)));
                        row.CloseComponent();
                    }
                    else
                    {
                        row.OpenComponent<Icon>(61);
                        row.AddAttribute(62, "Name", Icons.Unlock);
                        row.AddAttribute(63, "Focusable", true);
                        row.AddAttribute(64, "Fill", "var(--dark-grey)");
                        row.AddAttribute(65, "Class", "hover-blue hover-pointer");
                        row.AddAttribute(66, "Label", "Unlock");
                        row.AddAttribute(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnlockUser(user)));
                        row.CloseComponent();
                    }

                    row.OpenComponent<Icon>(68);
                    row.AddAttribute(69, "Name", Icons.Password);
                    row.AddAttribute(70, "Focusable", true);
                    row.AddAttribute(71, "Fill", "var(--dark-grey)");
                    row.AddAttribute(72, "Class", "hover-blue hover-pointer");
                    row.AddAttribute(73, "Label", "Reset Password");
                    row.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResetPassword(user)));
                    row.CloseComponent();

                    row.OpenComponent<Icon>(75);
                    row.AddAttribute(76, "Name", Icons.Delete);
                    row.AddAttribute(77, "Focusable", true);
                    row.AddAttribute(78, "Fill", "var(--dark-grey)");
                    row.AddAttribute(79, "Class", "hover-blue hover-pointer");
                    row.AddAttribute(80, "Label", "Delete");
                    row.AddAttribute(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteUser(user)));
                    row.CloseComponent();

                    row.CloseElement();
                    row.CloseElement();
                    row.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The page title is set in both branches, so it appears while loading too.
            builder.OpenComponent<PageTitle>(82);
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(84, "Harborline B2B - Manage Users");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The timer is created here rather than at field initialization, and AutoReset = false
        /// makes each Start fire Elapsed at most once.
        /// </summary>
        protected override void OnInitialized()
        {
            searchTimer = new System.Timers.Timer(350);
            searchTimer.AutoReset = false;
            searchTimer.Elapsed += DoSearch;
        }

        /// <summary>
        /// Stopping first keeps the timer idle until the next keystroke restarts it.
        /// </summary>
        private void DoSearch(object o, EventArgs e)
        {
            this.searchTimer.Stop();
            var terms = SearchHelper.GetTerms(this.searchText);

            // A user is kept when SearchHelper.SearchHit matches the terms against any of its
            // email, first name, last name, id, phone, Sage account or account name.
            var search = from i in users
                         where  SearchHelper.SearchHit(terms,
                                    new List<String>() {i.Email, i.FirstName, i.LastName, i.Id, i.Phone, i.SageAccount, i.AccountName})
                         select i;
            // ToList gives filtered its own list, so from here on users and filtered are separate
            // lists holding the same ClientUser objects.
            this.filtered = search.ToList();
            StateHasChanged();
        }

        /// <summary>
        /// Runs on first render and on every parameter set; each run refetches the full list, shows
        /// it unfiltered and clears the search text.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // The URL is relative, so it resolves against the HttpClient's base address.
            this.users = await http.GetFromJsonAsync<List<ClientUser>>("api/admin/get_all_users");
            filtered = users;
            this.searchText = "";
        }

        private void EditUser(ClientUser user)
        {
            // Relative path, resolved against the app's base URI.
            nav.NavigateTo($"admin/edit-user/{user.Id}");
        }

        /// <summary>
        /// Only opens the dialog; the request is sent by the callback given to ShowModalDialog.
        /// </summary>
        private void LockUser(ClientUser user)
        {
            string message = $"<p>This will lock the {user.Email}.</p>" +
                $"<p>Do you want to continue?</p>";

            session.ShowModalDialog("Lock User", message, DialogButtons.Yes | DialogButtons.No,
                async () =>
                {
                    var result = await http.GetAsync($"api/admin/lock_user?email=" +
                        Uri.EscapeDataString(user.Email));
                    if (!result.IsSuccessStatusCode)
                    {
                        session.ShowNotifiction("Error", "An error occurred locking the user");
                    }
                    else
                    {
                        // Reading the body, or not finding the returned Id in users (First
                        // throws), both end in the catch and report a read error.
                        try
                        {
                            var lockedUser = await result.Content.ReadFromJsonAsync<ClientUser>();
                            var u = users.First(i => i.Id == lockedUser.Id);
                            // Copies the server's values into the stored object; because filtered
                            // holds the same references, the visible row updates too.
                            UpdateUserInfo(u, lockedUser);
                            StateHasChanged();
                            session.ShowNotifiction("Locked", $"Account {user.Email} has been locked");
                        }
                        catch
                        {
                            session.ShowNotifiction("Error", "Error reading client user from response");
                        }
                    }
                });
        }

        /// <summary>
        /// Same flow as LockUser but against the unlock endpoint, with unlock wording.
        /// </summary>
        private void UnlockUser(ClientUser user)
        {
            string message = $"<p>This will unlock the {user.Email}</p>" +
                $"<p>Do you want to continue?</p>";

            session.ShowModalDialog("Unlock User", message, DialogButtons.Yes | DialogButtons.No,
                async () =>
                {
                    var result = await http.GetAsync($"api/admin/unlock_user?email=" + 
                        Uri.EscapeDataString(user.Email));
                    if (!result.IsSuccessStatusCode)
                    {
                        session.ShowNotifiction("Error", "An error occurred unlocking the user");
                    }
                    else
                    {
                        try
                        {
                            // The server returns the updated user, which carries the cleared
                            // lockout end that turns the row's icon back to Lock.
                            var unlockedUser = await result.Content.ReadFromJsonAsync<ClientUser>();
                            var u = users.First(i => i.Id == unlockedUser.Id);
                            UpdateUserInfo(u, unlockedUser);
                            StateHasChanged();
                            session.ShowNotifiction("Unlocked", $"Account {user.Email} has been unlocked");
                        }
                        catch
                        {
                            session.ShowNotifiction("Error", "Error reading client user from response");
                        }
                    }
                });
        }

        /// <summary>
        /// The dialog text warns that deletion is permanent and suggests locking instead.
        /// </summary>
        private void DeleteUser(ClientUser user)
        {
            string message = $"<p>Warning! This will delete the user: {user.Email} permanently.</p>" +
                $"<p>This should only be done as a last resort. Prefer to lock the account instead.</p>" +
                $"<p>Would you like to continue?</p>";
            
            session.ShowModalDialog("Delete User", message, DialogButtons.Yes | DialogButtons.No,
                async () =>
                {
                    // The whole user object is posted as JSON rather than just the email.
                    var result = await http.PostAsJsonAsync<ClientUser>("api/admin/delete_user", user);
                    if (!result.IsSuccessStatusCode)
                    {
                        session.ShowNotifiction("Error", "An error occurred deleting the user");
                    }
                    else
                    {
                        // Removes the object from both lists; while filtered is still the users
                        // instance, the second Remove finds nothing.
                        users.Remove(user);
                        filtered.Remove(user);
                        StateHasChanged();
                        session.ShowNotifiction("User Deleted", "Account: " + user.Email + " has been deleted");
                    }  
                });
        }

        /// <summary>
        /// Posts the user object; on success only a notification is shown and the list is left
        /// unchanged.
        /// </summary>
        private void ResetPassword(ClientUser user)
        {
            string message = $"<p>Send password reset link to {user.Email}?</p>";
            
            session.ShowModalDialog("Reset Password", message, DialogButtons.Yes | DialogButtons.No,
                async () =>
                {
                    var result = await http.PostAsJsonAsync<ClientUser>("api/admin/reset_password", user);
                    if (!result.IsSuccessStatusCode)
                    {
                        session.ShowNotifiction("Error", "An error occurred sending password reset email");
                    }
                    else
                    {
                        session.ShowNotifiction("Password Reset", $"The password reset email has been succesfully sent");
                    }  
                });
        }

        /// <summary>
        /// Detaching DoSearch and disposing the timer keeps a pending debounce from reaching this
        /// component after it leaves the page.
        /// </summary>
        public void Dispose()
        {
            searchTimer.Elapsed -= DoSearch;
            searchTimer.Dispose();
        }

        /// <summary>
        /// Only email, names, lockout end, phone and Sage account are copied; Id, AccountName, Role
        /// and EmailConfirmed keep their stored values.
        /// </summary>
        private void UpdateUserInfo(ClientUser storedUser, ClientUser newUser)
        {
            storedUser.Email = newUser.Email;
            storedUser.FirstName = newUser.FirstName;
            storedUser.LastName = newUser.LastName;
            storedUser.LockOutEnd = newUser.LockOutEnd;
            storedUser.Phone = newUser.Phone;
            storedUser.SageAccount = newUser.SageAccount;
        }

        private void CreateUser()
        {
            // Absolute path, unlike the relative path used by EditUser.
            nav.NavigateTo("/admin/create-user");
        }
    }
}
