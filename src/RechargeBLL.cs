/*
 * Settles a recharge request inside a database transaction. PassAudit records the auditor's
 * decision on the request. For an approval, it also turns the amount into points, adds them to the
 * applicant's balance and writes a recharge record. The outcome comes back through the
 * HandlerResult the caller passes in.
 */
using LansumCommon;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Record;
using System;
using System.Linq;
using System.Data.Entity;
using WelveNix.DBModel;

namespace WelveNix.BLL
{
    public class RechargeBLL
    {
        public static void PassAudit(HandlerResult hr, WelveNixDB dbc, long? applyId, long? state, long? auditorId)
        {
            // The request is read before the transaction opens. An id with no match leaves hr
            // untouched.
            var model = dbc.RechargeApply.FirstOrDefault(t=>t.RelId==applyId);
            using (var ts = dbc.Database.BeginTransaction())
            {
                if (model != null)
                {
                    // A request already in state 1 is not processed again, so a repeated approval
                    // adds no more points; the transaction is disposed without a commit.
                    if (model.AuditStateId == 1)
                    {
                        hr.State = 1;
                        hr.Msg = "已同意";
                        return;
                    }
                    model.AuditStateId = state;
                    model.AuditTime = DateTime.Now;
                    model.AuditorId = auditorId;
                    // This write happens inside the open transaction, so it is rolled back
                    // together with the balance change if saving fails below.
                    model.UpdateAndFlush(dbc);
                    //审核同意
                    if (model.AuditStateId == 1)
                    {
                        var userInfo = EmployeeInfo.TryFind(model.ApplyId, dbc);

                        // Points are the amount divided by the exchange rate of the applicant's
                        // organization: an amount of 100 at a rate of 2 gives 50 points.
                        var point = model.Amount / userInfo.MPOrganizeId.ExchangeRate;

                        EmployeeBalanceSC sc = new EmployeeBalanceSC();
                        sc.EmployeeInfoIdArr = new long?[] { model.ApplyId };
                        var balance = EmployeeBalance.SearchOne(sc, dbc);
                        // With no balance row yet, a new one holds just these points.
                        if (balance == null)
                        {
                            balance = new EmployeeBalance();
                            balance.EmployeeInfoId = model.ApplyId;
                            balance.Point = point;
                            balance.Create(dbc);
                        }
                        else
                        {
                            balance.Point += point;
                            balance.Update(dbc);
                        }

                        var addNew = new RechargeRecord();
                        addNew.RechargeTypeId = (long)RechargeTypeEnum.上级分配;
                        addNew.Point = point;
                        // PointBalance records the balance after this recharge.
                        addNew.PointBalance = balance.Point;
                        addNew.Amount = model.Amount;
                        addNew.EmployeeInfoId = model.ApplyId;
                        addNew.AuditorId = auditorId;
                        addNew.AddTime = model.AuditTime;
                        addNew.Create(dbc);

                        try
                        {
                            dbc.SaveChanges();
                            ts.Commit();

                            hr.State = 1;
                            // The points are shown with two decimals, so 50 appears as "50.00".
                            hr.Msg = "充值点数" + point.Value.ToString("f2");
                        }
                        catch (Exception e)
                        {
                            ts.Rollback();
                            LansumCommon.Log4Helper.Error("[PassAudit]" + e);
                            hr.State = -1;
                            hr.Msg = "充值点数" + point.Value.ToString("f2") + "失败。";
                        }
                    }
                    else
                    {
                        // Any state other than 1 is saved and committed as a rejection.
                        dbc.SaveChanges();
                        ts.Commit();
                        hr.State = 1;
                        hr.Msg = "已拒绝";
                    }
                }
            }
        }
    }

}
