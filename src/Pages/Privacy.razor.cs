/*
 * Renders a static privacy policy page: a run of prewritten HTML fragments, a Go Home button, an
 * empty marker div and the page title. Nothing is fetched. The only state change comes after the
 * first render, when OnAfterRender clears the loading flag and requests another render, so the
 * marker div's class turns from "loading" to "loaded". The title text comes from the Title
 * property, which the IPageTitle interface also exposes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Website.Client.Shared;

namespace Website.Client.Pages
{
    [Layout(typeof(MainLayout)), Route("/privacy")]
    public class Privacy : ComponentBase, IPageTitle
    {
        [Inject] private NavigationManager nav { get; set; }
        /// <summary>
        /// Read by the PageTitle content at the end of BuildRenderTree and through IPageTitle.
        /// Changing it here changes the document title.
        /// </summary>
        public string Title { get; set; } = "Cyralor B2B - Privacy Policy";
        /// <summary>
        /// True only until the first render has completed. It affects nothing but the marker div's
        /// class.
        /// </summary>
        bool loading = true;

        /// <summary>
        /// Sequence numbers 0 to 30 are fixed literals in source order with no branches or loops.
        /// Each render therefore produces the same frame layout, and the second render only finds
        /// the marker class changed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-full pad2");
            // AddMarkupContent inserts each string as raw HTML, so the tags inside it render as
            // elements. All of these strings are constants.
            builder.AddMarkupContent(2, "<h1>Privacy Policy</h1>\r\n    ");
            builder.AddMarkupContent(3, "<p>Below we set out our privacy policy that will govern the way in which we process any personal information that you provide to us. We will notify you if the way in which we process your information is to change at any time.</p>\r\n\r\n    ");
            builder.AddMarkupContent(4, "<p><strong>Our details are:</strong></p>\r\n    ");
            builder.AddMarkupContent(5, "<p><em>\r\n            Cyralor<br>\r\n            Unit 1<br>\r\n            Example Business Park<br>\r\n            Example Way<br>\r\n            Exampletown<br>\r\n            Exampleshire<br>\r\n            EX1 2AB\r\n        </em></p>\r\n\r\n    ");
            builder.AddMarkupContent(6, "<p>Cyralor is the trading name of Northbay Trading Limited, Company Reg No0000000, VAT Reg No GB 000 0000 00.</p>\r\n\r\n    ");
            // The contact links are plain mailto anchors inside the literal. The same address
            // appears again in the access-to-information paragraph, so both literals must be
            // edited together.
            builder.AddMarkupContent(7, "<p>Cyralor's retail customer service manager is responsible for issues relating to the website and may be contacted at <a href=\"mailto:sales@cyralor.example\">sales@cyralor.example</a> or by telephoning 01632 960000 if calling from within the UK, or +44 1632 960000 from outside the UK.</p>\r\n\r\n    ");
            builder.AddMarkupContent(8, "<p>You can access our home page and browse our site without disclosing your personal data save information collected by cookies that we use (see below).</p>\r\n\r\n    ");
            builder.AddMarkupContent(9, "<h2>Who may process data?</h2>\r\n    ");
            builder.AddMarkupContent(10, "<p>Your personal information, which includes your name, address and any other details you provide to us which concern you as an individual, may be processed both by us.</p>\r\n\r\n    ");
            builder.AddMarkupContent(11, "<h2>Purpose of processing</h2>\r\n    ");
            builder.AddMarkupContent(12, "<p>We will use your information for the purpose of fulfilling orders placed by you, processing any other transactions authorised or made by you with us, informing you of special offers and providing other marketing information which we think you may find of interest and undertaking product or customer research/development.</p>\r\n\r\n    ");
            builder.AddMarkupContent(13, "<h2>Disclosure of information</h2>\r\n    ");
            builder.AddMarkupContent(14, "<p>In the unlikely event that a liquidator, administrator or receiver is appointed over us or all or any part of our assets that insolvency practitioner may transfer your information to a third party purchaser of the business provided that purchaser undertakes to use your information for the same purposes as set out in this policy. We undertake not to provide your personal information to third parties save in accordance with this policy. Your information will not be disclosed to government or local authorities or other government institutions save as required by law or other binding regulations.</p>\r\n\r\n    ");
            builder.AddMarkupContent(15, "<h2>Cookies</h2>\r\n    ");
            builder.AddMarkupContent(16, "<p>We may send a small file to your computer when you visit our website. This will enable us to identify your computer, track your behaviour on our website and to identify your particular areas of interest so as to enhance your future visits to this website. We may use cookies to collect and store personal data and we link information stored by cookies with personal data you supply to us. Save for the use of cookies, we do not automatically log data or collect data save for information you specifically provide to us. You can set your computer browser to reject cookies but this may preclude your use of certain parts of this website.</p>\r\n\r\n    ");
            builder.AddMarkupContent(17, "<h2>Security</h2>\r\n    ");
            builder.AddMarkupContent(18, "<p>We have implemented security policies, rules and technical measures to protect the personal data that we have under our control from unauthorised access, improper use and disclosure, unauthorised destruction or accidental loss.</p>\r\n\r\n    ");
            builder.AddMarkupContent(19, "<h2>Access to information</h2>\r\n    ");
            builder.AddMarkupContent(20, "<p>You may ask us whether we are storing personal information about you by emailing us at <a href=\"mailto:sales@cyralor.example\">sales@cyralor.example</a> and, if you wish, we will provide you with a copy of the personal data we hold about you by email. We may ask for proof of your identity before providing any information and reserve the right to refuse to provide information requested if identity is not established.</p>\r\n    ");
            builder.OpenElement(21, "button");
            // Passing this as the receiver makes the component re-render after the click. GoHome
            // takes no arguments, so the parameterless Action overload of Create is used.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
            builder.AddContent(23, "Go Home");
            builder.CloseElement();
            // Closes the page-full wrapper opened at sequence 0. The marker div and the title are
            // placed outside it.
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n\r\n");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", loading ? "loading" : "loaded");
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n");
            builder.OpenComponent<PageTitle>(28);
            // The lambda reads Title when the fragment runs, so a changed Title appears on the
            // next render.
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(title => title.AddContent(30, Title)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Client-side navigation to the root (forceLoad false) that pushes a new history entry
        /// (replace false).
        /// </summary>
        private void GoHome()
            => nav.NavigateTo("/", false, false);

        /// <summary>
        /// firstRender is true only once per component instance. Setting loading inside this check
        /// and calling StateHasChanged causes exactly one extra render. Later renders pass false,
        /// so this cannot loop.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                loading = false;
                StateHasChanged();
            }
        }
    }
}
