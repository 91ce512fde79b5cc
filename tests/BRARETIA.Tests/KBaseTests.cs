/*
 * Tests the KBase article receiver, the list logger and the data mapping, each run inside
 * site.Host.Run and returning plain strings for the asserts to check. Log reads the ProgramLog
 * rows through KBaseDataContext and joins each one as Severity|Class|Method|Message. The first two
 * tests count the rows beforehand and keep only the rows added after that count, so rows left by
 * earlier runs don't matter. EditArticle loads an article through the SharePoint stub, sets its
 * status and approval, and calls Update, which saves the item and calls the receivers registered
 * for ItemUpdated.
 */
using System;
using System.Linq;
using BRARETIA.KBase.Core;
using BRARETIA.KBase.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Xunit;

namespace BRARETIA.Tests
{
    /// <summary>
    /// KBase's receiver, logger and data mapping, run in the example site's application.
    /// </summary>
    [Collection("KBase site")]
    public class KBaseTests
    {
        private const string Url = "http://localhost";
        private readonly TestSite site;

        public KBaseTests(TestSite site)
        {
            this.site = site;
        }

        private static string[] Log()
        {
            using (KBaseDataContext dc = new KBaseDataContext(Url))
            {
                return dc.ProgramLog.ToList().Select(l => string.Join("|", l.Severity, l.Class, l.Method, l.Message)).ToArray();
            }
        }

        /// <summary>
        /// Only the status field goes into the item's change table, because the approval is written
        /// through ModerationInformation. A null status therefore leaves the receiver's
        /// AfterProperties with no status entry.
        /// </summary>
        private static void EditArticle(int id, string status, SPModerationStatusType approval)
        {
            SPListItem item = new SPSite(Url).OpenWeb().Lists.TryGetList("Articles").GetItemById(id);
            if (status != null)
                item[Constants.Article.StatusFieldName] = status;
            item.ModerationInformation.Status = approval;
            item.Update();
        }

        [Fact]
        public void UpdatingAnArticleFiresTheRegisteredReceiver()
        {
            string[] log = (string[])site.Host.Run(() =>
            {
                int before = Log().Length;
                EditArticle(12, "Final", SPModerationStatusType.Approved);
                EditArticle(13, "Final", SPModerationStatusType.Pending);
                EditArticle(2, "Draft", SPModerationStatusType.Approved);
                // Article 3 gets no status, so its AfterProperties status is null. The receiver is
                // expected to log an ERR row with a NullReferenceException for it.
                EditArticle(3, null, SPModerationStatusType.Approved);
                return Log().Skip(before).ToArray();
            });
            const string receiver = "|BRARETIA.KBase.Receivers.PublishArticleEventReceiver|ItemUpdated|";
            Assert.Equal(4, log.Length);
            Assert.Equal("INFO" + receiver + "Article is FINAL and APPROVED", log[0]);
            Assert.Equal("INFO" + receiver + "Article is not FINAL and APPROVED", log[1]);
            Assert.Equal("INFO" + receiver + "Article is not FINAL and APPROVED", log[2]);
            Assert.StartsWith("ERR" + receiver + "Error occured" + Environment.NewLine + "System.NullReferenceException", log[3]);
        }

        [Fact]
        public void ListLoggerWritesLogItemsOnceItHasAContext()
        {
            string[] log = (string[])site.Host.Run(() =>
            {
                int before = Log().Length;
                SPListLogger logger = new SPListLogger();
                // With no DataContextUrl yet, this entry is expected to be dropped, which is why
                // only two rows appear.
                logger.WriteLogEntry(LogSeverity.WARN, "dropped");
                logger.DataContextUrl = Url;
                logger.WriteLogEntry(LogSeverity.WARN, "Cls", "Meth", "first");
                new SPListLogger(Url).WriteLogEntry(LogSeverity.ERR, "Cls", "Meth", "failed", new InvalidOperationException("boom"));
                return Log().Skip(before).ToArray();
            });
            Assert.Equal(2, log.Length);
            Assert.Equal("WARN|Cls|Meth|first", log[0]);
            Assert.StartsWith("ERR|Cls|Meth|failed" + Environment.NewLine + "System.InvalidOperationException: boom", log[1]);
        }

        [Fact]
        public void ArticlesAreMappedFromTheListItems()
        {
            string[] fields = (string[])site.Host.Run(() =>
            {
                using (KBaseDataContext dc = new KBaseDataContext(Url))
                {
                    Article a = dc.Articles.Where(x => x.ID == 13).First();
                    // Created is formatted with "s", giving sortable text without an offset, such
                    // as 2026-03-11T09:13:00. Category is cast to TaxonomyFieldValue and checked
                    // by its label.
                    return new object[] { a.Title, a.Status, a.KBCategory, a.CreatedById, a.CreatedBy, a.ApprovalStatus,
                        a.Created.Value.ToString("s"), ((TaxonomyFieldValue)a.Category).Label, dc.Articles.First(x => x.ID == 1).KBCategory }
                        .Select(Convert.ToString).ToArray();
                }
            });
            // The title is expected with its raw angle brackets, not HTML-encoded.
            Assert.Equal(new[] { "New VPN gateways <2027>", "Final", "General", "2", "Ravi Patel", "Pending",
                "2026-03-11T09:13:00", "Networking", "HowTo" }, fields);
        }
    }
}
