/*
 * Each call opens its own SqlConnection from the given connection string and disposes it before
 * returning, so calls share no connection state. Errors are handled per method: GetDataSet returns
 * null, RunProcedure returns the exception message, and the others let the exception reach the
 * caller. FormatToString and FormatToInt turn null scalar results into "" or 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// 数据库访问：每个处理程序经由这里读写 SQL Server
    /// </summary>
    public static class DataHelp
    {
        /// <summary>
        /// Fill opens and closes the connection itself, so no Open call is needed. Any exception,
        /// bad SQL included, comes back as null, which JsonHelp renders as [].
        /// </summary>
        public static DataTable GetDataSet(string sql, string con, params SqlParameter[] ps)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(con))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddRange(ps);
                    DataTable dt = new DataTable();
                    new SqlDataAdapter(cmd).Fill(dt);
                    return dt;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each query fills its own table in one shared DataSet, named by its index: "0", "1", and
        /// so on.
        /// </summary>
        public static DataSet getDs(string[] sqls, string con)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(con))
            {
                for (int i = 0; i < sqls.Length; i++)
                {
                    new SqlDataAdapter(sqls[i], conn).Fill(ds, i.ToString());
                }
            }
            return ds;
        }

        public static DataSet getDs(string sql, string con)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = new SqlConnection(con))
            {
                new SqlDataAdapter(sql, conn).Fill(ds);
            }
            return ds;
        }

        public static string countUser(string sql)
        {
            return countUser(sql, Extensions.getCon(""));
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row. No row gives null and a NULL
        /// value gives DBNull, and both end up as "".
        /// </summary>
        public static string countUser(string sql, string con, params SqlParameter[] ps)
        {
            using (SqlConnection conn = new SqlConnection(con))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(ps);
                conn.Open();
                return FormatToString(cmd.ExecuteScalar());
            }
        }

        public static int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, Extensions.getCon(""));
        }

        public static int ExecuteNonQuery(string sql, string con)
        {
            using (SqlConnection conn = new SqlConnection(con))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Success is reported as the text "yes" and failure as the exception message. Any output
        /// parameters in ps are set once the call returns.
        /// </summary>
        public static string RunProcedure(string name, string con, SqlParameter[] ps)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(con))
                {
                    SqlCommand cmd = new SqlCommand(name, conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddRange(ps);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    return "yes";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 主表和明细在同一个事务里保存：任一行失败则全部回滚，异常照常抛给调用者
        /// </summary>
        public static void UpdateInTransaction(string con, SqlDataAdapter master, DataTable masterTable, SqlDataAdapter detail, DataTable detailTable)
        {
            using (SqlConnection conn = new SqlConnection(con))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // All six adapter commands must be non-null, and each is bound to this
                    // connection and transaction. A command run on a connection with an open local
                    // transaction but no Transaction set would throw.
                    foreach (SqlCommand cmd in new[] { master.InsertCommand, master.UpdateCommand, master.DeleteCommand, detail.InsertCommand, detail.UpdateCommand, detail.DeleteCommand })
                    {
                        cmd.Connection = conn;
                        cmd.Transaction = tran;
                    }
                    master.Update(masterTable);
                    detail.Update(detailTable);
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Matching is case-sensitive, so any other name, "NVARCHAR" or null included, maps to
        /// VarChar.
        /// </summary>
        public static SqlDbType getType(string type)
        {
            switch (type)
            {
                case "nvarchar": return SqlDbType.NVarChar;
                case "decimal": return SqlDbType.Decimal;
                case "tinyint": return SqlDbType.TinyInt;
                case "int": return SqlDbType.Int;
                case "image": return SqlDbType.Image;
                default: return SqlDbType.VarChar;
            }
        }

        /// <summary>
        /// int.Parse runs on the text: "12" gives 12, while "12.5", "" (from DBNull) or text too
        /// large for int all give 0.
        /// </summary>
        public static int FormatToInt(object vText)
        {
            if (vText == null)
            {
                return 0;
            }
            try
            {
                return int.Parse(vText.ToString());
            }
            catch
            {
                return 0;
            }
        }

        public static string FormatToString(object vText)
        {
            return vText == null ? "" : vText.ToString();
        }
    }
}
