/*
 * Renders a voucher editing form by hand through RenderTreeBuilder, and draws nothing while
 * Visible is false. Each time parameters arrive it loads brand names from the server, discount
 * type names from the DiscountType enum, and departments and categories from the injected facet
 * store, then validates every field of the supplied Voucher. Text inputs go through per-field
 * Validate methods that record a valid flag and an error message and recompute the overall flag
 * that enables saving. MinSpend, MinQuantity and DiscountAmount keep their typed text separately,
 * so unparsable input stays on screen without reaching the Voucher. Cancel raises RequestClose
 * with null and save raises it with the edited Voucher.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Services;
using Website.Client.Validation;
using Website.Shared;
using Website.Shared.Data;
using Website.Shared.Facets;

namespace Website.Client.Shared;

public class VoucherEditor : ComponentBase
{
    [Inject]
    private FacetStore facetStore { get; set; }
    [Inject]
    private HttpClient http { get; set; }

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public Voucher Voucher { get; set; } = new Voucher();

    [Parameter]
    public EventCallback<Voucher> RequestClose { get; set; }

    /// <summary>
    /// Returns a (valid, message) pair for a field name and its text; every Validate method below
    /// depends on it.
    /// </summary>
    private VoucherValidator validator = new VoucherValidator();
    /// <summary>
    /// Brand names shown in the brand select, always headed by "None", which stands for a voucher
    /// with no brand.
    /// </summary>
    private List<string> brands = new List<string>();
    /// <summary>
    /// Enum names in declaration order; an option's position here is the value the discount select
    /// sends back and casts to DiscountType.
    /// </summary>
    private List<string> discountTypeNames = new List<string>();
    /// <summary>
    /// Department facets keyed by facet Id, rebuilt in name order on every parameter set; the key
    /// is also the option value sent back by the select.
    /// </summary>
    private Dictionary<long, Facet> departments = new Dictionary<long, Facet>();
    private Dictionary<long, Facet> categories = new Dictionary<long, Facet>();
    /// <summary>
    /// Per-field error messages passed to each Input as its Error attribute.
    /// </summary>
    private VoucherErrors errors = new VoucherErrors();
    /// <summary>
    /// Per-field valid flags plus AllValid, which gates the Save Voucher button.
    /// </summary>
    private VoucherValid valids = new VoucherValid();

    /// <summary>
    /// Raw text of the numeric inputs, kept apart from the Voucher so invalid text is shown as
    /// typed while the Voucher keeps its last valid number.
    /// </summary>
    private string MinSpend { get; set; }
    private string MinQuantity { get; set; }
    private string DiscountAmount { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so render diffing can match frames between renders;
    /// options built inside the loops reuse the same numbers on each pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hidden means no frames at all, so the whole form leaves the page rather than being
        // styled away.
        if (!Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.AddAttribute(2, "style", "margin-top: 0");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "editor");
        builder.AddMarkupContent(5, "<h1>Voucher Setup</h1>");

        builder.OpenComponent<Input>(6);
        builder.AddAttribute(7, "Name", "Code");
        builder.AddAttribute(8, "Type", "text");
        builder.AddAttribute(9, "Error", errors.Code);
        builder.AddAttribute(10, "Value", Voucher.Code);
        builder.AddAttribute(11, "OnInput", EventCallback.Factory.Create<string>(this, ValidateCode));
        builder.CloseComponent();

        builder.OpenComponent<Input>(12);
        builder.AddAttribute(13, "Name", "Description");
        builder.AddAttribute(14, "Type", "text");
        builder.AddAttribute(15, "Error", errors.Description);
        builder.AddAttribute(16, "Value", Voucher.Description);
        builder.AddAttribute(17, "OnInput", EventCallback.Factory.Create<string>(this, ValidateDescription));
        builder.CloseComponent();

        builder.OpenComponent<Input>(18);
        builder.AddAttribute(19, "Name", "Item Code");
        builder.AddAttribute(20, "Type", "text");
        builder.AddAttribute(21, "Error", errors.ItemCode);
        builder.AddAttribute(22, "Value", Voucher.ItemCode);
        builder.AddAttribute(23, "OnInput", EventCallback.Factory.Create<string>(this, ValidateItemCode));
        builder.CloseComponent();

        builder.OpenComponent<Input>(24);
        builder.AddAttribute(25, "Name", "Model Code");
        builder.AddAttribute(26, "Type", "text");
        builder.AddAttribute(27, "Error", errors.ModelCode);
        builder.AddAttribute(28, "Value", Voucher.ModelCode);
        builder.AddAttribute(29, "OnInput", EventCallback.Factory.Create<string>(this, ValidateModelCode));
        builder.CloseComponent();

        builder.OpenComponent<Input>(30);
        builder.AddAttribute(31, "Name", "Model Code Single");
        builder.AddAttribute(32, "Type", "text");
        builder.AddAttribute(33, "Error", errors.ModelCodeSingle);
        builder.AddAttribute(34, "Value", Voucher.ModelCodeSingle);
        builder.AddAttribute(35, "OnInput", EventCallback.Factory.Create<string>(this, ValidateModelCodeSingle));
        builder.CloseComponent();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "options");

        builder.AddMarkupContent(38, "<strong>Brand</strong>");
        builder.OpenElement(39, "select");
        // The brand value comes back as text and MapBrand turns the "None" option into a null
        // Brand.
        builder.AddAttribute(40, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => MapBrand(e.Value as string)));
        foreach (var brand in brands)
        {
            builder.OpenElement(41, "option");
            // A null Brand is compared as "None", so a voucher without a brand selects the first
            // option.
            builder.AddAttribute(42, "selected", (Voucher.Brand ?? "None") == brand);
            builder.AddAttribute(43, "value", brand);
            builder.AddContent(44, brand);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(45, "<strong>Department</strong>");
        builder.OpenElement(46, "select");
        // "-1" from the All Departments option becomes a null DepartmentID through MapFacet; any
        // other value is parsed as a facet Id.
        builder.AddAttribute(47, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Voucher.DepartmentID = MapFacet(e.Value)));
        builder.OpenElement(48, "option");
        builder.AddAttribute(49, "selected", !Voucher.DepartmentID.HasValue);
        builder.AddAttribute(50, "value", "-1");
        builder.AddContent(51, "All Departments");
        builder.CloseElement();
        foreach (var department in departments)
        {
            builder.OpenElement(52, "option");
            // A null DepartmentID is read as -1 for this comparison, which leaves the All
            // Departments option above as the selected one.
            builder.AddAttribute(53, "selected", Voucher.DepartmentID.GetValueOrDefault(-1) == department.Value.Id);
            builder.AddAttribute(54, "value", department.Key);
            builder.AddContent(55, department.Value.Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(56, "<strong>Category</strong>");
        builder.OpenElement(57, "select");
        // Works like the department select: "-1" maps to a null CategoryID and other values are
        // parsed as facet Ids.
        builder.AddAttribute(58, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Voucher.CategoryID = MapFacet(e.Value)));
        builder.OpenElement(59, "option");
        builder.AddAttribute(60, "selected", !Voucher.CategoryID.HasValue);
        builder.AddAttribute(61, "value", "-1");
        builder.AddContent(62, "All Categories");
        builder.CloseElement();
        foreach (var category in categories)
        {
            builder.OpenElement(63, "option");
            builder.AddAttribute(64, "selected", Voucher.CategoryID.GetValueOrDefault(-1) == category.Value.Id);
            builder.AddAttribute(65, "value", category.Key);
            builder.AddContent(66, category.Value.Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<Input>(67);
        builder.AddAttribute(68, "Name", "Min Spend");
        builder.AddAttribute(69, "Type", "number");
        builder.AddAttribute(70, "Error", errors.MinSpend);
        builder.AddAttribute(71, "Value", MinSpend);
        builder.AddAttribute(72, "OnInput", EventCallback.Factory.Create<string>(this, ValidateMinSpend));
        builder.CloseComponent();

        builder.OpenComponent<Input>(73);
        builder.AddAttribute(74, "Name", "Min Quantity");
        builder.AddAttribute(75, "Type", "number");
        builder.AddAttribute(76, "Error", errors.MinQuantity);
        builder.AddAttribute(77, "Value", MinQuantity);
        builder.AddAttribute(78, "OnInput", EventCallback.Factory.Create<string>(this, ValidateMinQuantity));
        builder.CloseComponent();

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "options");
        builder.AddMarkupContent(81, "<strong>Discount Type</strong>");
        builder.OpenElement(82, "select");
        // The option value is the list index, so choosing the second name sets DiscountType to
        // (DiscountType)1.
        builder.AddAttribute(83, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Voucher.DiscountType = (DiscountType)int.Parse(e.Value as string)));
        for (int i = 0; i < discountTypeNames.Count; i++)
        {
            builder.OpenElement(84, "option");
            // Selects the option whose index equals the numeric value of the current DiscountType.
            builder.AddAttribute(85, "selected", i == (int)Voucher.DiscountType);
            builder.AddAttribute(86, "value", i);
            builder.AddContent(87, discountTypeNames[i]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<Input>(88);
        builder.AddAttribute(89, "Name", "Discount Amount");
        builder.AddAttribute(90, "Type", "number");
        builder.AddAttribute(91, "Error", errors.DiscountAmount);
        builder.AddAttribute(92, "Value", DiscountAmount);
        builder.AddAttribute(93, "OnInput", EventCallback.Factory.Create<string>(this, ValidateDiscountAmount));
        builder.CloseComponent();

        builder.OpenComponent<Input>(94);
        builder.AddAttribute(95, "Name", "Expiry");
        builder.AddAttribute(96, "Type", "date");
        // Date inputs exchange values as yyyy-MM-dd text; this field has no validator and no Error
        // attribute, and clearing it sets Expiry to null.
        builder.AddAttribute(97, "Value", MapNullableDateToString(Voucher.Expiry));
        builder.AddAttribute(98, "OnInput", EventCallback.Factory.Create<string>(this, e => Voucher.Expiry = MapNullableDateFromString(e)));
        builder.CloseComponent();

        builder.OpenComponent<Input>(99);
        builder.AddAttribute(100, "Name", "Use Limit");
        builder.AddAttribute(101, "Type", "number");
        builder.AddAttribute(102, "Error", errors.UseLimit);
        // A null UseLimit shows as an empty box, and ValidateUseLimit maps empty text back to
        // null.
        builder.AddAttribute(103, "Value", Voucher.UseLimit?.ToString() ?? "");
        builder.AddAttribute(104, "OnInput", EventCallback.Factory.Create<string>(this, ValidateUseLimit));
        builder.CloseComponent();

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "options");

        builder.AddMarkupContent(107, "<strong>Active</strong>");
        builder.OpenElement(108, "input");
        builder.AddAttribute(109, "type", "checkbox");
        // The checkbox pair formats the bool into the checked attribute and binds onchange back to
        // the Voucher property, and SetUpdatesAttributeName tells the renderer the browser changes
        // checked itself.
        builder.AddAttribute(110, "checked", BindConverter.FormatValue(Voucher.Active, culture: null));
        builder.AddAttribute(111, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => Voucher.Active = value), Voucher.Active, culture: null));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();

        builder.AddMarkupContent(112, "<strong>Block Offer</strong>");
        builder.OpenElement(113, "input");
        builder.AddAttribute(114, "type", "checkbox");
        builder.AddAttribute(115, "checked", BindConverter.FormatValue(Voucher.BlockOffer, culture: null));
        builder.AddAttribute(116, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => Voucher.BlockOffer = value), Voucher.BlockOffer, culture: null));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "buttons");

        builder.OpenElement(119, "button");
        // Null tells the parent the edit was abandoned; the Voucher has already been changed by
        // the inputs, so the parent decides whether to discard it.
        builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestClose.InvokeAsync(null)));
        builder.AddContent(121, "Cancel");
        builder.CloseElement();

        builder.OpenElement(122, "button");
        // Disabled while any validated field is invalid; Expiry, the selects and the checkboxes
        // take no part in this.
        builder.AddAttribute(123, "disabled", !valids.AllValid);
        // Passes the same Voucher instance the inputs have been editing, not a copy.
        builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestClose.InvokeAsync(Voucher)));
        builder.AddContent(125, "Save Voucher");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter set, so brands are fetched again each time the parent renders;
    /// validation comes last so the flags describe the Voucher just received.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await GetBrands();
        GetDiscountTypeNames();
        GetDepartments();
        GetCategories();
        InitValidation();
    }

    /// <summary>
    /// Runs each field through its validator so flags and messages match the incoming Voucher
    /// before the user types. Null strings become "", and that empty text is written back into the
    /// Voucher. A null UseLimit gives "" from ToString, which ValidateUseLimit keeps as null.
    /// </summary>
    private void InitValidation()
    {
        ValidateCode(Voucher.Code ?? "");
        ValidateDescription(Voucher.Description ?? "");
        ValidateItemCode(Voucher.ItemCode ?? "");
        ValidateModelCode(Voucher.ModelCode ?? "");
        ValidateModelCodeSingle(Voucher.ModelCodeSingle ?? "");
        ValidateMinSpend(Voucher.MinSpend.ToString());
        ValidateMinQuantity(Voucher.MinQuantity.ToString());
        ValidateDiscountAmount(Voucher.DiscountAmount.ToString());
        ValidateUseLimit(Voucher.UseLimit.ToString());
        SetAllValid();
        MinSpend = Voucher.MinSpend.ToString();
        MinQuantity = Voucher.MinQuantity.ToString();
        DiscountAmount = Voucher.DiscountAmount.ToString();
    }

    /// <summary>
    /// True only when all nine field flags are true; each Validate method calls this after updating
    /// its own flag.
    /// </summary>
    private void SetAllValid()
    {
        valids.AllValid = valids.Code &&
                          valids.Description &&
                          valids.ItemCode &&
                          valids.ModelCode &&
                          valids.ModelCodeSingle &&
                          valids.MinSpend &&
                          valids.MinQuantity &&
                          valids.DiscountAmount &&
                          valids.UseLimit;
    }

    /// <summary>
    /// The text is stored in the Voucher before validation, so invalid text still ends up there;
    /// only the save button reflects the result.
    /// </summary>
    private void ValidateCode(string value)
    {
        Voucher.Code = value;
        (valids.Code, errors.Code) = validator.Validate(nameof(Voucher.Code), value);
        SetAllValid();
    }

    private void ValidateDescription(string value)
    {
        Voucher.Description = value;
        (valids.Description, errors.Description) = validator.Validate(nameof(Voucher.Description), value);
        SetAllValid();
    }

    private void ValidateItemCode(string value)
    {
        Voucher.ItemCode = value;
        (valids.ItemCode, errors.ItemCode) = validator.Validate(nameof(Voucher.ItemCode), value);
        SetAllValid();
    }

    private void ValidateModelCode(string value)
    {
        Voucher.ModelCode = value;
        (valids.ModelCode, errors.ModelCode) = validator.Validate(nameof(Voucher.ModelCode), value);
        SetAllValid();
    }

    private void ValidateModelCodeSingle(string value)
    {
        Voucher.ModelCodeSingle = value;
        (valids.ModelCodeSingle, errors.ModelCodeSingle) = validator.Validate(nameof(Voucher.ModelCodeSingle), value);
        SetAllValid();
    }

    /// <summary>
    /// Only valid text reaches the Voucher: "12.5" sets MinSpend to 12.5, while "abc" updates the
    /// text and error but leaves the previous amount. The parse relies on the validator accepting
    /// only text decimal.Parse can read.
    /// </summary>
    private void ValidateMinSpend(string value)
    {
        MinSpend = value;
        (valids.MinSpend, errors.MinSpend) = validator.Validate(nameof(Voucher.MinSpend), value);
        if (valids.MinSpend)
        {
            Voucher.MinSpend = decimal.Parse(value);
        }
        SetAllValid();
    }

    /// <summary>
    /// Same pattern as MinSpend with int.Parse: "3" sets MinQuantity to 3, and rejected text leaves
    /// the old count.
    /// </summary>
    private void ValidateMinQuantity(string value)
    {
        MinQuantity = value;
        (valids.MinQuantity, errors.MinQuantity) = validator.Validate(nameof(Voucher.MinQuantity), value);
        if (valids.MinQuantity)
        {
            Voucher.MinQuantity = int.Parse(value);
        }
        SetAllValid();
    }

    /// <summary>
    /// Same pattern as MinSpend; the typed number is stored as is, with no percentage conversion
    /// applied here.
    /// </summary>
    private void ValidateDiscountAmount(string value)
    {
        DiscountAmount = value;
        (valids.DiscountAmount, errors.DiscountAmount) = validator.Validate(nameof(Voucher.DiscountAmount), value);
        if (valids.DiscountAmount)
        {
            Voucher.DiscountAmount = decimal.Parse(value);
        }
        SetAllValid();
    }

    /// <summary>
    /// Has no raw-text property: the box shows the Voucher value, so text the validator rejects is
    /// not kept between renders. Valid empty text clears the limit to null and "5" sets it to 5.
    /// </summary>
    private void ValidateUseLimit(string value)
    {
        (valids.UseLimit, errors.UseLimit) = validator.Validate(nameof(Voucher.UseLimit), value);
        if (valids.UseLimit)
        {
            Voucher.UseLimit = string.IsNullOrEmpty(value) ? null : int.Parse(value);
        }
        SetAllValid();
    }

    /// <summary>
    /// "None" is added before the fetched names so the no-brand choice is always first.
    /// </summary>
    private async Task GetBrands()
    {
        var rawBrands = await http.GetFromJsonAsync<List<string>>("api/admin/get_brands");
        brands.Clear();
        brands.Add("None");
        brands.AddRange(rawBrands);
    }

    /// <summary>
    /// GetEnumNames returns names ordered by their underlying values, which the select's
    /// index-to-enum cast depends on.
    /// </summary>
    private void GetDiscountTypeNames()
    {
        var rawdiscountTypeNames = typeof(DiscountType).GetEnumNames();
        discountTypeNames.Clear();
        discountTypeNames.AddRange(rawdiscountTypeNames);
    }

    /// <summary>
    /// Department facets filtered by type, sorted by name and keyed by Id; ToDictionary throws if
    /// two department facets share an Id.
    /// </summary>
    private void GetDepartments()
    {
        departments = facetStore.Facets
            .Where(i => i.FacetType == FacetType.Department)
            .OrderBy(i => i.Name)
            .ToDictionary(keySelector: i => i.Id, elementSelector: i => i);
    }
    
    /// <summary>
    /// Same as GetDepartments for category facets, with the same unique-Id requirement.
    /// </summary>
    private void GetCategories()
    {
        categories = facetStore.Facets
            .Where(i => i.FacetType == FacetType.Category)
            .OrderBy(i => i.Name)
            .ToDictionary(keySelector: i => i.Id, elementSelector: i => i);
    }

    /// <summary>
    /// The "None" placeholder becomes null and any other brand text is stored unchanged.
    /// </summary>
    private void MapBrand(string value)
    {
        Voucher.Brand = value switch
        {
            "None" => null,
            _ => value
        };
    }

    /// <summary>
    /// Parses the select value as text: "-1" gives null and "42" gives 42. Text that doesn't parse
    /// throws.
    /// </summary>
    private long? MapFacet(object value) =>
        long.Parse(value as string) switch
        {
            -1 => null,
            _ => long.Parse(value as string)
        };

    /// <summary>
    /// Percentages are held as fractions and shown scaled: PercentageOff 0.15 gives "15.00" and
    /// ValueOff 5 gives "5"; any other type gives "0".
    /// </summary>
    private string MapDiscountAmountToString(DiscountType discountType, decimal amount) =>
        discountType switch
        {
            DiscountType.PercentageOff => (100 * amount).ToString(),
            DiscountType.ValueOff => amount.ToString(),
            _ => "0"
        };

    /// <summary>
    /// The inverse of the method above: PercentageOff "15" gives 0.15 and ValueOff "15" gives 15;
    /// other types give 0 without parsing.
    /// </summary>
    private decimal MapDiscountAmountFromString(DiscountType discountType, string value) =>
        discountType switch
        {
            DiscountType.PercentageOff => decimal.Parse(value) / 100,
            DiscountType.ValueOff => decimal.Parse(value),
            _ => 0
        };

    /// <summary>
    /// Produces the yyyy-MM-dd text a date input expects, or empty text when there is no date.
    /// </summary>
    private string MapNullableDateToString(DateTime? dateTime) => dateTime?.ToString("yyyy-MM-dd") ?? "";

    /// <summary>
    /// A null or empty value means no expiry; other text must match yyyy-MM-dd exactly, or
    /// ParseExact throws FormatException.
    /// </summary>
    private DateTime? MapNullableDateFromString(string value) =>
        value switch
        {
            null => null,
            "" => null,
            _ => DateTime.ParseExact(value, "yyyy-MM-dd", null)
        };
}
