/*
 * Checks RechargeBLL.PassAudit and OrganBLL.UpdateRel on a fresh database, where the constructor
 * adds one organisation, one employee and two pending applications with ids 1 and 2. Approval
 * divides the amount by the organisation's ExchangeRate to get points. It adds those points to the
 * employee's single EmployeeBalance row and writes a RechargeRecord. Refusal only changes the
 * application's state, and an application that is already approved stays as it is.
 */
using System.Linq;
using LansumCommon;
using WelveNix.BLL;
using WelveNix.DBModel;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Organize;
using WelveNix.DBModel.Record;
using Xunit;

namespace WelveNix.Tests
{
    public class RechargeTests : TestHost
    {
        /// <summary>
        /// An employee of an organisation that exchanges 4 to a point, with applications of 100 and 50.
        /// </summary>
        public RechargeTests()
        {
            using (var db = new WelveNixDB())
            {
                // Saved before the employee so that the organisation id exists to point at, and
                // the employee is saved before the applications for the same reason.
                var organize = db.OrganizeInfo.Add(new OrganizeInfo { OrganizeTypeId = 2, ExchangeRate = 4m });
                db.SaveChanges();
                var employee = db.EmployeeInfo.Add(new EmployeeInfo { LoginName = "a", OrganizeId = organize.OrganizeId, EmployeeStateId = 1 });
                db.SaveChanges();
                db.RechargeApply.Add(new RechargeApply { ApplyId = employee.EmployeeInfoId, Amount = 100m, AuditStateId = 0 });
                db.RechargeApply.Add(new RechargeApply { ApplyId = employee.EmployeeInfoId, Amount = 50m, AuditStateId = 0 });
                db.SaveChanges();
            }
        }

        static HandlerResult PassAudit(long applyId, long state)
        {
            var hr = new HandlerResult();
            using (var db = new WelveNixDB())
                RechargeBLL.PassAudit(hr, db, applyId, state, 9);
            return hr;
        }

        [Fact]
        public void PassAudit_approves_credits_the_points_and_adds_to_the_balance()
        {
            // 100 / 4 gives 25 points, shown with two decimals, and 50 / 4 gives 12.5, so the
            // balance becomes 25 + 12.5 = 37.5.
            Assert.Equal("充值点数25.00", PassAudit(1, 1).Msg);
            Assert.Equal("充值点数12.50", PassAudit(2, 1).Msg);

            using (var db = new WelveNixDB())
            {
                Assert.Equal(37.5m, db.EmployeeBalance.Single().Point);
                Assert.Equal(37.5m, db.RechargeRecord.Max(t => t.PointBalance));
                var apply = db.RechargeApply.Find(1L);
                Assert.Equal(new long?[] { 1, 9 }, new[] { apply.AuditStateId, apply.AuditorId });
                // The approval time and the record's time are expected to be the same value.
                Assert.Equal(apply.AuditTime, db.RechargeRecord.First().AddTime);
                var record = db.RechargeRecord.OrderBy(t => t.RechargeRecordId).Select(t => new { t.RechargeTypeId, t.Point, t.PointBalance, t.Amount, t.EmployeeInfoId, t.AuditorId }).First();
                Assert.Equal(new { RechargeTypeId = (long)RechargeTypeEnum.上级分配, Point = (decimal?)25, PointBalance = (decimal?)25, Amount = (decimal?)100, EmployeeInfoId = (long?)1, AuditorId = (long?)9 }, record);
            }
        }

        [Fact]
        public void PassAudit_refuses_and_leaves_an_approved_application_alone()
        {
            // State 2 refuses the application.
            Assert.Equal("已拒绝", PassAudit(2, 2).Msg);
            PassAudit(1, 1);
            // Refusing application 1 after it was approved returns 已同意 and changes nothing: its
            // state stays 1, there is one record and the balance stays 25.
            Assert.Equal("已同意", PassAudit(1, 2).Msg);

            using (var db = new WelveNixDB())
            {
                Assert.Equal(2, db.RechargeApply.Find(2L).AuditStateId);
                Assert.Equal(1, db.RechargeApply.Find(1L).AuditStateId);
                Assert.Equal(25m, db.EmployeeBalance.Single().Point);
                Assert.Equal(1, db.RechargeRecord.Count());
            }
        }

        [Fact]
        public void UpdateRel_gives_a_canteen_its_meal_points_once()
        {
            using (var db = new WelveNixDB())
            {
                // Only an organisation of type Canting gets a point row; a second call adds no
                // second row, and the constructor's organisation, id 1 and type 2, gets none.
                var canteen = db.OrganizeInfo.Add(new OrganizeInfo { OrganizeTypeId = (long)OrganizeTypeEnum.Canting });
                db.SaveChanges();
                OrganBLL.UpdateRel(canteen, db);
                OrganBLL.UpdateRel(canteen, db);
                OrganBLL.UpdateRel(db.OrganizeInfo.Find(1L), db);

                // AsNoTracking reads the row from the database rather than from entities this
                // context already tracks.
                var point = db.Rel_Org_Point.AsNoTracking().Single();
                Assert.Equal(canteen.OrganizeId, point.OrganizeId);
                // The expected defaults are points 3, 6 and 4, followed by the three time spans,
                // all joined by spaces.
                Assert.Equal("3/6/4 6:00:00-10:00:00 10:00:00-16:00:00 16:00:00-23:59:59",
                    point.zaoPoint + "/" + point.wuPoint + "/" + point.wanPoint + " " + point.zaoTime + " " + point.wuTIme + " " + point.wanTime);
            }
        }
    }
}
