/*
 * Holds one shared MudBlazor theme. It sets the light-mode primary, secondary, app bar and drawer
 * colours, and the dark-mode primary and app bar colours; every other palette entry keeps its
 * default.
 */
using MudBlazor;

namespace Website.Client.Shared
{
    public static class GTheme
    {
        public static readonly MudTheme GaliumTheme = new()
        {
            PaletteLight = new PaletteLight
            {
                Primary = "#3f51b5",
                Secondary = "#ff4081",
                AppbarBackground = "#27272f",
                DrawerBackground = "#ffffff"
            },
            PaletteDark = new PaletteDark
            {
                Primary = "#7e6fff",
                AppbarBackground = "#1a1a27"
            }
        };
    }
}
