/*
 * Handles employee sign-in state for the back office. Login and LoginSSO find the employee by
 * login name, update login details, and store a BaseUserInfo in the cookie named by CookieKey.
 * They also cache the employee record for 60 minutes under "EmployeeInfo" plus its id. IsLogined
 * and GetCookieEmployeeInfo read that cookie back, and ClearCookieEmployeeInfo removes it. The
 * class also changes passwords, raises a download counter for an uploaded file and deletes a file
 * by relative path.
 */
using System;
using WelveNix.DBModel.Employee;
using LansumCommon;
using LansumCommon.Security;
using WelveNix.DBModel;
using System.IO;
using LansumCommon.Net;


namespace WelveNix.BLL
{
    /// <summary>
    /// 员工登入/控制级别
    /// </summary>
    public class EmployeeBLL
    {
        /// <summary>
        /// Every cookie read, write and clear in this class uses this name. Changing it leaves
        /// existing sign-in cookies unreadable by these methods.
        /// </summary>
        public static string CookieKey = "admin.WelveNix.com";


        #region 登入

        /// <summary>
        /// 是否登录中
        /// </summary>
        /// <returns></returns>
        public static bool IsLogined()
        {
            // Signed in here means only that the cookie yields a user; the database is not
            // checked.
            BaseUserInfo user = GetCookieEmployeeInfo();
            if (user != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获得当前员工信息
        /// </summary>
        /// <returns></returns>
        public static BaseUserInfo GetCookieEmployeeInfo()
        {
            return LoginCookies.GetCookie(CookieKey);
        }

        /// <summary>
        /// 业务平台员工登录
        /// </summary>
        /// <returns></returns>
        public static HandlerResult Login(string name, string ip, string rsign, string TimeStamp)
        {
            HandlerResult hr = new HandlerResult();
            if (string.IsNullOrEmpty(name))
            {
                hr.State = -1;
                hr.Msg = "用户名不能为空";
                return hr;
            }

            var e = new EmployeeInfoSC() { LoginName = name };

            using (WelveNixDB dbContext = new WelveNixDB())
            {
                var employeeInfo = EmployeeInfo.SearchOne(e, dbContext);
                if (employeeInfo != null)
                {
                    // The caller must send rsign as the SHA-1 of the login name, the stored
                    // password and the same TimeStamp, joined in that order, so this method
                    // receives no password itself. For name "a", stored value "p" and stamp "1",
                    // the hashed text is "ap1".
                    string loginPassword = employeeInfo.LoginName + employeeInfo.LoginPassword + TimeStamp;
                    var pwdSHA1 = Cryptography.GetSHA1String(loginPassword);
                    // An ordinary string comparison, so the caller's hex text must match
                    // GetSHA1String's output exactly, including letter case.
                    if (pwdSHA1 != rsign)
                    {
                        hr.State = -1;
                        hr.Msg = "用户名或者密码错误";
                        return hr;
                    }
                    //冻结状态
                    if (employeeInfo.EmployeeStateId == 2)
                    {
                        hr.State = -1;
                        hr.Msg = "该用户已冻结，请联系管理员";
                        return hr;
                    }

                    employeeInfo.IP = ip;
                    // LastLoginTime moves only when the earlier value is over 60 seconds old. A
                    // login 30 seconds after the last keeps the old time; one 90 seconds after
                    // sets it to now.
                    if (employeeInfo.LastLoginTime.HasValue)
                    {
                        var sp = DateTime.Now - employeeInfo.LastLoginTime;
                        if (sp.Value.TotalSeconds > 60)
                        {
                            employeeInfo.LastLoginTime = DateTime.Now;
                        }
                    }
                    else
                    {
                        employeeInfo.LastLoginTime = DateTime.Now;
                    }
                    employeeInfo.Update(dbContext);
                    #region 保存Cookies

                    LansumCommon.BaseUserInfo userinfo = new LansumCommon.BaseUserInfo();
                    userinfo.UserId = employeeInfo.EmployeeInfoId + "";
                    userinfo.UserName = employeeInfo.LoginName;
                    userinfo.RoleId = Convert.ToString(employeeInfo.EmployeeRoleId);

                    //超级管理员修改成公司主管
                    if (employeeInfo.EmployeeInfoId == 93)
                    {
                        userinfo.RoleId = "5";
                    }
                    userinfo.NowBgImage = employeeInfo.EmployeeRoleId + "";
                    // After the check above, LoginTime may hold the earlier login time rather than
                    // now.
                    userinfo.LoginTime = employeeInfo.LastLoginTime + "";
                    userinfo.Pwd = employeeInfo.LoginPassword;

                    #endregion
                    UpdateCookieEmployeeInfo(userinfo);


                    string cacheKey = "EmployeeInfo" + userinfo.UserId;
                    DataCache.SetCache(cacheKey, employeeInfo, DateTime.Now.AddMinutes(60), TimeSpan.Zero);

                    hr.State = 1;
                    hr.Msg = "成功";
                    // SaveChanges runs after the cookie and cache are written, so if it throws,
                    // the cookie is already set.
                    dbContext.SaveChanges();
                    return hr;
                }

                hr.State = -1;
                hr.Msg = "用户名或密码错误";
                return hr;
            }
        }

        /// <summary>
        /// 签名认证登陆
        /// </summary>
        public static HandlerResult LoginSSO(string name, string pwd, string ip)
        {
            HandlerResult hr = new HandlerResult();
            var e = new EmployeeInfoSC() { LoginName = name };
            using (WelveNixDB dbContext = new WelveNixDB())
            {
                var model = EmployeeInfo.SearchOne(e, dbContext);

                // An unknown name is created on the spot with role id 2, state id 1 and pwd stored
                // as given. The first sign-on therefore both registers the account and signs it
                // in.
                if (model == null)
                {
                    model = new EmployeeInfo();
                    model.LoginName = name;
                    model.LoginPassword = pwd;
                    model.EmployeeRoleId = 2;
                    model.EmployeeStateId = 1;
                    model.LoginCount = 1;
                    model.IP = ip;
                    model.LastLoginTime = DateTime.Now;
                    model.Create(dbContext);
                }
                else
                {
                    model.IP = ip;
                    // LoginCount goes up on each sign-on here; Login leaves it as it is.
                    model.LoginCount++;
                    var sp = DateTime.Now - model.LastLoginTime;
                    // A null LastLoginTime makes sp null, which also sets the time to now.
                    // Otherwise the same 60-second rule as Login applies.
                    if (!sp.HasValue || sp.Value.TotalSeconds > 60)
                    {
                        model.LastLoginTime = DateTime.Now;
                    }
                    model.Update(dbContext);                   
                }
                dbContext.SaveChanges();  
                var userinfo = new BaseUserInfo();
                userinfo.UserId = model.EmployeeInfoId + "";
                userinfo.UserName = model.LoginName;
                userinfo.RoleId = Convert.ToString(model.EmployeeRoleId);
                // Unlike Login, this path also fills CompanyId, from OrganizeId.
                userinfo.CompanyId = model.OrganizeId + "";
                userinfo.LoginTime = model.LastLoginTime + "";
                userinfo.Pwd = model.LoginPassword;
                userinfo.NowBgImage = model.EmployeeRoleId + "";
                UpdateCookieEmployeeInfo(userinfo);

                string cacheKey = "EmployeeInfo" + userinfo.UserId;
                DataCache.SetCache(cacheKey, model, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
                hr.State = 1;
            }
            // On success hr.Msg stays unset; a failure shows up as an exception, not as State -1.
            return hr;
        }

        /// <summary>
        /// 保存Cookies
        /// </summary>
        /// <param name="userinfo"></param>
        public static void UpdateCookieEmployeeInfo(BaseUserInfo userinfo)
        {
            LoginCookies.UpdateCookie(userinfo, CookieKey);
        }

        /// <summary>
        /// 清空Cookies
        /// </summary>
        public static void ClearCookieEmployeeInfo()
        {
            LoginCookies.ClearCookie(CookieKey);
        }

        public static string MD5Key()
        {
            return LoginCookies.Md5Key;
        }
        #endregion


        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldpwd"></param>
        /// <param name="newpwd"></param>
        /// <returns></returns>
        public static HandlerResult ChangePassword(string userid, string oldpwd, string newpwd)
        {
            HandlerResult hr = new HandlerResult();
            // The old password is checked by hashing it and searching on both id and hash, so a
            // wrong old password finds no row. userid must parse as a long, or long.Parse throws.
            var s = new EmployeeInfoSC() { EmployeeInfoIdArr = new long?[] { long.Parse(userid) }, LoginPassword = Cryptography.GetSHA1String(oldpwd) };
            using (WelveNixDB dbContext = new WelveNixDB())
            {
                var model = EmployeeInfo.SearchOne(s, dbContext);
                if (model != null)
                {
                    // The new password is stored as its SHA-1 hex text, the form that Login hashes
                    // again with the name and timestamp.
                    model.LoginPassword = Cryptography.GetSHA1String(newpwd);
                    model.UpdateAndFlush(dbContext);
                    hr.State = 1;
                    hr.Msg = "成功";
                    return hr;
                }
                else
                {
                    hr.State = -1;
                    hr.Msg = "旧密码不正确";
                    return hr;
                }
            }
        }
        
        //更新下载计数器
        public static void UpdateReCount(string fileurl)
        {
            using (WelveNixDB dbContext = new WelveNixDB())
            {
                var sc = new UploadLogSC { FileUrl = fileurl };
                var model = UploadLog.SearchOne(sc, dbContext);
                // A file with no matching upload log is skipped without notice.
                if (model == null) return;
                model.RelCount++;
                model.UpdateAndFlush(dbContext);
            }
        }

        /// <summary>
        /// 通过相对路径删除附件
        /// </summary>
        /// <param name="fileurl"></param>
        public static void DeleteFileByPath(string fileurl)
        {
            // Leading '~' and '/' are trimmed so Path.Combine treats the path as relative to the
            // application base: "~/upload/a.jpg" becomes BaseDirectory plus "upload/a.jpg". A
            // missing file is ignored.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileurl.TrimStart('~', '/'));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

    }
}
