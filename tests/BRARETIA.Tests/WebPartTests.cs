/*
 * Tests that request the example site's pages through the host of the shared TestSite fixture and
 * check the returned HTML with regular expressions, and the site's log file as well. Because the
 * "KBase site" collection shares one fixture, every test here sees the same copied site and the
 * same log. A postback is imitated by resending the hidden fields of an earlier response as a form
 * body, with the fields of the control being used added on.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace BRARETIA.Tests
{
    /// <summary>
    /// The web parts on the example site's pages, requested as a browser would.
    /// </summary>
    [Collection("KBase site")]
    public class WebPartTests
    {
        private readonly TestSite site;

        public WebPartTests(TestSite site)
        {
            this.site = site;
        }

        private static string Label(string html, string id)
        {
            // Returns the raw inner HTML of the span whose id ends in the given name, so entities
            // stay encoded, as in "&lt;2027&gt;". A missing span gives an empty string, because a
            // failed match's group value is empty.
            return Regex.Match(html, "id=\"ArticleDetails_" + id + "\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;
        }

        private static string[] Titles(string html)
        {
            // Link texts of the article links, in page order, HTML-decoded so they compare with
            // plain titles.
            return Regex.Matches(html, "ArticleDetails.aspx\\?id=\\d+\">([^<]*)</a>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        private static string[] People(string html)
        {
            // Link texts of the expert links, numbered by the repeater, not decoded.
            return Regex.Matches(html, "id=\"SubjectMatterExperts_CSR_\\d+\" href=\"[^\"]*\">([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void ArticleDetailsShowTheArticleOfTheQuery()
        {
            string html = site.Host.Request("AppPages/ArticleDetails.aspx", "ID=13");
            Assert.Equal("13", Label(html, "lblArticleId"));
            Assert.Equal("Ravi Patel", Label(html, "lblAuthor"));
            Assert.Equal("New VPN gateways &lt;2027&gt;", Label(html, "lblTitle"));
            Assert.Equal("General", Label(html, "lblCategory"));
            Assert.Equal("vpn;gateway", Label(html, "lblKeywords"));
            Assert.Equal("Install the VPN client.<br>Sign in with your network account.<br>Choose the nearest gateway.",
                Label(site.Host.Request("AppPages/ArticleDetails.aspx", "ID=1"), "lblContent"));

            // A non-numeric ID, an unknown ID and no query at all each leave the title label at
            // "article.Title" and list no experts.
            foreach (string query in new[] { "ID=abc", "ID=99", "" })
            {
                html = site.Host.Request("AppPages/ArticleDetails.aspx", query);
                Assert.Equal("article.Title", Label(html, "lblTitle"));
                Assert.Empty(People(html));
            }
        }

        [Fact]
        public void SummaryListsApprovedArticlesAndFilters()
        {
            string html = site.Host.Request("Default.aspx", "");
            Assert.Equal(new[] { "Network drive mapping", "Shared mailbox access", "Docking station not detected", "Encrypt a USB drive",
                "Set up email on a phone", "Wi-Fi drops every few minutes", "Printer shows offline",
                "Outlook keeps asking for a password", "Reset a forgotten password", "Connect to the VPN from home" }, Titles(html));

            // Collects the hidden "__" fields, such as view state, as name=value pairs. The
            // trailing "&" added below lets a field whose value is empty, even the last one, be
            // matched as "name=&", so it can be filled in with a pager postback to page 2.
            string state = string.Join("&", Regex.Matches(html, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(m.Groups[2].Value)));
            // The grid's pager shows the older approved articles.
            Assert.Equal(new[] { "Laptop battery drains fast", "Phishing: how to report" }, Titles(site.Host.Request("Default.aspx", "",
                (state + "&").Replace("__EVENTTARGET=&", "__EVENTTARGET=ArticleSummary%24grid&").Replace("__EVENTARGUMENT=&", "__EVENTARGUMENT=Page%242&"))));
            // Naming the Filter button in the form makes the post act as a click on it, and each
            // filter value is added after it.
            string form = state + "&ArticleSummary%24btnFilter=Filter";
            Assert.Equal(new[] { "Outlook keeps asking for a password", "Reset a forgotten password" },
                Titles(site.Host.Request("Default.aspx", "", form + "&ArticleSummary%24txtKeyword=password")));
            // A taxonomy field value is a label and a term GUID joined by "|".
            string email = HttpUtility.UrlEncode("Email|b2e4d7f1-2c3d-4e5f-9a51-6b7c8d9e0f22");
            Assert.Equal(new[] { "Shared mailbox access", "Set up email on a phone", "Outlook keeps asking for a password" },
                Titles(site.Host.Request("Default.aspx", "", form + "&ArticleSummary%24taxCategory=" + email)));
            // A term that is not in the category's term set does not filter.
            Assert.Equal(10, Titles(site.Host.Request("Default.aspx", "", form + "&ArticleSummary%24taxCategory=" + email.Replace("0f22", "0f99"))).Length);

            // The log is shared with the other tests, so only the presence of these entries is
            // checked, not their count.
            Assert.Matches("<LogSeverity>INFO</LogSeverity>\\s*<LogClass>KBArticleSummary</LogClass>", site.LogText());
            Assert.Contains("a.Keywords.Contains(\"password\")", site.LogText());
        }

        [Fact]
        public void ExpertsAreThePeopleResponsibleForTheArticlesTerm()
        {
            string html = site.Host.Request("AppPages/ArticleDetails.aspx", "ID=1");
            Assert.Equal(new[] { "Jane Doe", "Ravi Patel" }, People(html));
            // Only one colleague field, the one after Jane Doe's link, reads "Me".
            Assert.Single(Regex.Matches(html, "<div id=\"ColleagueField\">Me</div>"));
            Assert.Matches("title=\"Jane Doe\"><img [^>]*></a><div id=\"ColleagueField\">Me</div>", html);

            html = site.Host.Request("AppPages/ArticleDetails.aspx", "ID=4");
            Assert.Equal(new[] { "Maria Garcia", "Tom Nguyen" }, People(html));
            Assert.DoesNotContain("ColleagueField", html);
        }
    }
}
