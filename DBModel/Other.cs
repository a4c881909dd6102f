/*
 * Entity classes for organisations, e-mail logs, per-organisation point settings, recharge
 * applications and recharge records; they hold only columns and key attributes, and WelveNixDB
 * exposes each one as a DbSet.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveNix.DBModel.Organize
{
    public class OrganizeInfo
    {
        /// <summary>
        /// [Key] is needed because OrganizeId fits neither of EF's key conventions, which are Id
        /// and OrganizeInfoId.
        /// </summary>
        [Key]
        public long OrganizeId { get; set; }
        public long OrganizeTypeId { get; set; }
        public decimal? ExchangeRate { get; set; }
    }
}

namespace WelveNix.DBModel.Logs
{
    public class EmailLog
    {
        public long EmailLogId { get; set; }
        public int EmailTypeId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Email { get; set; }
        public bool IsSuccess { get; set; }
        public string RetCode { get; set; }
    }
}

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 餐厅早/午/晚餐积分
    /// </summary>
    public class Rel_Org_Point
    {
        /// <summary>
        /// The database does not generate this key, so the caller sets it; the tests expect it to
        /// equal the organisation's own id, one row per organisation.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long OrganizeId { get; set; }
        public int zaoPoint { get; set; }
        public int wuPoint { get; set; }
        public int wanPoint { get; set; }
        /// <summary>
        /// The times are stored as strings; the tests expect spans such as 6:00:00-10:00:00.
        /// </summary>
        public string zaoTime { get; set; }
        public string wuTIme { get; set; }
        public string wanTime { get; set; }
    }

    public class RechargeApply
    {
        /// <summary>
        /// [Key] is needed because RelId fits neither EF key convention; the tests pass it to
        /// RechargeBLL.PassAudit as the application id.
        /// </summary>
        [Key]
        public long RelId { get; set; }
        public long? ApplyId { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// The tests create applications with state 0 and expect 1 after approval and 2 after
        /// refusal.
        /// </summary>
        public long? AuditStateId { get; set; }
        public DateTime? AuditTime { get; set; }
        public long? AuditorId { get; set; }
    }

    public class RechargeRecord
    {
        public long RechargeRecordId { get; set; }
        public long RechargeTypeId { get; set; }
        public decimal? Point { get; set; }
        /// <summary>
        /// In the tests this holds the employee's point total after this record's points were
        /// added: 25, then 37.5.
        /// </summary>
        public decimal? PointBalance { get; set; }
        public decimal? Amount { get; set; }
        public long? EmployeeInfoId { get; set; }
        public long? AuditorId { get; set; }
        public DateTime? AddTime { get; set; }
    }
}
