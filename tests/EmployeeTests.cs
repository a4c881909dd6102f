using System.Linq;
using WelveNix.BLL;
using WelveNix.DBModel;
using Xunit;

namespace WelveNix.Tests
{
    public class EmployeeTests : TestHost
    {
        [Fact]
        public void LoginSSO_creates_an_unknown_employee_and_signs_in()
        {
            var hr = EmployeeBLL.LoginSSO("lisi", "pwd", "10.0.0.8");

            Assert.Equal(1, hr.State);
            using (var db = new WelveNixDB())
            {
                var employee = db.EmployeeInfo.Single();
                Assert.Equal("lisi", employee.LoginName);
                Assert.Equal(2, employee.EmployeeRoleId);
                Assert.Equal(1, employee.EmployeeStateId);
                Assert.Equal(1, employee.LoginCount);
                NextRequest();
                Assert.Equal(employee.EmployeeInfoId + "", EmployeeBLL.GetCookieEmployeeInfo().UserId);
            }
        }
    }
}
