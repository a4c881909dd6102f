using System;
using System.IO;
using System.Linq;
using System.Web;
using WelveNix.DBModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelveNix.Tests
{
    /// <summary>
    /// What the ASP.NET host does before a request, and a new database from schema.sql for each test.
    /// </summary>
    public abstract class TestHost
    {
        static TestHost()
        {
            var domain = AppDomain.CurrentDomain;
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
        }

        protected TestHost()
        {
            HttpContext.Current = null;
            NextRequest();
            using (var db = new WelveNixDB())
                db.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        /// <summary>
        /// Starts a new request that carries the cookies that the last response set and did not expire.
        /// </summary>
        protected static void NextRequest()
        {
            var request = new HttpRequest("", "http://localhost/", "");
            var last = HttpContext.Current;
            if (last != null)
            {
                foreach (var cookie in last.Response.Cookies.AllKeys.Select(k => last.Response.Cookies[k]))
                {
                    if (cookie.Expires == DateTime.MinValue || cookie.Expires > DateTime.Now) request.Cookies.Add(cookie);
                }
            }
            HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
        }
    }
}
