// Stand-in for SQL Server and its EF6 provider: System.Data.SQLite.EF6 writes the SQL,
// Mono's own Mono.Data.Sqlite runs it on the system's libsqlite3. Tables come from DBModel/schema.sql.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite.EF6;
using Mono.Data.Sqlite;

namespace WelveNix.Stubs
{
    public class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        static readonly DbProviderServices SqlWriter =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        /// <summary>
        /// Returns the fixed token ISO8601 for every connection, whereas the SQL Server provider
        /// derives its token from the server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "ISO8601";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlWriter.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var written = SqlWriter.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new SqliteCommand(written.CommandText.Replace("last_rows_affected()", "changes()"));
            foreach (DbParameter p in written.Parameters)
            {
                command.Parameters.Add(new SqliteParameter(p.ParameterName, p.DbType)
                {
                    Direction = p.Direction, Size = p.Size, IsNullable = p.IsNullable, Value = p.Value
                });
            }
            return CreateCommandDefinition(command);
        }
    }
}
