/*
 * Deletes records through a stored procedure whose name and key-parameter name are read from the
 * configuration tables sdpz001 and sdpz002 for the given formid. ProcessRequest picks the
 * connection string from projectid, stores it in ConnectionString, then dispatches on btntype:
 * "delone" goes to deldb for a single key, and anything else goes to DelById for a comma-separated
 * list of keys. Both methods run the same configuration lookup, execute the procedure inside a
 * transaction and return a JSON-quoted message string.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace appserver {
    public class Del {
        /// <summary>
        /// Set by ProcessRequest and read by deldb, so deldb needs it set before it is called;
        /// DelById resolves its own connection string instead.
        /// </summary>
        public string ConnectionString = "";//数据连接
        //获取当前页面的控件值
        public string ProcessRequest(string context) {
            string projectid = context.Request("projectid") ?? "";
            this.ConnectionString = Extensions.getCon(projectid);

            string btntype = context.Request("btntype") ?? "";
            // Any other btntype, including a missing one (empty string), takes the multi-key path.
            switch (btntype) {
                case "delone"://删除一条数据
                    return deldb(context);
                default:
                    return DelById(context);
            }
        }
        /// <summary>
        /// 数据库删除
        /// </summary>
        public string deldb(string context) {
            try {
                string jsonr = "";
                // Single quotes are doubled because formid is concatenated into SQL string
                // literals below.
                string formid = (context.Request("formid") ?? "").Replace("'", "''");
                if (formid == "" || this.ConnectionString == "") {
                    return "\"请正确填写参数\"";
                }

                //sdpz001获取删除过程，主键字段，表名,检查是否删除主表
                string ismain = context.Request("ismain") ?? "0";//0子表，1主表
                string sql = "select top 1 * from sdpz002 where pz00208='" + formid + "' and pz00202=";
                if (ismain == "0") {
                    sql += "(select top 1 pz00111 from sdpz001 where pz00102='" + formid + "')";
                } else {
                    sql += "(select top 1 pz00119 from sdpz001 where pz00102='" + formid + "')";
                }
                DataTable tb = DataHelp.GetDataSet(sql, this.ConnectionString);
                string keyid = context.Request("keyid").ToString();
                // Only the first configuration row is used: its pz00202 is the procedure name and
                // its pz00204 is the parameter name. If no row matches, Rows[0] throws and the
                // outer catch handles it.
                string procedure = tb.Rows[0]["pz00202"].ToString();
                SqlCommand cmd = null;
                using (SqlConnection myCon = new SqlConnection(this.ConnectionString)) {
                    myCon.Open();
                    //开启事务
                    cmd = new SqlCommand();
                    SqlTransaction trans = myCon.BeginTransaction();
                    cmd.Connection = myCon;
                    cmd.CommandText = procedure;
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter[] sqlparams = {
                        new SqlParameter(tb.Rows[0]["pz00204"].ToString(), keyid),
                    };
                    cmd.Parameters.AddRange(sqlparams);
                    cmd.Transaction = trans;
                    try {
                        // ExecuteNonQuery returns -1 when the procedure sets NOCOUNT, and 0 when
                        // nothing is affected; in both cases jsonr stays empty and the method
                        // returns an empty string even though the commit still runs.
                        int res = cmd.ExecuteNonQuery();
                        if (res > 0) {
                            jsonr = "\"删除成功\"";
                        }
                        trans.Commit();
                    } catch (Exception) {
                        // A failure inside the procedure rolls back and returns the failure
                        // message. Errors raised earlier, in the lookup or while opening the
                        // connection, go to the outer catch instead.
                        trans.Rollback();
                        jsonr = "\"删除失败\"";
                    }
                    myCon.Close();
                }
                return jsonr;
            } catch (Exception ex) {
                FunctionHelp.WriteErorrLog(ex);
                // Logs the exception and returns its message wrapped in double quotes, so the
                // response is still shaped like a JSON string.
                return "\"" + ex.Message + "\"";
            }
        }

        /// <summary>
        /// 多条删除
        /// </summary>
        /// <returns>
        /// 响应内容
        /// </returns>
        public string DelById(string context) {
            string backStr = "";
            string formid = (context.Request("formid") ?? "").Replace("'", "''");
            string projectid = context.Request("projectid") ?? "";
            // Resolves its own connection string from projectid rather than using the
            // ConnectionString field.
            string tprcon = Extensions.getCon(projectid);
            if (formid == "" || tprcon == "") {
                return "\"请正确填写参数\"";
            }
            string ismain = context.Request("ismain") ?? "0";//0子表，1主表
            string sql = "select top 1 * from sdpz002 where pz00208='" + formid + "' and pz00202=";
            if (ismain == "0") {
                sql += "(select top 1 pz00111 from  sdpz001 where pz00102='" + formid + "')";
            } else {
                sql += "(select top 1 pz00119 from sdpz001 where pz00102='" + formid + "')";
            }
            DataTable tb = DataHelp.GetDataSet(sql, tprcon);
            string keyid = context.Request("keyid") ?? "";
            // For "5,7,9" there are three keys. An empty keyid still yields one empty key, so the
            // procedure runs once with "".
            string[] keyids = keyid.Split(',');
            string procedure = tb.Rows[0]["pz00202"].ToString();
            SqlCommand cmd = null;
            using (SqlConnection myCon = new SqlConnection(tprcon)) {
                myCon.Open();
                // A single command is reused for every key; clearing its parameters each pass
                // leaves only the current key bound.
                cmd = new SqlCommand();
                cmd.Connection = myCon;
                cmd.CommandText = procedure;
                cmd.CommandType = CommandType.StoredProcedure;
                int inum = 0;
                for (; inum < keyids.Length; inum++) {
                    //开启事务
                    SqlTransaction trans = myCon.BeginTransaction();
                    SqlParameter[] sqlparams = {
                        new SqlParameter(tb.Rows[0]["pz00204"].ToString(), keyids[inum]),
                    };
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddRange(sqlparams);
                    cmd.Transaction = trans;
                    try {
                        cmd.ExecuteNonQuery();
                        trans.Commit();
                    } catch (Exception) {
                        trans.Rollback();
                        // The index is zero-based: if the second of "5,7,9" fails, index 1 is
                        // appended. Messages are joined without a separator.
                        backStr += "第" + inum + "条记录错误";
                    }
                }
                myCon.Close();
            }
            // An empty quoted string means every key was processed without an exception.
            return "\"" + backStr + "\"";
        }

        //是否有效控制
        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
