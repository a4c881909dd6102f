// Stand-in for LansumCommon, the maker's common library, which cannot be had:
// only the members that WelveNix.BLL calls, written from those calls.
using System;
using System.Data.Entity;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using log4net;
using log4net.Config;
using Newtonsoft.Json;

namespace LansumCommon
{
    public class HandlerResult
    {
        public int State { get; set; }
        public string Msg { get; set; }
    }

    public class BaseUserInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string RoleId { get; set; }
        public string CompanyId { get; set; }
        public string NowBgImage { get; set; }
        public string LoginTime { get; set; }
        public string Pwd { get; set; }
    }

    /// <summary>
    /// 实体的增改: Create/Update 只登记, *AndFlush 同时保存
    /// </summary>
    public static class EntityExtensions
    {
        public static void Create<T>(this T entity, DbContext db) where T : class
        {
            db.Set<T>().Add(entity);
        }

        public static void Update<T>(this T entity, DbContext db) where T : class
        {
            db.Entry(entity).State = EntityState.Modified;
        }

        public static void CreateAndFlush<T>(this T entity, DbContext db) where T : class
        {
            entity.Create(db);
            db.SaveChanges();
        }

        public static void UpdateAndFlush<T>(this T entity, DbContext db) where T : class
        {
            entity.Update(db);
            db.SaveChanges();
        }
    }

    /// <summary>
    /// 登录信息存于 Cookie: JSON 加上以 Md5Key 算出的签名
    /// </summary>
    public static class LoginCookies
    {
        public static string Md5Key = System.Configuration.ConfigurationManager.AppSettings["Md5Key"];

        public static BaseUserInfo GetCookie(string key)
        {
            var cookie = HttpContext.Current.Request.Cookies[key];
            var parts = cookie == null ? new string[0] : HttpUtility.UrlDecode(cookie.Value ?? "").Split('\n');
            if (parts.Length != 2 || parts[1] != Sign(parts[0])) return null;
            return JsonConvert.DeserializeObject<BaseUserInfo>(parts[0]);
        }

        public static void UpdateCookie(BaseUserInfo user, string key)
        {
            var json = JsonHelper.SerializeToString(user);
            HttpContext.Current.Response.Cookies.Add(new HttpCookie(key, HttpUtility.UrlEncode(json + "\n" + Sign(json))) { HttpOnly = true });
        }

        public static void ClearCookie(string key)
        {
            HttpContext.Current.Response.Cookies.Add(new HttpCookie(key, "") { Expires = DateTime.Now.AddDays(-1) });
        }

        static string Sign(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return Security.Cryptography.Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text + Md5Key)));
        }
    }

    public static class DataCache
    {
        public static void SetCache(string key, object value, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            HttpRuntime.Cache.Insert(key, value, null, absoluteExpiration, slidingExpiration);
        }
    }

    public static class JsonHelper
    {
        public static string SerializeToString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }

    public static class PropertyHelper
    {
        public static T GetProperty<T>(object obj, string name)
        {
            return (T)obj.GetType().GetProperty(name).GetValue(obj);
        }
    }

    public static class Log4Helper
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(Log4Helper));

        static Log4Helper()
        {
            BasicConfigurator.Configure();
        }

        public static void Error(string message)
        {
            Log.Error(message);
        }
    }
}

namespace LansumCommon.Security
{
    public static class Cryptography
    {
        public static string GetSHA1String(string text)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                return Hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        internal static string Hex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}

namespace LansumCommon.Net
{
    public static class SendMail2
    {
        public static SmtpClient MailSmtpServer(string host, string userName, string password)
        {
            return new SmtpClient(host) { Credentials = new NetworkCredential(userName, password) };
        }

        public static MailMessage MailMessage2(string from, string displayName, string to, string subject, string body, string[] attachFiles)
        {
            return new MailMessage(new MailAddress(from, displayName, Encoding.UTF8), new MailAddress(to))
            {
                Subject = subject, Body = body, SubjectEncoding = Encoding.UTF8, BodyEncoding = Encoding.UTF8
            };
        }
    }
}
