/*
 * Maps the employee and employee-balance tables for Entity Framework and gives each a static
 * lookup over a WelveNixDB context, with the SC classes carrying the search criteria.
 * EmployeeInfo.SearchOne adds one Where filter for each criterion that is not null, so a criterion
 * left null matches every row. It then returns the first match, or null when nothing matches.
 * TryFind and EmployeeBalance.SearchOne each run a single FirstOrDefault query.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using WelveNix.DBModel.Organize;

namespace WelveNix.DBModel.Employee
{
    public class EmployeeInfo
    {
        public long EmployeeInfoId { get; set; }
        public string LoginName { get; set; }
        public string LoginPassword { get; set; }
        public long EmployeeStateId { get; set; }
        public long EmployeeRoleId { get; set; }
        public long? OrganizeId { get; set; }
        public string IP { get; set; }
        public DateTime? LastLoginTime { get; set; }
        public int LoginCount { get; set; }

        /// <summary>
        /// Binds the navigation property MPOrganizeId to the OrganizeId column, so an employee
        /// whose OrganizeId is null has no organisation.
        /// </summary>
        [ForeignKey("OrganizeId")]
        public virtual OrganizeInfo MPOrganizeId { get; set; }

        public static EmployeeInfo SearchOne(EmployeeInfoSC sc, WelveNixDB db)
        {
            IQueryable<EmployeeInfo> q = db.EmployeeInfo;
            if (sc.LoginName != null) q = q.Where(t => t.LoginName == sc.LoginName);
            if (sc.LoginPassword != null) q = q.Where(t => t.LoginPassword == sc.LoginPassword);
            // A null array skips this filter, but an empty array matches no employee, because
            // Contains is false for every id.
            if (sc.EmployeeInfoIdArr != null) q = q.Where(t => sc.EmployeeInfoIdArr.Contains(t.EmployeeInfoId));
            return q.FirstOrDefault();
        }

        public static EmployeeInfo TryFind(long? id, WelveNixDB db)
        {
            // The id is nullable, so a null id matches no row, since EmployeeInfoId can't be null,
            // and the method returns null.
            return db.EmployeeInfo.FirstOrDefault(t => t.EmployeeInfoId == id);
        }
    }

    public class EmployeeInfoSC
    {
        public string LoginName { get; set; }
        public string LoginPassword { get; set; }
        public long?[] EmployeeInfoIdArr { get; set; }
    }

    public class EmployeeBalance
    {
        public long EmployeeBalanceId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public decimal? Point { get; set; }

        public static EmployeeBalance SearchOne(EmployeeBalanceSC sc, WelveNixDB db)
        {
            // EmployeeInfoIdArr is applied without a null check here; the method returns the first
            // balance whose EmployeeInfoId is among the array's ids, or null if there is none.
            return db.EmployeeBalance.FirstOrDefault(t => sc.EmployeeInfoIdArr.Contains(t.EmployeeInfoId));
        }
    }

    public class EmployeeBalanceSC
    {
        public long?[] EmployeeInfoIdArr { get; set; }
    }
}
