/*
 * Drives tests/web/Grid.aspx on the shared WebSite fixture through WebPage, which posts the form
 * back the way a link click would. Each test checks the returned HTML and Events, the text the
 * page's handlers write before <html>. Links are chosen by their visible text, and several of them
 * are single characters whose effect each test shows through the event it expects. Query values
 * such as deny, edit, sort and text change how the page is set up. The last class starts the
 * example site through its run script on its own port.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace GridX.Tests
{
    /// <summary>
    /// WebGrid in tests/web/Grid.aspx, driven by requests and postbacks as a browser drives it.
    /// </summary>
    public class WebGridTests : IClassFixture<WebSite>
    {
        /// <summary>
        /// IClassFixture makes xUnit create one WebSite for all tests in the class, so the servers
        /// start only once.
        /// </summary>
        private readonly WebSite site;

        public WebGridTests(WebSite site)
        {
            this.site = site;
        }

        private WebPage Open(string query)
        {
            // Each WebPage has its own HttpClient and cookie container, so every Open begins a new
            // session.
            return new WebPage(site.Url + "Grid.aspx" + query);
        }

        /// <summary>The Id and Name cells of the rows shown.</summary>
        private static string Rows(WebPage page)
        {
            string rows = "";
            // Matches only Id and Name cells followed by a nested table, giving strings such as
            // "1Anna 2Bruno". Rows without that nested table are not counted.
            foreach (Match m in Regex.Matches(page.Html, @"<td>(\d+)</td><td>([A-Z][a-z]+)</td><td><table")) rows += m.Groups[1].Value + m.Groups[2].Value + " ";
            return rows.Trim();
        }

        [Fact]
        public void FirstViewShowsAliasesLookupsRelatedRowsFooterAndPager()
        {
            WebPage page = Open("");

            // Five rows show on the first view, which matches the selected page size of 5.
            Assert.Equal("1Anna 2Bruno 3Carla 4Dario 5Elena", Rows(page));
            Assert.Contains(">Full name</a>", page.Html);
            Assert.Contains(">Country<", page.Html);
            // Secret is not displayed, but its value still comes back in UpdateCommand (see
            // UpdateHandsOnThePostedValues).
            Assert.DoesNotContain("Secret", page.Html);
            Assert.Contains("<td>Senior</td>", page.Html);
            Assert.Contains("<td>2</td><td>France</td>", page.Html);
            Assert.Contains("People of the test", page.Html);
            Assert.Contains("<option selected=\"selected\" value=\"5\">5</option>", page.Html);
            Assert.Contains("<option value=\"50\">50</option>", page.Html);
            Assert.Contains("<option value=\"2\">2</option>", page.Html);
        }

        [Fact]
        public void LookupShowsAQuestionMarkForANullValueAndTheErrorOfAMissingTextField()
        {
            WebPage page = Open("");
            // After moving to the second page, the lookup shows a question mark for the null
            // value.
            page.Post(page.Links("8")[0]);
            Assert.Contains("<td>?</td>", page.Html);

            // Answer turns the non-OK response into an HttpRequestException that carries the body,
            // and the body must name the missing field Title.
            HttpRequestException error = Assert.Throws<HttpRequestException>(() => Open("?text=Title"));
            Assert.Contains("Title", error.Message);
        }

        [Fact]
        public void PagerLinksPageListAndPageSizeChangeThePage()
        {
            WebPage page = Open("");

            // Link "8" goes to page index 1, which holds rows 6 and 7. Link "9" then returns to
            // index 0, and ":" goes back to index 1.
            page.Post(page.Links("8")[0]);
            Assert.Contains("EVENT PageIndexChanged 1", page.Events);
            Assert.Equal("6Fabio 7Gina", Rows(page));

            page.Post(page.Links("9")[0]);
            Assert.Contains("EVENT PageIndexChanged 0", page.Events);
            page.Post(page.Links(":")[0]);
            Assert.Contains("EVENT PageIndexChanged 1", page.Events);

            // ctl06 and ctl12 are name suffixes of the page-list and page-size selects. Using a
            // select's own name as the target posts it as its change would.
            string list = page.Field("ctl06");
            // Choosing 1 in the page list raises PageIndexChanged 0 and brings back the first five
            // rows.
            page.Post(list, list, "1");
            Assert.Contains("EVENT PageIndexChanged 0", page.Events);
            Assert.Equal("1Anna 2Bruno 3Carla 4Dario 5Elena", Rows(page));

            string size = page.Field("ctl12");
            // A page size of 10 fits all seven rows on one page.
            page.Post(size, size, "10");
            Assert.Equal("1Anna 2Bruno 3Carla 4Dario 5Elena 6Fabio 7Gina", Rows(page));
        }

        [Fact]
        public void HeaderLinksSortButNotTheDisabledSortColumns()
        {
            WebPage page = Open("");

            // Country has no sort link. The Full name link sorts and names the underlying column
            // Name.
            Assert.Empty(page.Links("Country"));
            page.Post(page.Links("Full name")[0]);

            Assert.Contains("EVENT SortCommand Name", page.Events);
        }

        [Fact]
        public void FilterApplyAddsTheTextAndCancelRemovesIt()
        {
            WebPage page = Open("");
            string name = page.Field("Name");

            // The second Apply link is used. An empty filter still raises FilterApply, and the
            // newline in the expected text shows nothing follows the column name.
            page.Post(page.Links("Apply")[1], name, "");
            Assert.Contains("EVENT Filter FilterApply Name\n", page.Events);

            page.Post(page.Links("Apply")[1], name, "an");
            Assert.Contains("EVENT Filter FilterApply Name Name=an", page.Events);

            page.Post(page.Links("Cancel")[1]);
            Assert.Contains("EVENT Filter FilterCancel Name\n", page.Events);
        }

        [Fact]
        public void DeleteRaisesDeleteCommandForItsRowUnlessBeforeDeleteRefuses()
        {
            WebPage page = Open("");
            // The second "r" link deletes the second row, so DeleteCommand carries Id 2. With
            // deny=1 the request is refused and no DeleteCommand is written.
            page.Post(page.Links("r")[1]);
            Assert.Contains("EVENT DeleteCommand 2", page.Events);

            page = Open("?deny=1");
            page.Post(page.Links("r")[1]);
            Assert.DoesNotContain("DeleteCommand", page.Events);
        }

        [Fact]
        public void UpdateHandsOnThePostedValues()
        {
            WebPage page = Open("");
            // The second "!" link puts Bruno's row into edit mode, and while it is open no ">"
            // link is shown.
            page.Post(page.Links("!")[1]);
            Assert.Contains("value=\"Bruno\"", page.Html);
            Assert.Empty(page.Links(">"));

            page.Post(page.Links("R")[0], page.Field("Name"), "Bruna", page.Field("Country"), "1");

            // The event lists the fields by name. Fields not given here keep the values the page
            // already posted: Level stays J and Secret stays hidden.
            Assert.Contains("EVENT UpdateCommand Update Country=1 Id=2 Level=J Name=Bruna Secret=hidden", page.Events);
            // The displayed row still reads Bruno after the update.
            Assert.Contains("2Bruno", Rows(page));
        }

        [Fact]
        public void UpdateWithDisabledEditColumnsGivesNullForTheColumnsLeftOut()
        {
            // Columns listed in edit are left out of the edit zone, so Country has no input and
            // Field returns an empty string. On update those columns arrive as null.
            WebPage page = Open("?edit=Country,Level,Secret");
            page.Post(page.Links("!")[1]);
            Assert.Equal("", page.Field("Country"));

            page.Post(page.Links("R")[0], page.Field("Name"), "Bruna");

            Assert.Contains("EVENT UpdateCommand Update Country=null Id=2 Level=null Name=Bruna Secret=null", page.Events);
        }

        [Fact]
        public void BeforeUpdateRefusingKeepsTheEditZone()
        {
            WebPage page = Open("?deny=1");
            page.Post(page.Links("!")[1]);

            page.Post(page.Links("R")[0], page.Field("Name"), "Bruna");

            Assert.DoesNotContain("UpdateCommand", page.Events);
            // A refused update keeps the edit zone open with the typed value Bruna.
            Assert.Contains("value=\"Bruna\"", page.Html);
        }

        [Fact]
        public void EditOnASortedViewShowsTheClickedRow()
        {
            // Sorted by Id descending, 7Gina is first, and the first edit link must open Gina
            // rather than the first row of the unsorted data.
            WebPage page = Open("?sort=Id DESC");
            Assert.StartsWith("7Gina", Rows(page));

            page.Post(page.Links("!")[0]);

            Assert.Contains("value=\"Gina\"", page.Html);
        }

        [Fact]
        public void InsertOpensAnEmptyEditZoneAndUpdateHandsOnItsValues()
        {
            WebPage page = Open("");
            // Link "1" opens an edit zone with no row's values in it.
            page.Post(page.Links("1")[0]);
            Assert.DoesNotContain("value=\"Anna\"", page.Html);
            Assert.Contains("EditZone", page.Html);
            Assert.Empty(page.Links(">"));

            // All five fields are posted. The event reports Insert, and the page still shows only
            // the original five rows.
            page.Post(page.Links("R")[0], page.Field("Id"), "8", page.Field("Name"), "Hugo", page.Field("Country"), "2", page.Field("Level"), "J", page.Field("Secret"), "s");

            Assert.Contains("EVENT UpdateCommand Insert Country=2 Id=8 Level=J Name=Hugo Secret=s", page.Events);
            Assert.Equal("1Anna 2Bruno 3Carla 4Dario 5Elena", Rows(page));
        }

        [Fact]
        public void CancelGoesBackToViewUnlessBeforeCancelRefuses()
        {
            WebPage page = Open("");
            page.Post(page.Links("!")[0]);
            // Link "S" leaves edit mode unless deny=1 makes the cancel be refused.
            page.Post(page.Links("S")[0]);
            Assert.Contains("EVENT CancelCommand", page.Events);
            Assert.DoesNotContain("EditZone", page.Html);

            page = Open("?deny=1");
            page.Post(page.Links("!")[0]);
            page.Post(page.Links("S")[0]);
            Assert.DoesNotContain("CancelCommand", page.Events);
            Assert.Contains("EditZone", page.Html);
        }
    }
}

namespace GridX.Tests
{
    /// <summary>
    /// The WebGrid example site, started by example/web/run as the README says.
    /// </summary>
    public class ExampleSiteTests
    {
        [Fact]
        public void ExampleSiteShowsThePeopleAndAppliesAnUpdate()
        {
            // Port 18090 keeps the example site apart from the fixture's 18080, so both can run at
            // the same time.
            Process run = WebSite.Start("bash", Path.Combine(WebSite.Root, "example", "web", "run") + " 18090");
            try
            {
                WebSite.WaitFor("http://127.0.0.1:18090/");
                WebPage page = new WebPage("http://127.0.0.1:18090/");
                Assert.Contains("<td>1</td><td>Anna</td>", page.Html);
                Assert.DoesNotContain("Fabio", page.Html);

                page.Post(page.Links("!")[1]);
                // A 20000-character note checks that a long field goes through the postback and
                // comes back in full.
                string note = new string('n', 20000);
                page.Post(page.Links("R")[0], page.Field("Name"), "Bruna", page.Field("Notes"), note);

                Assert.Contains("<td>2</td><td>Bruna</td>", page.Html);
                Assert.Contains(note, page.Html);
            }
            finally
            {
                // Stops the run script even when an assert fails.
                WebSite.Stop(run);
            }
        }
    }
}
