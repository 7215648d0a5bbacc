/*
 * Runs SQL against the database named by the POS connection string: it makes a connection through
 * the provider factory named by that entry's providerName, binds each argument in order as
 * parameter p0, p1 and so on, and returns any rows as a DataTable.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace dblib
{
    public class cSYS_PROCDAT
    {
        public string PROC_TEXT = "";
    }

    //資料庫存取: web.config 的 POS 連線字串與其 providerName
    public class dbfunc
    {
        //以 @p0, @p1... 帶入參數執行 SQL, 傳回結果
        public static DataTable Query(string sql, params object[] args)
        {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["POS"];
            DataTable dt = new DataTable();
            using (DbConnection conn = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection())
            {
                conn.ConnectionString = cs.ConnectionString;
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = "p" + i;
                    // A null argument is sent as DBNull, so the database sees SQL NULL instead of
                    // a missing value.
                    p.Value = args[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
                conn.Open();
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    // A DELETE or INSERT has no result columns and leaves the table empty, which
                    // lets callers run writes through Query as well.
                    if (dr.FieldCount > 0) dt.Load(dr);
                }
            }
            return dt;
        }
    }
}
