/*
 * Renders a fixed not-found message as one block of static HTML, with links to the home and
 * sign-in pages. It declares no route, so it appears only where another component renders it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Website.Client.Pages
{
    public class _404 : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"container\" b-ee2n37nlbs><div class=\"text\" b-ee2n37nlbs><div class=\"heading\" b-ee2n37nlbs>404.</div>\r\n\t\t<div class=\"sub-heading\" b-ee2n37nlbs>Something's missing.</div>\r\n\t\t<hr class=\"rule\" b-ee2n37nlbs>\r\n\t\t<div class=\"description\" b-ee2n37nlbs>We can't seem to find what you're looking for.<br b-ee2n37nlbs>Try these helpful links:</div>\r\n\t\t<div class=\"links\" b-ee2n37nlbs><a href=\"/\" b-ee2n37nlbs>HOME</a>\r\n\t\t\t<a href=\"/auth/login\" b-ee2n37nlbs>SIGN IN</a></div></div></div>");
        }
    }
}
