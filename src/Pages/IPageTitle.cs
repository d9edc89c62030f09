/*
 * A page that exposes a title string that can be read and set.
 */
namespace Website.Client.Pages
{
    public interface IPageTitle
    {
        string Title { get; set; }
    }
}
