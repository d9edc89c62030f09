/*
 * Two Blazor components for editing and listing carousel items. CarouselItemEditor loads a working
 * copy of an item's fields once. Each text field is validated on every keystroke through
 * CarouselEditorValidator. The editor tracks whether any working field differs from the item, and
 * only on Save writes the fields back into that same item and raises RequestSave.
 * CarouselItemSmall renders a compact row for one item with buttons that hand the item to the
 * parent's move, edit and delete callbacks. Its checkbox writes Item.Enabled straight onto the
 * item and raises RequestUpdate, with no separate save step.
 */
namespace Website.Client.Shared
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
#nullable restore
#line 1 "_Imports.razor"
using Website.Shared

#line default
#line hidden
#nullable disable
    ;
#nullable restore
#line 2 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "_Imports.razor"
using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "_Imports.razor"
using System.Text.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "_Imports.razor"
using Website.Client;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "_Imports.razor"
using Website.Shared;

#line 1 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
using Website.Client.Validation;

#line default
#line hidden
#nullable disable
    public partial class CarouselItemEditor : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds three columns: text inputs on the left, the image picker and preview in the
        /// middle, and the Enabled checkbox with Cancel and Save on the right. The integer sequence
        /// numbers are constants that Blazor's diffing matches between renders. Any added element
        /// needs its own new number, and existing numbers should not be reused for different
        /// content.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "item");
            __builder.AddAttribute(2, "b-6dtmkpn382");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "column-1");
            __builder.AddAttribute(5, "b-6dtmkpn382");
            // Each Input gets its current working value and its error text. Its OnInput callback
            // receives the new string on every keystroke, not only on blur.
            __builder.OpenComponent<Input>(6);
            __builder.AddAttribute(7, "Name", "Title");
            __builder.AddAttribute(8, "Type", "text");
            __builder.AddAttribute(9, "Value", 
#nullable restore
#line 54 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                             Title

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(10, "Error", 
#nullable restore
#line 55 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                               titleError

#line default
#line hidden
#nullable disable
            );
            // The order matters. ValidateTitle stores the new text and sets titleValid,
            // SetAllValid then folds that flag into FormValid, and PropsHaveChanged compares the
            // already-updated Title with Item. Reversing the last two calls would not break
            // anything, but calling either before the validator would work on the previous
            // keystroke's value.
            __builder.AddAttribute(11, "OnInput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, 
#nullable restore
#line 56 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                       (e) => { ValidateTitle(e); SetAllValid(); PropsHaveChanged(); }

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            // Whitespace between inputs so the markup keeps the same spacing as literal HTML
            // would.
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenComponent<Input>(13);
            __builder.AddAttribute(14, "Name", "Sub Title");
            __builder.AddAttribute(15, "Type", "text");
            __builder.AddAttribute(16, "Value", 
#nullable restore
#line 57 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                      SubTitle

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(17, "Error", 
#nullable restore
#line 58 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                  subtitleError

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(18, "OnInput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, 
#nullable restore
#line 59 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                       (e) => { ValidateSubTitle(e); SetAllValid(); PropsHaveChanged(); }

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(19, "\r\n        ");
            // URL follows the same validate, SetAllValid, PropsHaveChanged sequence; its rule
            // lives in the validator under the key "Url".
            __builder.OpenComponent<Input>(20);
            __builder.AddAttribute(21, "Name", "Description");
            __builder.AddAttribute(22, "Type", "text");
            __builder.AddAttribute(23, "Value", 
#nullable restore
#line 60 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                        Description

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(24, "Error", 
#nullable restore
#line 61 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                    descriptionError

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(25, "OnInput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, 
#nullable restore
#line 62 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                      (e) => { ValidateDescription(e); SetAllValid(); PropsHaveChanged(); }

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(26, "\r\n        ");
            __builder.OpenComponent<Input>(27);
            __builder.AddAttribute(28, "Name", "URL");
            __builder.AddAttribute(29, "Type", "text");
            __builder.AddAttribute(30, "Value", 
#nullable restore
#line 63 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                            Url

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(31, "Error", 
#nullable restore
#line 64 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                        urlError

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(32, "OnInput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, 
#nullable restore
#line 65 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                           (e) => { ValidateUrl(e); SetAllValid(); PropsHaveChanged(); }

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n    ");
            // The middle column has no validator for Image, so changing the picture can enable
            // Save but can never make FormValid false.
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "column-2");
            __builder.AddAttribute(36, "b-6dtmkpn382");
            __builder.AddMarkupContent(37, "<strong b-6dtmkpn382>Image File</strong>\r\n        ");
            __builder.OpenElement(38, "select");
            // The select's value is the working Image; BindConverter formats it for the DOM
            // attribute.
            __builder.AddAttribute(39, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 68 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                       Image

#line default
#line hidden
#nullable disable
            ));
            // Choosing an option assigns the chosen file name to Image and recomputes changed;
            // nothing here touches FormValid.
            __builder.AddAttribute(40, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => { Image = __value; PropsHaveChanged(); }, Image));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(41, "b-6dtmkpn382");
#nullable restore
#line 69 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
             // One option per entry in ImageFiles, with the entry used as both value and label. An
             // empty list renders an empty select.
             foreach (var file in ImageFiles)
            {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(42, "option");
                __builder.AddAttribute(43, "value", 
#nullable restore
#line 71 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                           file

#line default
#line hidden
#nullable disable
                );
                // Marks the option matching the working Image. If Image is null or not in
                // ImageFiles, no option carries this flag.
                __builder.AddAttribute(44, "selected", 
#nullable restore
#line 71 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                     file == Image

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(45, "b-6dtmkpn382");
                __builder.AddContent(46, 
#nullable restore
#line 71 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                                 file

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 72 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(47, "\r\n        ");
            __builder.OpenComponent<Input>(48);
            __builder.AddAttribute(49, "Name", "Object Position");
            __builder.AddAttribute(50, "Type", "text");
            __builder.AddAttribute(51, "Value", 
#nullable restore
#line 74 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                   ObjectPosition

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(52, "Error", 
#nullable restore
#line 75 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                               objectPositionError

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(53, "OnInput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, 
#nullable restore
#line 76 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                        (e) => { ValidateObjPos(e); SetAllValid(); PropsHaveChanged(); }

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
#nullable restore
#line 77 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
             // The preview is skipped when no image is chosen, so no request is made for the bare
             // folder path.
             if (!string.IsNullOrEmpty(Image))
            {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(54, "img");
                __builder.AddAttribute(55, "class", "carousel-image");
                // Images are addressed relative to the page under content/carousel/, e.g. Image
                // "beach.jpg" gives "content/carousel/beach.jpg".
                __builder.AddAttribute(56, "src", "content/carousel/" + 
#nullable restore
#line 79 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                            Image

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(57, "title", "Selected Image");
                __builder.AddAttribute(58, "b-6dtmkpn382");
                __builder.CloseElement();
#nullable restore
#line 80 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n    ");
            // The right column holds the Enabled toggle and the two actions.
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "column-3");
            __builder.AddAttribute(62, "b-6dtmkpn382");
            __builder.OpenElement(63, "div");
            __builder.AddAttribute(64, "class", "flex-row");
            __builder.AddAttribute(65, "b-6dtmkpn382");
            // The label's for attribute matches the checkbox id below, so clicking the label
            // toggles the box. The id is a fixed string, so two editors on one page would share
            // it.
            __builder.AddMarkupContent(66, "<label for=\"enabled-checkbox\" b-6dtmkpn382><strong b-6dtmkpn382>Enabled</strong></label>\r\n            ");
            __builder.OpenElement(67, "input");
            __builder.AddAttribute(68, "type", "checkbox");
            __builder.AddAttribute(69, "id", "enabled-checkbox");
            __builder.AddAttribute(70, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 83 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                              Enabled

#line default
#line hidden
#nullable disable
            ));
            // Toggling Enabled only updates the working copy and changed; Item is not touched
            // until Save.
            __builder.AddAttribute(71, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => { Enabled = __value; PropsHaveChanged(); }, Enabled));
            __builder.SetUpdatesAttributeName("checked");
            __builder.AddAttribute(72, "b-6dtmkpn382");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\r\n        ");
            __builder.OpenElement(74, "button");
            // Cancel raises RequestCancelEdit without copying anything, so Item keeps exactly the
            // values it arrived with.
            __builder.AddAttribute(75, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { return RequestCancelEdit.InvokeAsync(); }));
            __builder.AddAttribute(76, "b-6dtmkpn382");
            __builder.AddContent(77, "Cancel");
            __builder.CloseElement();
            __builder.AddMarkupContent(78, "\r\n        ");
            __builder.OpenElement(79, "button");
            // Save is enabled only when something differs from Item and all five text checks pass.
            // Example: toggling Enabled while Title has an error leaves changed true but FormValid
            // false, so the button stays disabled.
            __builder.AddAttribute(80, "disabled", !(
#nullable restore
#line 85 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                    changed && FormValid

#line default
#line hidden
#nullable disable
            ));
            // CopyProperties runs first so the Item handed to RequestSave already carries the
            // edited values. It is the same instance the parent passed in, so the parent sees the
            // edits through its own reference too.
            __builder.AddAttribute(81, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 86 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
                                      e =>
                { CopyProperties(); RequestSave.InvokeAsync(Item); }

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(82, "b-6dtmkpn382");
            __builder.AddContent(83, "Save");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 91 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemEditor.razor"
       
    /// <summary>
    /// Defaults to a fresh CarouselItem so OnParametersSet has fields to read when the parent
    /// supplies no item.
    /// </summary>
    [Parameter]
    public CarouselItem Item { get; set; } = new CarouselItem();
    [Parameter]
    public EventCallback<CarouselItem> RequestSave { get; set; }
    [Parameter]
    public EventCallback RequestCancelEdit { get; set; }
    /// <summary>
    /// File names offered in the image picker; each becomes an option value and is appended to
    /// content/carousel/ for the preview.
    /// </summary>
    [Parameter]
    public List<string> ImageFiles { get; set; } = new List<string>();

    /// <summary>
    /// Validate takes a field key and a value and returns a (valid, message) tuple, which the
    /// Validate* methods below deconstruct into a flag and an error string.
    /// </summary>
    CarouselEditorValidator validator = new CarouselEditorValidator();

    /// <summary>
    /// Error messages passed to each Input's Error parameter; they stay empty until a validation
    /// runs.
    /// </summary>
    string urlError = "";
    string objectPositionError = "";
    string titleError = "";
    string subtitleError = "";
    string descriptionError = "";

    /// <summary>
    /// Working copy of the item's fields bound to the form. SortOrder has no input, so it is
    /// carried through unchanged into CopyProperties.
    /// </summary>
    public int SortOrder { get; set; }
    public string Url { get; set; }
    public string Image { get; set; }
    public string ObjectPosition { get; set; }
    public string Title { get; set; }
    public string SubTitle { get; set; }
    public string Description { get; set; }
    public bool Enabled { get; set; }

    /// <summary>
    /// Recomputed only by SetAllValid; read by the Save button's disabled check.
    /// </summary>
    public bool FormValid { get; set; }

    /// <summary>
    /// changed drives the Save button. paramsSet makes the load from Item happen once per component
    /// instance.
    /// </summary>
    private bool changed = false;
    private bool paramsSet = false;

    /// <summary>
    /// Per-field results from the validator. They start false, so FormValid is false until
    /// OnParametersSet has validated the loaded values.
    /// </summary>
    private bool urlValid = false;
    private bool objectPositionValid = false;
    private bool titleValid = false;
    private bool subtitleValid = false;
    private bool descriptionValid = false;

    /// <summary>
    /// Blazor calls this on first render and again whenever the parent re-renders with parameters.
    /// The paramsSet guard keeps later calls from overwriting what the user has typed. As a
    /// consequence, a different Item passed to the same instance is not reloaded unless the
    /// component is recreated.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (paramsSet == false)
        {
            SortOrder = Item.SortOrder;
            Url = Item.Url;
            Image = Item.Image;
            ObjectPosition = Item.ObjectPosition;
            Title = Item.Title;
            SubTitle = Item.SubTitle;
            Description = Item.Description;
            Enabled = Item.Enabled;

            // Validating the loaded values shows any existing errors at once and sets every
            // per-field flag, so FormValid reflects the item before the user types anything. Each
            // Validate* call also reassigns the same value to its property, which leaves it
            // unchanged here.
            ValidateUrl(Url);
            ValidateDescription(Description);
            ValidateObjPos(ObjectPosition);
            ValidateSubTitle(SubTitle);
            ValidateTitle(Title);

            SetAllValid();

            // The freshly loaded state counts as unchanged, so Save starts disabled until the user
            // edits something.
            changed = false;
            paramsSet = true;
        }
    }

    /// <summary>
    /// Logical AND of the five text-field flags; one invalid field disables Save. Image and Enabled
    /// have no flag and never affect the result.
    /// </summary>
    void SetAllValid()
    {
        FormValid = urlValid && objectPositionValid && titleValid && subtitleValid && descriptionValid;
    }

    /// <summary>
    /// The value is stored before validation, so invalid text stays in the working copy and is
    /// simply flagged. Each Validate* method follows this pattern with its own field key.
    /// </summary>
    void ValidateUrl(string value)
    {
        Url = value;
        (urlValid, urlError) = validator.Validate("Url", value);
    }

    /// <summary>
    /// Validated under the key "ObjectPosition"; the result feeds objectPositionValid and the
    /// message shown under the Object Position input.
    /// </summary>
    void ValidateObjPos(string value)
    {
        ObjectPosition = value;
        (objectPositionValid, objectPositionError) = validator.Validate("ObjectPosition", value);
    }

    void ValidateTitle(string value)
    {
        Title = value;
        (titleValid, titleError) = validator.Validate("Title", value);
    }

    void ValidateSubTitle(string value)
    {
        SubTitle = value;
        (subtitleValid, subtitleError) = validator.Validate("SubTitle", value);
    }

    void ValidateDescription(string value)
    {
        Description = value;
        (descriptionValid, descriptionError) = validator.Validate("Description", value);
    }

    /// <summary>
    /// Compares every working field with Item's current values. Editing back to the original clears
    /// the flag: with Item.Title "Sea", typing "Seas" sets changed true, and deleting the "s" sets
    /// it false again. String == compares values, so "" and null count as different.
    /// </summary>
    void PropsHaveChanged()
    {
        changed = (SortOrder != Item.SortOrder
            || Url != Item.Url
            || Image != Item.Image
            || ObjectPosition != Item.ObjectPosition
            || Title != Item.Title
            || SubTitle != Item.SubTitle
            || Description != Item.Description
            || Enabled != Item.Enabled
            );
    }

    /// <summary>
    /// Writes the working copy into the shared Item instance. Empty strings are stored as null, so
    /// a cleared Title is saved as null rather than "". SortOrder and Enabled are copied as they
    /// are.
    /// </summary>
    void CopyProperties()
    {
        Item.SortOrder = SortOrder;
        Item.Url = string.IsNullOrEmpty(Url) ? null : Url;
        Item.Image = string.IsNullOrEmpty(Image) ? null : Image;
        Item.ObjectPosition = string.IsNullOrEmpty(ObjectPosition) ? null : ObjectPosition;
        Item.Title = string.IsNullOrEmpty(Title) ? null : Title;
        Item.SubTitle = string.IsNullOrEmpty(SubTitle) ? null : SubTitle;
        Item.Description = string.IsNullOrEmpty(Description) ? null : Description;
        Item.Enabled = Enabled;
    }

#line default
#line hidden
#nullable disable
    }
}
namespace Website.Client.Shared
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
#nullable restore
#line 1 "_Imports.razor"
using Website.Shared

#line default
#line hidden
#nullable disable
    ;
#nullable restore
#line 2 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "_Imports.razor"
using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "_Imports.razor"
using System.Text.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "_Imports.razor"
using Website.Client;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "_Imports.razor"
using Website.Shared;

#line 1 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
using Website.Client.Validation;

#line default
#line hidden
#nullable disable
    public partial class CarouselItemSmall : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Renders one summary row: title and subtitle in bold, the image, an Enabled checkbox and
        /// four action buttons. Every control is disabled when the Enabled parameter is false,
        /// independent of the item's own Enabled flag.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "container");
            __builder.AddAttribute(2, "b-7j6w1363gq");
            __builder.OpenElement(3, "strong");
            __builder.AddAttribute(4, "b-7j6w1363gq");
            __builder.AddContent(5, 
#nullable restore
#line 39 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                Item.Title

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\r\n    ");
            __builder.OpenElement(7, "strong");
            __builder.AddAttribute(8, "b-7j6w1363gq");
            __builder.AddContent(9, 
#nullable restore
#line 40 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                   Item.SubTitle

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n    ");
            __builder.OpenElement(11, "img");
            // Item.Image is concatenated as is; if it is null, C# string concatenation yields just
            // "content/carousel/".
            __builder.AddAttribute(12, "src", "content/carousel/" + 
#nullable restore
#line 41 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                       Item.Image

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(13, "title", 
#nullable restore
#line 41 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                          Item.Title

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(14, "b-7j6w1363gq");
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n    ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "b-7j6w1363gq");
            __builder.OpenElement(18, "label");
            // Label and checkbox share the per-instance Guid id, so each row's label toggles its
            // own checkbox even when many rows are on one page.
            __builder.AddAttribute(19, "for", 
#nullable restore
#line 43 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                    id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(20, "b-7j6w1363gq");
            __builder.AddContent(21, "Enabled");
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n        ");
            __builder.OpenElement(23, "input");
            __builder.AddAttribute(24, "type", "checkbox");
            __builder.AddAttribute(25, "id", 
#nullable restore
#line 44 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                         id

#line default
#line hidden
#nullable disable
            );
            // The Enabled parameter gates interaction. Item.Enabled is what the box shows as
            // checked.
            __builder.AddAttribute(26, "disabled", !
#nullable restore
#line 44 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                    Enabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(27, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 44 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                                               ItemEnabled

#line default
#line hidden
#nullable disable
            ));
            // The binder assigns through ItemEnabled, whose setter changes the item and notifies
            // the parent in one step.
            __builder.AddAttribute(28, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ItemEnabled = __value, ItemEnabled));
            __builder.SetUpdatesAttributeName("checked");
            __builder.AddAttribute(29, "b-7j6w1363gq");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n    ");
            __builder.OpenElement(31, "button");
            __builder.AddAttribute(32, "disabled", !
#nullable restore
#line 45 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                Enabled

#line default
#line hidden
#nullable disable
            );
            // Move Up, Move Down, Edit and Delete each pass the same Item instance to their
            // callback and change nothing locally; reordering, editing and removal are left to the
            // parent.
            __builder.AddAttribute(33, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { return RequestMoveUp.InvokeAsync(Item); }));
            __builder.AddAttribute(34, "b-7j6w1363gq");
            __builder.AddContent(35, "Move Up");
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n    ");
            __builder.OpenElement(37, "button");
            __builder.AddAttribute(38, "disabled", !
#nullable restore
#line 46 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                Enabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(39, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { return RequestMoveDown.InvokeAsync(Item); }));
            __builder.AddAttribute(40, "b-7j6w1363gq");
            __builder.AddContent(41, "Move Down");
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\r\n    ");
            __builder.OpenElement(43, "button");
            __builder.AddAttribute(44, "disabled", !
#nullable restore
#line 47 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                Enabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(45, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { return RequestEdit.InvokeAsync(Item); }));
            __builder.AddAttribute(46, "b-7j6w1363gq");
            __builder.AddContent(47, "Edit");
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\r\n    ");
            __builder.OpenElement(49, "button");
            __builder.AddAttribute(50, "disabled", !
#nullable restore
#line 48 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
                                Enabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(51, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => { return RequestDelete.InvokeAsync(Item); }));
            __builder.AddAttribute(52, "b-7j6w1363gq");
            __builder.AddContent(53, "Delete");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 53 "C:\Dev\Website\Blob2Blazor\Website.Client\Shared\CarouselItemSmall.razor"
       
    /// <summary>
    /// Has no default, unlike the editor's Item, so the parent must supply an item before this
    /// renders; the markup reads its fields directly.
    /// </summary>
    [Parameter]
    public CarouselItem Item { get; set; }
    [Parameter]
    public EventCallback<CarouselItem> RequestMoveUp { get; set; }
    [Parameter]
    public EventCallback<CarouselItem> RequestMoveDown { get; set; }
    [Parameter]
    public EventCallback<CarouselItem> RequestEdit { get; set; }
    /// <summary>
    /// Raised only from the ItemEnabled setter, after Item.Enabled has already been changed.
    /// </summary>
    [Parameter]
    public EventCallback<CarouselItem> RequestUpdate { get; set; }
    [Parameter]
    public EventCallback<CarouselItem> RequestDelete { get; set; }
    /// <summary>
    /// Defaults to true, so rows are interactive unless the parent turns them off.
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Created once per component instance so label/checkbox pairing stays unique across rows.
    /// </summary>
    private Guid id = Guid.NewGuid();

    /// <summary>
    /// Bridges the checkbox binding to the item's own Enabled flag instead of a local copy.
    /// </summary>
    private bool ItemEnabled
    {
        get
        {
            return Item.Enabled;
        }
        set
        {
            // The item is mutated before the callback fires, so the parent receives an item
            // already showing the new state. The returned task is not awaited, so the setter
            // returns without waiting for the parent's handler.
            Item.Enabled = value;
            RequestUpdate.InvokeAsync(Item);
        }
    }

#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
