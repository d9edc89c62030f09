/*
 * Shows rotating front-page slides loaded from the server, fading the top slide out every ten
 * seconds to reveal the next. OnInitialized creates two timers. The repeating flip timer starts
 * the fade, and the one-shot 250 ms animation timer then promotes next to current and picks the
 * following item. OnParametersSetAsync loads the items, requests every slide image, then seeds
 * current and next. CarouselControls reports marker clicks to MarkerClicked, which jumps to the
 * chosen slide and restarts the flip interval, and Dispose releases both timers.
 */
using Website.Shared;
using Website.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Website.Client.Shared;

public class Carousel : ComponentBase, IDisposable
{
    const string ScopeId = "b-nnqlmeomp9";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "carousel");
        builder.AddAttribute(2, ScopeId);

        // With no items only the empty carousel div is rendered.
        if (Items.Count() > 0)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "images");
            builder.AddAttribute(5, ScopeId);

            // The next slide sits underneath at z-index 49, so it is already visible when the
            // current one at 50 fades out. With a single item next is never set and this layer is
            // skipped.
            if (Items.Count() > 1)
            {
                AddSlide(builder, 6, next, "item", "z-index: 49;");
            }

            // AddSlide uses seq to seq+23, so the lower slide takes 6 to 29, this one 30 to 53,
            // and the controls begin at 54.
            AddSlide(builder, 30, current, animating ? "item anim-fade-out" : "item", "z-index: 50;");

            builder.CloseElement();

            if (Items.Count() > 1)
            {
                builder.OpenComponent<CarouselControls>(54);
                builder.AddAttribute(55, "Count", Items.Count());
                builder.AddAttribute(56, "MarkerClicked", EventCallback.Factory.Create<int>(this, MarkerClicked));
                // The selected marker is found by locating current in Items, so it follows
                // whichever item is on top.
                builder.AddAttribute(57, "Selected", Items.IndexOf(current));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    void AddSlide(RenderTreeBuilder builder, int seq, CarouselItem item, string cssClass, string style)
    {
        builder.OpenElement(seq, "a");
        builder.AddAttribute(seq + 1, "class", cssClass);
        builder.AddAttribute(seq + 2, "href", item.Url);
        builder.AddAttribute(seq + 3, "style", style);
        builder.AddAttribute(seq + 4, ScopeId);

        builder.OpenElement(seq + 5, "img");
        builder.AddAttribute(seq + 6, "src", "content/carousel/" + item.Image);
        builder.AddAttribute(seq + 7, "style", "object-position: " + item.ObjectPosition + ";");
        builder.AddAttribute(seq + 8, ScopeId);
        builder.CloseElement();
        builder.AddMarkupContent(seq + 9, "\r\n");

        builder.OpenElement(seq + 10, "div");
        builder.AddAttribute(seq + 11, "class", "text");
        builder.AddAttribute(seq + 12, ScopeId);

        builder.OpenElement(seq + 13, "h1");
        builder.AddAttribute(seq + 14, ScopeId);
        builder.AddContent(seq + 15, item.Title);
        builder.CloseElement();
        builder.AddMarkupContent(seq + 16, "\r\n");

        builder.OpenElement(seq + 17, "h2");
        builder.AddAttribute(seq + 18, ScopeId);
        builder.AddContent(seq + 19, item.SubTitle);
        builder.CloseElement();
        builder.AddMarkupContent(seq + 20, "\r\n");

        builder.OpenElement(seq + 21, "p");
        builder.AddAttribute(seq + 22, ScopeId);
        builder.AddContent(seq + 23, item.Description);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    { 
        http = pubHttp.Client;

        animTimer = new(250);
        animTimer.AutoReset = false;
        animTimer.Enabled = false;
        // Fires once, 250 ms after a fade starts. Current becomes next, and next advances one step
        // with wrap-around. For example, with three items and current now at index 2, next becomes
        // Items[0].
        animTimer.Elapsed +=
            (object o, System.Timers.ElapsedEventArgs e) =>
            {
                animating = false;
                current = next;

                int currentIndex = Items.IndexOf(current);
                next = Items[(currentIndex + 1) % Items.Count()];
                
                animating = false;

                StateHasChanged();
            };

        // Every 10000 ms marks the top slide as animating, re-renders to apply the fade class, and
        // starts the animation timer to finish the swap.
        flipTimer = new(10000);
        flipTimer.AutoReset = true;
        flipTimer.Enabled = true;
        flipTimer.Elapsed +=
            (object o, System.Timers.ElapsedEventArgs e) =>
            {
                animating = true;
                StateHasChanged();
                animTimer.Start();
            };
        flipTimer.Start();
    }


    List<CarouselItem> Items { get; set; } = new();
    CarouselItem current;
    CarouselItem next;

    [Inject]
    PublicHttp pubHttp { get; set; } = null!;
    HttpClient http = null!;

    protected override async Task OnParametersSetAsync()
    {
        Items = await http.GetFromJsonAsync<List<CarouselItem>>("api/front_page/get_carousel_items");

        // All image requests finish before current and next are assigned.
        await Preload();

        if (Items.Count() > 0)
        {
            current = Items[0];
        }
        if (Items.Count() > 1)
        {
            next = Items[1];
        }


        // With fewer than two items there is nothing to rotate to, so the flip timer is switched
        // off.
        if (Items.Count() < 2)
        {
            flipTimer.Enabled = false;
        }

    }



    /// <summary>
    /// Makes the clicked item next and starts the same fade the flip timer uses. Stopping and
    /// starting flipTimer restarts its 10 s interval from the click.
    /// </summary>
    void MarkerClicked(int index)
    {
        Console.WriteLine($"maker index: {index}");
        next = Items[index];
        animating = true;
        StateHasChanged();

        animTimer.Start();

        flipTimer.Stop();
        flipTimer.Start();
    }

    /// <summary>
    /// Starts a GET for every slide image at once and waits for all of them; the responses are not
    /// kept.
    /// </summary>
    async Task Preload()
    {
        Task[] downloads = new Task[Items.Count()];

        for (int i = 0; i < Items.Count(); i++)
        {
            string file = "content/carousel/" + Items[i].Image;
            downloads[i] = http.GetAsync(file);
        }

        await Task.WhenAll(downloads);
    }

    bool animating = false;
    System.Timers.Timer animTimer;
    System.Timers.Timer flipTimer;

    public void Dispose()
    {
        flipTimer.Dispose();
        animTimer.Dispose();
    }
}
