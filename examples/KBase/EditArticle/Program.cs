using System;
using System.Linq;
using Microsoft.SharePoint;
using BRARETIA.KBase.Core;
using BRARETIA.KBase.Data;

namespace EditArticle
{
    /// <summary>
    /// Edits an article as a user's edit in SharePoint would, so that the list's receivers fire:
    ///   EditArticle ID KBSTATUS APPROVAL [SITEURL]
    /// KBSTATUS is a choice value (Draft, Final) or "-" to leave it unset; APPROVAL an
    /// SPModerationStatusType (Approved, Pending, ...). Then prints the newest Log items.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: EditArticle ID KBSTATUS|- APPROVAL [SITEURL]");
                return 2;
            }
            string url = args.Length > 3 ? args[3] : "http://127.0.0.1:8080";
            using (SPSite site = new SPSite(url))
            {
                SPListItem item = site.OpenWeb().Lists.TryGetList(Constants.Configuration.ArticleListName).GetItemById(int.Parse(args[0]));
                if (args[1] != "-")
                    item[Constants.Article.StatusFieldName] = args[1];
                item.ModerationInformation.Status = (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), args[2]);
                item.Update();
            }
            using (KBaseDataContext dc = new KBaseDataContext(url))
            {
                foreach (ProgramLog log in dc.ProgramLog.OrderByDescending(l => l.Id).Take(3))
                {
                    Console.WriteLine("{0} {1} {2}.{3}: {4}", log.Created, log.Severity, log.Class, log.Method, log.Message);
                }
            }
            return 0;
        }
    }
}
