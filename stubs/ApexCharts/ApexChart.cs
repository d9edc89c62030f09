// Stand-in for Blazor-ApexCharts, which the package registry does not serve: the members the portal's
// Organizations page uses, drawing each series as a column of a plain table (one row per X value).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ApexCharts;

public enum SeriesType { Line, Area, Bar }

public enum Mode { Light, Dark }

public enum PaletteType { Palette1, Palette2, Palette3, Palette4, Palette5, Palette6, Palette7, Palette8, Palette9, Palette10 }

public class Theme
{
    public Mode Mode { get; set; }
    public PaletteType Palette { get; set; }
}

public class Chart
{
    public string Background { get; set; }
}

public class ApexChartOptions<TItem> where TItem : class
{
    public Theme Theme { get; set; }
    public Chart Chart { get; set; } = new();
}

public class ApexChart<TItem> : ComponentBase where TItem : class
{
    [Parameter] public object Height { get; set; }
    [Parameter] public ApexChartOptions<TItem> Options { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    private readonly List<ApexPointSeries<TItem>> series = new();

    internal void AddSeries(ApexPointSeries<TItem> item)
    {
        if (!series.Contains(item))
        {
            series.Add(item);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Blazor-ApexCharts draws an SVG chart through the ApexCharts JavaScript library, but this
    /// stub writes only a heading and a plain table, one column per series. It ignores Options and
    /// each series' SeriesType.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "apex-chart");
        builder.AddAttribute(2, "style", $"min-height: {Height}px");
        builder.OpenElement(3, "h6");
        builder.AddContent(4, Title);
        builder.CloseElement();

        builder.OpenComponent<CascadingValue<ApexChart<TItem>>>(5);
        builder.AddAttribute(6, "Value", this);
        builder.AddAttribute(7, "IsFixed", true);
        builder.AddAttribute(8, "ChildContent", ChildContent);
        builder.CloseComponent();

        var xs = series.SelectMany(s => s.Items ?? Enumerable.Empty<TItem>()).Select(i => series[0].XValue(i)).Distinct().ToList();
        builder.OpenElement(9, "table");
        builder.OpenElement(10, "tr");
        builder.OpenElement(11, "th");
        builder.CloseElement();
        foreach (var s in series)
        {
            builder.OpenElement(12, "th");
            builder.AddContent(13, s.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        foreach (var x in xs)
        {
            builder.OpenElement(14, "tr");
            builder.OpenElement(15, "td");
            builder.AddContent(16, x);
            builder.CloseElement();
            foreach (var s in series)
            {
                builder.OpenElement(17, "td");
                builder.AddContent(18, s.YAggregate((s.Items ?? Enumerable.Empty<TItem>()).Where(i => Equals(s.XValue(i), x))));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class ApexPointSeries<TItem> : ComponentBase where TItem : class
{
    [CascadingParameter] public ApexChart<TItem> Chart { get; set; }
    [Parameter] public IEnumerable<TItem> Items { get; set; }
    [Parameter] public SeriesType SeriesType { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public Func<TItem, object> XValue { get; set; }
    [Parameter] public Func<IEnumerable<TItem>, decimal?> YAggregate { get; set; }

    protected override void OnInitialized() => Chart.AddSeries(this);
}
