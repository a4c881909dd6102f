/*
 * Defines the EF6 context whose DbSets the model lookups, the BLL and the tests query, along with
 * two enums and the upload-log entity and its lookup.
 */
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace WelveNix.DBModel
{
    public class WelveNixDB : DbContext
    {
        /// <summary>
        /// Runs once before the first context is created; the null initializer stops EF from
        /// creating tables or checking the model against them.
        /// </summary>
        static WelveNixDB()
        {
            //表由 schema.sql 建立
            Database.SetInitializer<WelveNixDB>(null);
        }

        /// <summary>
        /// The name= form makes EF read the WelveNixDB entry in the config file's connectionStrings
        /// section and throw if that entry is missing.
        /// </summary>
        public WelveNixDB() : base("name=WelveNixDB") { }

        public DbSet<Employee.EmployeeInfo> EmployeeInfo { get; set; }
        public DbSet<Employee.EmployeeBalance> EmployeeBalance { get; set; }
        public DbSet<UploadLog> UploadLog { get; set; }
        public DbSet<Logs.EmailLog> EmailLog { get; set; }
        public DbSet<Organize.OrganizeInfo> OrganizeInfo { get; set; }
        public DbSet<Record.Rel_Org_Point> Rel_Org_Point { get; set; }
        public DbSet<Record.RechargeApply> RechargeApply { get; set; }
        public DbSet<Record.RechargeRecord> RechargeRecord { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF would look for pluralised table names; with it removed, each class
            // maps to a table with its own name.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }

    public enum OrganizeTypeEnum { Canting = 1 }

    public enum RechargeTypeEnum { 上级分配 = 1 }

    /// <summary>
    /// 上传文件记录
    /// </summary>
    public class UploadLog
    {
        public long UploadLogId { get; set; }
        public string FileUrl { get; set; }
        public int RelCount { get; set; }

        public static UploadLog SearchOne(UploadLogSC sc, WelveNixDB db)
        {
            // Matches FileUrl exactly and returns null when no upload log has that URL.
            return db.UploadLog.FirstOrDefault(t => t.FileUrl == sc.FileUrl);
        }
    }

    public class UploadLogSC
    {
        public string FileUrl { get; set; }
    }
}
