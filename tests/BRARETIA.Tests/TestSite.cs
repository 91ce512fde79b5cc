using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace BRARETIA.Tests
{
    /// <summary>
    /// A copy of the example KBase site, hosted in-process by ASP.NET: pages are requested through
    /// it, and code runs in its application domain as the site's own code does.
    /// </summary>
    public class TestSite : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "kbase-site-" + Guid.NewGuid().ToString("N"));
        public readonly Host Host;

        public TestSite()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BRARETIA.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string site = Path.Combine(root, "examples", "KBase", "Site");
            foreach (string file in Directory.GetFiles(site, "*", SearchOption.AllDirectories))
            {
                string target = Dir + file.Substring(site.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(Dir, "bin", Path.GetFileName(dll)), true);
            Host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Dir);
        }

        public string LogText()
        {
            return File.ReadAllText(Path.Combine(Dir, "App_Data", "Content.xml"));
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("KBase site")]
    public class TestSiteCollection : ICollectionFixture<TestSite>
    {
    }

    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public object Run(Func<object> body)
        {
            return body();
        }

        /// <summary>
        /// A GET of the page, or a POST of the form fields when they are given.
        /// </summary>
        public string Request(string page, string query, string form = null)
        {
            StringWriter writer = new StringWriter();
            HttpRuntime.ProcessRequest(new PageRequest(page, query, form, writer));
            return writer.ToString();
        }

        /// <summary>
        /// A request of the page at its path (Mono's SimpleWorkerRequest takes a page's folder for
        /// the file), posting the form's body when there is one.
        /// </summary>
        private class PageRequest : SimpleWorkerRequest
        {
            private readonly string page;
            private readonly byte[] body;

            public PageRequest(string page, string query, string form, TextWriter output)
                : base(page, query, output)
            {
                this.page = page;
                body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetFilePath()
            {
                return "/" + page;
            }

            public override string GetPathInfo()
            {
                return string.Empty;
            }

            public override string GetHttpVerbName()
            {
                return body == null ? "GET" : "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (body == null)
                return base.GetKnownRequestHeader(index);
            if (index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength)
                    return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }
        }
    }
}
