/*
 * Runs the BLL end to end as a console program. It fakes the ASP.NET hosting setup and an
 * HttpContext, rebuilds the tables from schema.sql and loads the languages. It then logs in
 * through LoginSSO, carries the login cookie into a second request and has a recharge application
 * approved. HttpContext.Current must be set before the login calls, because the cookie helpers
 * read and write through it.
 */
using System;
using System.IO;
using System.Web;
using LansumCommon;
using WelveNix.BLL;
using WelveNix.DBModel;
using WelveNix.DBModel.Organize;
using WelveNix.DBModel.Record;

namespace WelveNix.Example
{
    class Program
    {
        static void Main()
        {
            //ASP.NET 宿主所做的准备
            var domain = AppDomain.CurrentDomain;
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            var first = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current = first;

            // Runs the whole schema script as one command, which TestHost also does before each
            // test.
            using (var db = new WelveNixDB())
                db.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(domain.BaseDirectory, "schema.sql")));

            CommonSettingsBLL.LoadLanguage();
            Console.WriteLine("Languages: " + CommonSettingsBLL.GetLanguageJSON());

            var login = EmployeeBLL.LoginSSO("zhangsan", "pwd", "127.0.0.1");
            Console.WriteLine("LoginSSO State: " + login.State);

            var next = new HttpRequest("", "http://localhost/", "");
            // Copies the cookie that LoginSSO set on the first response into the next request, as
            // a browser would; the cookie helpers read from the request, not the response.
            next.Cookies.Add(first.Response.Cookies[EmployeeBLL.CookieKey]);
            HttpContext.Current = new HttpContext(next, new HttpResponse(TextWriter.Null));
            Console.WriteLine("IsLogined: " + EmployeeBLL.IsLogined());

            var userId = long.Parse(EmployeeBLL.GetCookieEmployeeInfo().UserId);
            var hr = new HandlerResult();
            using (var db = new WelveNixDB())
            {
                // With an exchange rate of 4, the application for 100 below is worth 100 / 4 = 25
                // points, which matches what RechargeTests expects.
                var organize = db.OrganizeInfo.Add(new OrganizeInfo { OrganizeTypeId = 2, ExchangeRate = 4m });
                // Saved first so that the generated OrganizeId is filled in before the employee is
                // pointed at it.
                db.SaveChanges();
                db.EmployeeInfo.Find(userId).OrganizeId = organize.OrganizeId;
                var apply = db.RechargeApply.Add(new RechargeApply { ApplyId = userId, Amount = 100m, AuditStateId = 0 });
                db.SaveChanges();
                Console.WriteLine("Apply " + apply.Amount + " at exchange rate " + organize.ExchangeRate);
                // State 1 approves the application; the logged-in user is also recorded as the
                // auditor.
                RechargeBLL.PassAudit(hr, db, apply.RelId, 1, userId);
            }
            Console.WriteLine("PassAudit: " + hr.State + " " + hr.Msg);
        }
    }
}
