/*
 * Checks EmployeeBLL's login paths, session cookie and password change, each test starting on a
 * fresh database. Login expects a SHA-1 sign built from the name, the stored password and the
 * timestamp, and Sign here builds it the same way. Employees are inserted with raw SQL so that
 * their ids and stored passwords are exact. A cookie set during one request becomes visible only
 * after NextRequest copies it into the next one.
 */
using System.Linq;
using System.Web;
using LansumCommon;
using LansumCommon.Security;
using WelveNix.BLL;
using WelveNix.DBModel;
using Xunit;

namespace WelveNix.Tests
{
    public class EmployeeTests : TestHost
    {
        const string TimeStamp = "1765650000";

        static string Sign(string name, string pwd)
        {
            return Cryptography.GetSHA1String(name + pwd + TimeStamp);
        }

        static void AddEmployee(long id, string name, string pwd, long state)
        {
            // Stores the password column exactly as given, so each test decides whether it holds
            // plain text or a SHA-1 hash; the role is always 3 and the login count 0.
            using (var db = new WelveNixDB())
                db.Database.ExecuteSqlCommand("INSERT INTO EmployeeInfo (EmployeeInfoId, LoginName, LoginPassword, EmployeeStateId, EmployeeRoleId, LoginCount) VALUES (@p0, @p1, @p2, @p3, 3, 0)", id, name, pwd, state);
        }

        [Fact]
        public void Login_with_the_right_sign_saves_caches_and_writes_the_cookie()
        {
            AddEmployee(93, "boss", "secret", 1);

            // The sign must be SHA-1 of the name, the password as stored and the same timestamp;
            // State 1 means success.
            Assert.Equal(1, EmployeeBLL.Login("boss", "10.0.0.9", Sign("boss", "secret"), TimeStamp).State);

            // A successful login caches the employee under the key EmployeeInfo followed by the
            // id.
            Assert.NotNull(HttpRuntime.Cache["EmployeeInfo93"]);
            using (var db = new WelveNixDB())
            {
                var employee = db.EmployeeInfo.Find(93L);
                Assert.Equal("10.0.0.9", employee.IP);
                Assert.NotNull(employee.LastLoginTime);
            }
            NextRequest();
            var user = EmployeeBLL.GetCookieEmployeeInfo();
            Assert.Equal("93", user.UserId);
            // The row's role is 3, yet the test expects role 5 in the cookie.
            Assert.Equal("5", user.RoleId);
        }

        [Fact]
        public void Login_refuses_an_empty_or_unknown_name_a_wrong_sign_and_a_frozen_employee()
        {
            AddEmployee(1, "frozen", "secret", 2);

            // The four refusals are tested in turn: empty name, unknown name, wrong sign, and an
            // employee whose state is 2, which counts as frozen.
            Assert.Equal("用户名不能为空", EmployeeBLL.Login("", "ip", "", TimeStamp).Msg);
            Assert.Equal("用户名或密码错误", EmployeeBLL.Login("nobody", "ip", "", TimeStamp).Msg);
            Assert.Equal("用户名或者密码错误", EmployeeBLL.Login("frozen", "ip", "bad", TimeStamp).Msg);
            var hr = EmployeeBLL.Login("frozen", "ip", Sign("frozen", "secret"), TimeStamp);
            Assert.Equal(-1, hr.State);
            Assert.Equal("该用户已冻结，请联系管理员", hr.Msg);
            NextRequest();
            // A refused login leaves no cookie that reaches the next request.
            Assert.False(EmployeeBLL.IsLogined());
        }

        [Fact]
        public void LoginSSO_creates_an_unknown_employee_and_counts_a_known_one()
        {
            // An unknown name creates the employee with state 1, and the cookie carries role 2;
            // the second call only updates that same row.
            Assert.Equal(1, EmployeeBLL.LoginSSO("lisi", "pwd", "10.0.0.8").State);
            NextRequest();
            Assert.Equal("2", EmployeeBLL.GetCookieEmployeeInfo().RoleId);
            EmployeeBLL.LoginSSO("lisi", "pwd", "10.0.0.7");

            using (var db = new WelveNixDB())
            {
                var employee = db.EmployeeInfo.Single();
                Assert.Equal("lisi", employee.LoginName);
                Assert.Equal(1, employee.EmployeeStateId);
                // Both logins are counted, including the one that created the row, and the latest
                // IP is kept.
                Assert.Equal(2, employee.LoginCount);
                Assert.Equal("10.0.0.7", employee.IP);
            }
        }

        [Fact]
        public void Session_cookie_is_carried_by_the_next_request_until_cleared()
        {
            Assert.False(EmployeeBLL.IsLogined());
            // This writes the cookie to the current response only; GetCookieEmployeeInfo reads the
            // request, so NextRequest must come first.
            EmployeeBLL.UpdateCookieEmployeeInfo(new BaseUserInfo { UserId = "7", UserName = "张三", RoleId = "2", CompanyId = "3" });

            NextRequest();
            var user = EmployeeBLL.GetCookieEmployeeInfo();
            Assert.Equal(new[] { "7", "张三", "2", "3" }, new[] { user.UserId, user.UserName, user.RoleId, user.CompanyId });
            // Clearing sets an expired cookie, which NextRequest drops, so the following request
            // is not logged in.
            EmployeeBLL.ClearCookieEmployeeInfo();
            NextRequest();
            Assert.False(EmployeeBLL.IsLogined());
        }

        [Fact]
        public void ChangePassword_needs_the_old_password()
        {
            // The stored password is the SHA-1 hash of the plain one; ChangePassword takes the
            // plain old and new passwords and is expected to store the hash of the new one.
            AddEmployee(5, "zhang", Cryptography.GetSHA1String("old"), 1);

            var wrong = EmployeeBLL.ChangePassword("5", "bad", "new");
            Assert.Equal(-1, wrong.State);
            Assert.Equal("旧密码不正确", wrong.Msg);
            Assert.Equal(1, EmployeeBLL.ChangePassword("5", "old", "new").State);
            using (var db = new WelveNixDB())
                Assert.Equal(Cryptography.GetSHA1String("new"), db.EmployeeInfo.Find(5L).LoginPassword);
        }
    }
}
