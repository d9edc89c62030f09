/*
 * Lets a signed-in user view and edit their account profile. OnInitializedAsync copies the current
 * user's values from ClientUserProvider into local fields and clears PageLoading. BuildRenderTree
 * then swaps the spinner for two cards. The left card shows the avatar and an image upload
 * control. The right card holds text fields and a color picker that write straight back into those
 * fields. UploadFiles sends a new image to the server and replaces the avatar URL. SaveChanges
 * copies the edited fields onto the shared user object, posts it, and asks NavBar to refresh.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http.Json;
using System.Security;
using Website.Client.Services;
using Website.Client.Shared;
using static Website.Client.Shared.PersonCard;
using Website.Shared.Models;
using Website.Shared.Models.Database;

namespace Website.Client.Pages.Personal
{
    [Authorize]
    [Route("/personal/account")]
    public class Account : ComponentBase
    {
        /// <summary>
        /// Local copies of the user's profile values. The inputs edit these, and they reach
        /// UserProvider.User only when SaveChanges runs.
        /// </summary>
        string Name;
        /// <summary>
        /// Starts empty on every load rather than being read from the user, so SaveChanges treats
        /// any non-empty value as an edit.
        /// </summary>
        string BMToken;
        string Description;
        string ProfileColor;
        string AvatarImageURL;

        bool test = true;

        [Inject]
        ISnackbar Snackbar { get; set; }

        [Inject]
        private ClientUserProvider UserProvider { get; set; }

        [Inject]
        HttpClient httpClient { get; set; }

        [Inject]
        NavigationManager navMan { get; set; }

        /// <summary>
        /// Keeps the spinner on screen until OnInitializedAsync finishes. If the user is sent to
        /// login, it stays true, so only the spinner is ever drawn.
        /// </summary>
        bool PageLoading = true;

        /// <summary>
        /// Shared inline style for all four profile inputs and the color picker.
        /// </summary>
        private const string FieldStyle = "background-color: transparent;color: white";

        /// <summary>
        /// SVG path markup passed to the upload button as its StartIcon.
        /// </summary>
        private const string UploadIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM14 13v4h-4v-4H7l5-5 5 5h-3z\"/>";

        /// <summary>
        /// Sequence numbers are fixed constants so Blazor's diff can match each position between
        /// renders. Each nested RenderFragment has its own numbering, which is why the avatar image
        /// fragment can start again at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"~/site.css\" rel=\"stylesheet\">\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            // The content is drawn only when AuthorizeView finds an authorized user, adding a
            // render-time check on top of the [Authorize] route attribute.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => page =>
            {
                // Returning after the spinner skips the rest of the page, so the cards never
                // render with unloaded fields.
                if (PageLoading)
                {
                    page.OpenComponent<MudProgressCircular>(3);
                    page.AddAttribute(4, "Color", Color.Primary);
                    page.AddAttribute(5, "Style", "height:300px;width:300px;margin-left: 40%;margin-top: 10%");
                    page.AddAttribute(6, "Indeterminate", true);
                    page.CloseComponent();
                    return;
                }

                page.OpenComponent<MudText>(7);
                page.AddAttribute(8, "Typo", Typo.h5);
                page.AddAttribute(9, "Color", Color.Primary);
                page.AddAttribute(10, "Class", "mb-4");
                page.AddAttribute(11, "ChildContent", (RenderFragment)(title => title.AddContent(12, "Account")));
                page.CloseComponent();

                // At md width the two cards take 3 and 9 of the grid's 12 columns. On xs each
                // takes all 12 and they stack.
                page.OpenComponent<MudGrid>(14);
                page.AddAttribute(15, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(16);
                    grid.AddAttribute(17, "xs", 12);
                    grid.AddAttribute(18, "sm", 6);
                    grid.AddAttribute(19, "md", 3);
                    grid.AddAttribute(20, "ChildContent", (RenderFragment)RenderPublicProfile);
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(71);
                    grid.AddAttribute(72, "xs", 12);
                    grid.AddAttribute(73, "sm", 8);
                    grid.AddAttribute(74, "md", 9);
                    grid.AddAttribute(75, "ChildContent", (RenderFragment)RenderProfileDetails);
                    grid.CloseComponent();
                }));
                page.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderPublicProfile(RenderTreeBuilder item)
        {
            item.OpenComponent<MudCard>(21);
            item.AddAttribute(22, "Elevation", 15);
            item.AddAttribute(23, "Style", "height: 100%");
            item.AddAttribute(24, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(25);
                card.AddAttribute(26, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(27);
                    header.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, "Public Profile")));
                    header.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(31);
                card.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(33, "div");
                    content.AddAttribute(34, "class", "d-flex justify-center mb-4");
                    content.OpenComponent<MudAvatar>(35);
                    content.AddAttribute(36, "Color", Color.Dark);
                    content.AddAttribute(37, "Variant", Variant.Outlined);
                    // The image source is read when this fragment renders, so a new AvatarImageURL
                    // appears only after a re-render.
                    content.AddAttribute(38, "ChildContent", (RenderFragment)(image => { image.OpenComponent<MudImage>(0); image.AddAttribute(1, "Src", AvatarImageURL); image.CloseComponent(); }));
                    content.AddAttribute(39, "Style", "height:100px; width:100px;");
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenComponent<MudText>(41);
                    content.AddAttribute(42, "Align", Align.Center);
                    content.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, Name)));
                    content.CloseComponent();

                    content.OpenComponent<MudText>(46);
                    content.AddAttribute(47, "Align", Align.Center);
                    // This line is fixed text and does not depend on the user's data.
                    content.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Server Admin")));
                    content.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<MudCardActions>(51);
                card.AddAttribute(52, "Class", "justify-center");
                card.AddAttribute(53, "Style", "position:relative; top:-10px;");
                card.AddAttribute(54, "ChildContent", (RenderFragment)(actions =>
                {
                    // The file input is hidden. It is opened through the label-rendered button
                    // below, whose for attribute matches this id.
                    actions.OpenComponent<InputFile>(55);
                    actions.AddAttribute(56, "id", "fileInput112");
                    // UploadFiles returns void, so the callback's automatic re-render happens at
                    // its first await, before the upload completes.
                    actions.AddAttribute(57, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadFiles));
                    actions.AddAttribute(58, "hidden", true);
                    actions.AddAttribute(59, "multiple", false);
                    // The accept list only narrows what the browser's file dialog offers.
                    actions.AddAttribute(60, "accept", ".jpg, .jpeg, .png, .gif");
                    actions.CloseComponent();

                    actions.OpenComponent<MudButton>(62);
                    // Rendering the button as a label means a click on it activates the hidden
                    // input named by its for attribute.
                    actions.AddAttribute(63, "HtmlTag", "label");
                    actions.AddAttribute(64, "Variant", Variant.Filled);
                    actions.AddAttribute(65, "Color", Color.Primary);
                    actions.AddAttribute(66, "StartIcon", UploadIcon);
                    actions.AddAttribute(67, "for", "fileInput112");
                    actions.AddAttribute(68, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(69, "\r\n                                Upload Image\r\n                            ")));
                    actions.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }

        /// <summary>
        /// Each input uses a Value plus ValueChanged pair as a manual two-way binding. The callback
        /// sets the field, and because its receiver is this component, the component re-renders.
        /// </summary>
        private void RenderProfileDetails(RenderTreeBuilder item)
        {
            item.OpenComponent<MudCard>(76);
            item.AddAttribute(77, "Elevation", 15);
            item.AddAttribute(78, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(79);
                card.AddAttribute(80, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(81);
                    header.AddAttribute(82, "ChildContent", (RenderFragment)(text => text.AddContent(83, "Profile Details")));
                    header.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(85);
                card.AddAttribute(86, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudGrid>(87);
                    content.AddAttribute(88, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Every item is md 6, so the four inputs sit two per row at md and above
                        // and stack at xs.
                        grid.OpenComponent<MudItem>(89);
                        grid.AddAttribute(90, "xs", 12);
                        grid.AddAttribute(91, "md", 6);
                        grid.AddAttribute(92, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<MudTextField<string>>(93);
                            field.AddAttribute(94, "Style", FieldStyle);
                            field.AddAttribute(95, "Label", "Display Name");
                            field.AddAttribute(96, "Value", Name);
                            field.AddAttribute(97, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Name = value));
                            field.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(99);
                        grid.AddAttribute(100, "xs", 12);
                        grid.AddAttribute(101, "md", 6);
                        grid.AddAttribute(102, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<MudTextField<string>>(103);
                            field.AddAttribute(104, "Style", FieldStyle);
                            field.AddAttribute(105, "Label", "BM Token");
                            field.AddAttribute(106, "HelperText", "Your personal BM token to push bans to");
                            // Password input type masks the token on screen.
                            field.AddAttribute(107, "InputType", InputType.Password);
                            field.AddAttribute(108, "Value", BMToken);
                            field.AddAttribute(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => BMToken = value));
                            field.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(111);
                        grid.AddAttribute(112, "xs", 12);
                        grid.AddAttribute(113, "md", 6);
                        grid.AddAttribute(114, "ChildContent", (RenderFragment)(field =>
                        {
                            field.OpenComponent<MudTextField<string>>(115);
                            field.AddAttribute(116, "Style", FieldStyle);
                            field.AddAttribute(117, "Label", "Description");
                            field.AddAttribute(118, "HelperText", "What you want other admins to know about you!");
                            field.AddAttribute(119, "Value", Description);
                            field.AddAttribute(120, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Description = value));
                            field.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(122);
                        grid.AddAttribute(123, "xs", 12);
                        grid.AddAttribute(124, "md", 6);
                        grid.AddAttribute(125, "ChildContent", (RenderFragment)(field =>
                        {
                            // Binds through Text/TextChanged, so ProfileColor holds the picker's
                            // text form of the color.
                            field.OpenComponent<MudColorPicker>(126);
                            field.AddAttribute(127, "ShowAlpha", false);
                            field.AddAttribute(128, "Style", FieldStyle);
                            field.AddAttribute(129, "Label", "Basic Color Picker");
                            field.AddAttribute(130, "Placeholder", "Select Color");
                            field.AddAttribute(131, "Text", ProfileColor);
                            field.AddAttribute(132, "TextChanged", EventCallback.Factory.Create<string>(this, value => ProfileColor = value));
                            field.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<MudCardActions>(134);
                card.AddAttribute(135, "Class", "pb-4 pl-4");
                card.AddAttribute(136, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudButton>(137);
                    actions.AddAttribute(138, "Variant", Variant.Filled);
                    actions.AddAttribute(139, "Color", Color.Primary);
                    actions.AddAttribute(140, "Class", "ml-auto");
                    // The callback wraps SaveChanges, so the component re-renders after the save
                    // completes.
                    actions.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveChanges()));
                    actions.AddAttribute(142, "ChildContent", (RenderFragment)(text => text.AddContent(143, "Save Changes")));
                    actions.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // An absent provider and an unauthenticated user are handled the same way: they are
            // sent to the login page before any user field is read.
            if (UserProvider == null || !UserProvider.IsAuthenticated)
            {
                navMan.NavigateTo("/authentication/login", false);
                return;
            }

            // From here on, UserProvider.User must be non-null, since each property read
            // dereferences it.
            Name = UserProvider.User.Name;
            BMToken = string.Empty;
            Description = UserProvider.User.Biography;
            ProfileColor = UserProvider.User.Color;
            AvatarImageURL = UserProvider.User.AvatarImageURL;

            // Overwrites slots 0 and 1 of the layout's shared breadcrumb array, so that array must
            // already hold at least two entries.
            MainLayout._items[0] = new BreadcrumbItem("Personal", href: "#");
            MainLayout._items[1] = new BreadcrumbItem("Account", href: "#");

            // Sets the position on the injected snackbar service's configuration, so snackbars
            // added later through it appear top-center.
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            PageLoading = false;
        }

        /// <summary>
        /// Runs as the InputFile change handler. Failures are caught inside and shown as a
        /// snackbar, because an async void method cannot pass exceptions back to the caller.
        /// </summary>
        private async void UploadFiles(InputFileChangeEventArgs e)
        {
            // The limit is 8 * 1000000 = 8,000,000 bytes. A file of 8,000,001 bytes is refused
            // here, while one of exactly 8,000,000 is read.
            if (e.File.Size > 8 * 1000000)
            {
                Snackbar.Add("Files cannot be more than 8mb", Severity.Error);
                return;
            }

            try
            {
                using (var ms = new MemoryStream())
                {
                    // Passing the file's own size as the read limit replaces the default
                    // 512,000-byte cap, so any file that passed the check above can be streamed.
                    await e.File.OpenReadStream(e.File.Size).CopyToAsync(ms);
                    var bytes = ms.ToArray();
                    // Only the local URL changes here. The new value differs from
                    // UserProvider.User.AvatarImageURL, so a later SaveChanges sees it as an edit.
                    AvatarImageURL = await DataCoreDTO.UpdateClientProfilePicture(httpClient, bytes);
                }
            }
            catch (Exception)
            {
                // Any exception from reading or uploading ends up here. AvatarImageURL keeps its
                // previous value whenever the upload call throws.
                Snackbar.Add("The picture could not be uploaded", Severity.Error);
                return;
            }

            // Needed because the event callback already re-rendered at the first await. Without
            // this call the new avatar would not show until some other render.
            StateHasChanged();
            NavBar.UpdateNavBar();
        }

        private async Task SaveChanges()
        {
            // Nothing is sent when every field matches the stored user and no token was typed. For
            // example, changing only the description makes the third comparison false, and the
            // save proceeds.
            if(UserProvider.User.Name == Name && BMToken == string.Empty && UserProvider.User.Biography == Description && UserProvider.User.Color == ProfileColor && UserProvider.User.AvatarImageURL == AvatarImageURL)
            {
                Snackbar.Add("You have no edits to save", Severity.Error);
                return;
            }

            // The shared user object is changed before the request, so these values stay in memory
            // even if UpdateClientInfo throws. In that case no success message is shown.
            UserProvider.User.Name = Name;
            UserProvider.User.BMToken = BMToken;
            UserProvider.User.Biography = Description;
            UserProvider.User.Color = ProfileColor;
            UserProvider.User.AvatarImageURL = AvatarImageURL;

            // Awaited before the success message, so the message appears only when the call
            // returns without an exception.
            await DataCoreDTO.UpdateClientInfo(httpClient, UserProvider.User);
            Snackbar.Add("your settings have been saved", Severity.Success);
            NavBar.UpdateNavBar();
        }
    }
}
