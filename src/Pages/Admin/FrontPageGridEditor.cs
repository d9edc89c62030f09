/*
 * Admin-only page for editing the two HTML fragments of the page named "index": the intro and the
 * grid. OnParametersSetAsync loads both fragments and then clears the changed flags. Each textarea
 * binds on input through a property setter that sets its flag, and the flag enables that section's
 * Save button. Each save posts only its own fragment to a separate endpoint; on success it shows a
 * notification and clears the flag, and on failure it shows a modal dialog and leaves the flag
 * set.
 */
using System.Net.Http.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Website.Client.Services;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages.Admin;

[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/admin/front-page-grid")]
public class FrontPageGridEditor : ComponentBase
{
    private const string CssScope = "b-e6occwsfme";

    [Inject]
    SessionData session { get; set; }

    [Inject]
    HttpClient http { get; set; }


    private string _gridHtml;

    /// <summary>
    /// The setter sets GridChanged on every assignment, including the one made while loading, so
    /// the load must clear the flag afterwards.
    /// </summary>
    public string GridHtml
    {
        get => _gridHtml; set { _gridHtml = value; GridChanged = true; }
    }

    private string _introHtml;

    public string IntroHtml
    {
        get => _introHtml; set { _introHtml = value; IntroChanged = true; }
    }

    /// <summary>
    /// Read at render time to set each section's Save button as disabled while its text is
    /// unchanged.
    /// </summary>
    public bool GridChanged { get; set; }
    public bool IntroChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page page-shadow pad2");
        builder.AddAttribute(2, "style", "background-color: white; height: calc(100% - var(--page-top));");
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, $"<h1 {CssScope}>Edit Front Page</h1>");

        // Each section takes its own outer sequence number, and AddEditorSection opens a region so
        // that its inner numbers 0 to 11 repeat safely.
        AddEditorSection(builder, 8, "Intro HTML", IntroChanged, SaveIntroAsync, IntroHtml, value => IntroHtml = value);
        AddEditorSection(builder, 9, "Grid HTML", GridChanged, SaveGridAsync, GridHtml, value => GridHtml = value);

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<PageTitle>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Cyralor B2B - Front Page Grid Editor")));
        builder.CloseComponent();
    }

    private void AddEditorSection(RenderTreeBuilder builder, int sequence, string heading, bool changed, Func<Task> save, string value, Action<string> setValue)
    {
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, $"<h2 {CssScope}>{heading}</h2>");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "button");
        // The changed value is captured at render time, so the first keystroke enables the button
        // on the re-render that follows the input event.
        builder.AddAttribute(4, "disabled", !changed);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, "Save");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(8, "textarea");
        builder.AddAttribute(9, "value", BindConverter.FormatValue(value));
        // Binding on oninput rather than onchange calls setValue on each keystroke, so the changed
        // flag is set as soon as typing begins.
        builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(11, CssScope);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnParametersSetAsync()
    {
        var data = await http.GetFromJsonAsync<PageData>("api/admin/get_page_data?name=index");
        IntroHtml = data.HtmlFrag1;
        GridHtml = data.HtmlFrag2;
        // These resets must come after the property assignments, because those setters have just
        // set both flags to true.
        GridChanged = false;
        IntroChanged = false;
    }

    async Task SaveGridAsync()
    {
        // Only Name and HtmlFrag2 are filled, so the request carries the grid fragment alone; on
        // failure GridChanged stays true and Save remains enabled for another try.
        var data = new PageData { Name = "index", HtmlFrag2 = GridHtml };
        var result = await http.PostAsJsonAsync<PageData>("api/admin/update_fp_grid", data);
        if (!result.IsSuccessStatusCode)
        {
            session.ShowModalDialog("Error", "Could not save grid data", DialogButtons.Ok);
            return;
        }
        session.ShowNotifiction("Updated", "Grid data updated");
        GridChanged = false;
    }

    async Task SaveIntroAsync()
    {
        // This mirrors SaveGridAsync for the intro fragment, sending only HtmlFrag1 to its own
        // endpoint.
        var data = new PageData { Name = "index", HtmlFrag1 = IntroHtml };
        var result = await http.PostAsJsonAsync<PageData>("api/admin/update_fp_intro", data);
        if (!result.IsSuccessStatusCode)
        {
            session.ShowModalDialog("Error", "Could not save intro data", DialogButtons.Ok);
            return;
        }
        session.ShowNotifiction("Updated", "Intro text updated");
        IntroChanged = false;
    }
}
