/*
 * Handles requests whose "type" value picks one of four handlers: two look up a document by its
 * number and return its key plus detail rows as JSON text, and two build a new numbered header row
 * and signed detail rows from an existing document and save them. The save path reads the source
 * document, takes the highest existing number with the same prefix and adds one to its last three
 * digits, fills rows, then gets adapters from ReadSP, whose commands SetSPCommand builds from
 * stored-procedure metadata. ProcessRequest must run first, since it sets the ConnectionString
 * every query uses.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace appserver
{
    public class RequestHandler
    {
        /// <summary>
        /// Shared state for every query and every command built by SetSPCommand; it is set per
        /// request by ProcessRequest, and the handlers return a quoted message when it is empty.
        /// </summary>
        public string ConnectionString = "";
        /// <summary>
        /// A missing projectid becomes "" before the connection lookup, and a type that matches no
        /// case returns an empty string without touching the database.
        /// </summary>
        public string ProcessRequest(string context)
        {
            String type = Extensions.Request(context, "type");
            string id = Extensions.Request(context, "projectid") ?? "";
            ConnectionString = Extensions.getCon(id);
            switch (type)
            {
                case "xsckl":
                case "xsrkl":
                    return addmain(context);
                case "xsckd":
                case "xsrkd":
                    return adddetail(context);
                case "cgrkl":
                case "cgckl":
                    return rulist(context);
                case "cgrkd":
                case "cgckd":
                    return rudetail(context);
                default:
                    return "";
            }
        }
        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// jsonid and jsonnum are comma lists paired by position, so num[i] is the quantity for
        /// id[i]; moretype is +1 for cgrkd and -1 otherwise and is used as a sign on every quantity
        /// and amount.
        /// </summary>
        public string rudetail(String context)
        {
            //字段
            String[] id = Extensions.Request(context, "jsonid").ToString().Split(',');
            //数量
            String[] num = Extensions.Request(context, "jsonnum").ToString().Split(',');
            String keyid = Extensions.Request(context, "keyid").ToString();
            //用户名
            String userid = Extensions.Request(context, "userid").ToString();
            //出入库类型
            int moretype = Extensions.Request(context, "type").ToString() == "cgrkd" ? 1 : -1;
            if (ConnectionString == "")
            {
                return "\"请正确填写参数\"";
            }
            else
            {
                //单据主表和详表先做判断
                String[] selsql1 = { "select* from sdbs003 where bs00301='" + EscapeSql(keyid) + "'", "select *,bs00605=isnull((select sum(isnull(bs00605,0)) from sdbs006 where bs00606=bs00401),0) from sdbs004 where bs00402='" + EscapeSql(keyid) + "'", "select *,bs00405=isnull((select top 1 bs00405 from sdbs004 where bs00401=bs00606),0)-isnull((select sum(isnull(#1.bs00605,0)) from sdbs006 #1 where #1.bs00606=#2.bs00606 and #1.bs00601<>#2.bs00601),0) from sdbs006 #2 where 1=2" };
                // getDs runs the three queries and names the result tables "0", "1" and "2" by
                // position. The third query has "where 1=2", so it returns no rows but gives dt2
                // the sdbs006 columns plus the computed bs00405 column, which the new detail rows
                // need.
                DataSet ds = DataHelp.getDs(selsql1, ConnectionString);
                DataTable dt = ds.Tables["0"];
                DataTable dt1 = ds.Tables["1"];
                DataTable dt2 = ds.Tables["2"];
                // Reads the first header row; when no sdbs003 row matches keyid this throws before
                // the try block, so no answer string is produced.
                String settype = dt.Rows[0]["bs00302"].ToString();
                // New numbers take the form settype + "/CG" or "/TH" + at least three digits,
                // depending on the sign.
                String sql = "/CG";
                if (moretype == -1)
                {
                    sql = "/TH";
                }
                //查取是否最后一单
                DataTable dt3 = DataHelp.GetDataSet("select top 1 * from sdbs005 where bs00502 like '" + settype + sql + "%' order by len(bs00502) desc,bs00502 desc", ConnectionString);
                //获取系统参数值
                string modetas = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'");
                // The query above orders by length first and then by value, so the top row is the
                // highest number even after it grows past three digits.
                string str = "";
                // Worked example: str1 "A/CG007" gives resul "007", 7+1 = 8, padded to "008", so
                // str is "A/CG008". From "A/CG999" the result is "A/CG1000" with no padding; the
                // next call takes "000" from "A/CG1000" and yields "A/CG1" + "001" = "A/CG1001".
                if (dt3.Rows.Count > 0)
                {
                    //如果当前该类型单据存在，则在这条数据的基础上加1
                    String str1 = dt3.Rows[0]["bs00502"].ToString();
                    int isfir = str1.Length;
                    string resul = str1.Substring(isfir - 3, 3);
                    string str2 = (Convert.ToInt32(resul) + 1).ToString();
                    int lenre = str2.Length;
                    for (int i = lenre; i < 3; i++)
                    {
                        str2 = "0" + str2;
                    }
                    str = str1.Substring(0, isfir - 3) + str2;
                }
                else
                {
                    //新增
                    str = settype + sql + "001";
                }
                // Clearing drops the fetched row but keeps the sdbs005 schema, so the only row
                // left is the new one in Added state and the adapter runs just its insert command
                // for it.
                dt3.Clear();
                //主表数据
                DataRow newRow = dt3.NewRow();
                // mainid is written into every detail row's bs00602, which links the details to
                // this header.
                string mainid = FunctionHelp.getRandomStrByTime();
                newRow["bs00501"] = mainid;
                newRow["bs00502"] = str;
                newRow["bs00503"] = DateTime.Now.ToString("yyyy-MM-dd");
                newRow["bs00504"] = dt.Rows[0]["bs00322"].ToString();
                newRow["bs00505"] = "";//目标
                newRow["bs00506"] = dt.Rows[0]["bs00301"].ToString();
                newRow["bs00507"] = userid;
                newRow["bs00508"] = DateTime.Now.ToString("yyyy-MM-dd");
                //确认放到这里判断了
                if (modetas == "1")
                { 
                    newRow["bs00509"] = 0;
                    newRow["bs00510"] = "";
                    newRow["bs00511"] = "";
                }
                else
                {
                    newRow["bs00509"] = 1;
                    newRow["bs00510"] = userid;
                    newRow["bs00511"] = DateTime.Now.ToString("yyyy-MM-dd");
                }
                newRow["bs00512"] = "";
                newRow["bs00513"] = dt.Rows[0]["bs00304"].ToString();
                newRow["bs00514"] = 0;
                newRow["bs00515"] = 0;
                dt3.Rows.Add(newRow);
                // Form code "12005" selects the procedure set; true gives the master adapter for
                // dt3 and false the detail adapter for dt2.
                SqlDataAdapter s1 = ReadSP("12005", true);
                SqlDataAdapter s2 = ReadSP("12005", false);
                //datagridview2为从表表格
                for (int i = 0; i < id.Length; i++)
                {
                    // Takes the first source detail row whose bs00403 equals id[i]; if none
                    // matches, indexing [0] throws before anything is saved.
                    DataRow newrow = dt1.Select("bs00403='" + id[i] + "'")[0];
                    DataRow newrow1 = dt2.NewRow();
                    newrow1["bs00601"] = FunctionHelp.getRandomStrByTime();
                    newrow1["bs00602"] = mainid;
                    newrow1["bs00603"] = id[i];
                    newrow1["bs00604"] = newrow["bs00404"].ToString();
                    // Quantity with sign applied, e.g. num "5" with moretype -1 gives "-5".
                    newrow1["bs00605"] = (float.Parse(num[i]) * moretype).ToString();
                    newrow1["bs00606"] = newrow["bs00401"].ToString();
                    newrow1["bs00607"] = newrow["bs00406"].ToString();
                    // Amount is bs00406 × quantity × sign, e.g. 2.5 × 4 × 1 = 10.
                    newrow1["bs00608"] = float.Parse(newrow["bs00406"].ToString()) * float.Parse(num[i]) * moretype;
                    newrow1["bs00609"] = "";
                    newrow1["bs00610"] = "";
                    // Fills the computed bs00405 column from the source row's bs00405 less its
                    // summed bs00605 (from the second query) times the sign, e.g. 100 − 30 × 1 =
                    // 70.
                    newrow1["bs00405"] = (float.Parse(newrow["bs00405"].ToString()) - float.Parse(newrow["bs00605"].ToString()) * moretype).ToString();
                    dt2.Rows.Add(newrow1);
                }
                try
                {
                    // Header and details are written together by UpdateInTransaction; any
                    // exception from it becomes the fixed error string, while errors raised
                    // earlier in the method are outside this try.
                    DataHelp.UpdateInTransaction(ConnectionString, s1, dt3, s2, dt2);
                    return "\"yes\"";
                }
                catch (Exception)
                {
                    return "\"系统错误\"";
                }
            }
        }
        /// <summary>
        /// 新增采购仓库弹窗界面
        /// </summary>
        public string rulist(String context)
        {
            //订单单号
            String id = Extensions.Request(context, "keyid").ToString();
            if (ConnectionString == "")
            {
                return "[\"请正确填写参数\"]";
            }
            else
            {
                // Only a null result is checked here; when this table is not null the flow
                // continues to the sdbs003 lookup whatever its row count.
                DataTable dt = DataHelp.GetDataSet("select * from sdbs005 where bs00502= '" + EscapeSql(id) + "'", ConnectionString);
                if (dt == null)
                {
                    return "[\"数据库访问不到\"]";
                }
                else
                {
                    // A match returns a JSON array whose first item is bs00301 of the first
                    // matching header and whose second is the JsonHelp.ToJsonN text of that
                    // document's bs00403/bs00405 rows; no match returns the not-found message.
                    DataTable dt1 = DataHelp.GetDataSet("select * from sdbs003 where bs00302='" + EscapeSql(id) + "'", ConnectionString);
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        // The subquery uses top 1, so only one header's detail rows are returned
                        // even if several headers share the number.
                        string sql1 = "select bs00403,bs00405 from sdbs004  where bs00402=(select top 1 bs00301 from sdbs003 where bs00302='" + EscapeSql(id) + "')";
                        string jsonstr = JsonHelp.ToJsonN(DataHelp.GetDataSet(sql1, ConnectionString)) ;
                        return ("[\"" + dt1.Rows[0]["bs00301"] + "\"," + jsonstr + "]");
                    }
                    else
                    {
                        return "[\"找不到该单号\"]";
                    }
                }
            }
        }
 
        /// <summary>
        /// Same flow as rulist but on sdbs017 for the null check and on sdbs015/sdbs016 for the key
        /// and the bs01603/bs01605 detail rows.
        /// </summary>
        public string addmain(String context)
        {
            //订单单号
            String id = Extensions.Request(context, "keyid").ToString();
            if (ConnectionString == "")
            {
                return "[\"请正确填写参数\"]";
            }
            else
            {
                // The null check only uses this result; its rows, including the bs01530 looked up
                // from sdbs015, are not read further in this method.
                DataTable dt = DataHelp.GetDataSet("select *,bs01530=isnull((select bs01530 from sdbs015 where bs01501=bs01706),'') from sdbs017 where bs01702='" + EscapeSql(id) + "'", ConnectionString);
                if (dt == null)
                {
                    return "[\"数据库访问不到\"]";
                }
                else
                {
                    DataTable dt1 = DataHelp.GetDataSet("select bs01501 from sdbs015 where bs01502='" + EscapeSql(id) + "'", ConnectionString);
                    if (dt1 !=null && dt1.Rows.Count > 0)
                    {
                        string sql1 = "select bs01603,bs01605 from sdbs016 where bs01602=(select top 1 bs01501 from sdbs015 where bs01502='" + EscapeSql(id) + "')";
                        string jsonstr = JsonHelp.ToJsonN(DataHelp.GetDataSet(sql1, ConnectionString));
                        return ("[\"" + dt1.Rows[0]["bs01501"] + "\"," + jsonstr + "]");
                    }
                    else
                    {
                        return "[\"找不到该单号\"]";
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as rudetail on the sdbs015/016/017/018 tables: moretype is +1 for xsckd and -1
        /// otherwise, and numbers use "/XS" or "/TT".
        /// </summary>
        public string adddetail(String context)
        {
            //字段
            String[] id = Extensions.Request(context, "jsonid").ToString().Split(',');
            //数量
            String[] num = Extensions.Request(context, "jsonnum").ToString().Split(',');
            String keyid = Extensions.Request(context, "keyid").ToString();
            //用户名
            String userid = Extensions.Request(context, "userid").ToString();
            //出入库类型
            int moretype = Extensions.Request(context, "type").ToString() == "xsckd" ? 1 : -1;
            if (ConnectionString == "")
            {
                return "\"请正确填写参数\"";
            }
            else
            {
               //单据主表和详表先做判断
                String[] selsql1 = { "select bs01501,bs01502,bs01504,bs01516 from sdbs015 where bs01501='" + EscapeSql(keyid) + "'", "select bs01601,bs01603,bs01604,bs01605,bs01606 from sdbs016 where bs01602='" + EscapeSql(keyid) + "'", "select *,bs01605=isnull((select top 1 bs01605 from sdbs016 where bs01601=bs01806),0)-isnull((select sum(isnull(#1.bs01805,0)) from sdbs018 #1 where #1.bs01806=#2.bs01806 and #1.bs01801<>#2.bs01801),0) from sdbs018 #2 where 1=2" };
                DataSet ds = DataHelp.getDs(selsql1,ConnectionString);
                DataTable dt = ds.Tables["0"];
                DataTable dt1 =  ds.Tables["1"];
                DataTable dt2 = ds.Tables["2"];
                // Throws before the try block when no sdbs015 row matches keyid.
                String settype = dt.Rows[0]["bs01502"].ToString();
                String sql = "/XS";
                if (moretype == -1)
                {
                    sql = "/TT";
                }
                //查取是否最后一单
                DataTable dt3 = DataHelp.GetDataSet("select top 1 * from sdbs017 where bs01702 like '" + settype + sql + "%' order by len(bs01702) desc,bs01702 desc", ConnectionString);
                //获取系统参数值
                string modetas = DataHelp.countUser("SELECT top 1 pa00103 FROM dbo.sdpa001 WHERE  pa00107='CanNeedToCheck'");
                string str = "";
                // Numbering follows the same rule as in rudetail, e.g. "B/XS041" becomes
                // "B/XS042".
                if (dt3.Rows.Count > 0)
                {
                    //如果当前该类型单据存在，则在这条数据的基础上加1
                    String str1 = dt3.Rows[0]["bs01702"].ToString();
                    int isfir = str1.Length;
                    string resul = str1.Substring(isfir - 3, 3);
                    string str2 = (Convert.ToInt32(resul) + 1).ToString();
                    int lenre = str2.Length;
                    for (int i = lenre; i < 3; i++)
                    {
                        str2 = "0" + str2;
                    }
                    str = str1.Substring(0, isfir - 3) + str2;
                }
                else
                {
                    //新增
                    str = settype + sql + "001";
                }
                //重置主表
                dt3.Clear();
                //主表数据
                DataRow newRow = dt3.NewRow();
                string mainid = FunctionHelp.getRandomStrByTime();
                newRow["bs01701"] = mainid;
                newRow["bs01702"] = str;
                newRow["bs01703"] = DateTime.Now.ToString("yyyy-MM-dd");
                newRow["bs01704"] = dt.Rows[0]["bs01516"].ToString();
                newRow["bs01705"] = "";//目标
                newRow["bs01706"] = dt.Rows[0]["bs01501"].ToString();
                newRow["bs01707"] = userid;
                newRow["bs01708"] = DateTime.Now.ToString("yyyy-MM-dd");
                //确认放到这里判断了
                if (modetas == "1")
                {
                    newRow["bs01709"] = 0;
                    newRow["bs01710"] = "";
                    newRow["bs01711"] = "";
                }
                else
                {
                    newRow["bs01709"] = 1;
                    newRow["bs01710"] = userid;
                    newRow["bs01711"] = DateTime.Now.ToString("yyyy-MM-dd");
                }
                newRow["bs01712"] = "";
                newRow["bs01713"] = dt.Rows[0]["bs01504"].ToString();
                newRow["bs01714"] = "";
                newRow["bs01715"] = "";
                newRow["bs01716"] = 0;
                newRow["bs01717"] = 0;
                dt3.Rows.Add(newRow);
                // Form code "12017" selects the procedure set for this master/detail pair.
                SqlDataAdapter s1 = ReadSP("12017", true);
                SqlDataAdapter s2 = ReadSP("12017", false);
                //datagridview2为从表表格
                for (int i = 0; i < id.Length; i++)
                {
                    // An id with no matching bs01603 row makes [0] throw before saving.
                    DataRow newrow = dt1.Select("bs01603='" + id[i] + "'")[0];
                    DataRow newrow1 = dt2.NewRow();
                    newrow1["bs01801"] = FunctionHelp.getRandomStrByTime();
                    newrow1["bs01802"] = mainid;
                    newrow1["bs01803"] = id[i];
                    newrow1["bs01804"] = newrow["bs01604"].ToString();
                    newrow1["bs01805"] = (float.Parse(num[i]) * moretype).ToString();
                    newrow1["bs01806"] = newrow["bs01601"].ToString();
                    newrow1["bs01807"] = 0;
                    newrow1["bs01808"] = newrow["bs01606"].ToString();
                    newrow1["bs01809"] = float.Parse(newrow["bs01606"].ToString()) * float.Parse(num[i]) * moretype;
                    newrow1["bs01810"] = "";
                    newrow1["bs01811"] = 0;
                    // Here the remaining value subtracts the requested quantity, e.g. bs01605 10
                    // with num "3" and sign +1 gives 7.
                    newrow1["bs01605"] = (float.Parse(newrow["bs01605"].ToString()) - float.Parse(num[i]) * moretype).ToString();
                    dt2.Rows.Add(newrow1);
                }
                try
                {
                    DataHelp.UpdateInTransaction(ConnectionString, s1, dt3, s2, dt2);
                    return "\"yes\"";
                }
                catch (Exception e)
                {
                    // Unlike rudetail, the exception message itself is returned inside quotes.
                    return "\"" + e.Message + "\"";
                }
            }
        }
        /// <summary>
        /// 从对象获取存储过程
        /// </summary>
        /// <param name="vFormCode">数据来自哪个Form</param>
        /// <param name="MasterOrDetail">Master为true，Deteail为false</param>
        public virtual SqlDataAdapter ReadSP(string vFormCode, bool MasterOrDetail)
        {
            // Builds an adapter whose insert, update and delete commands come from the
            // configuration row for vFormCode.
            SqlDataAdapter sDA = new SqlDataAdapter();

            DataRow Dr = null;
            DataTable paramstable;
            string insertSPName = "";
            string updateSPName= "";
            string deleteSPName= "";
            DataTable dt = DataHelp.GetDataSet("select * from sdpz001 where pz00102='" + vFormCode + "'", ConnectionString);
            // When no sdbs001 row matches, Dr stays null and the next indexer access throws a
            // NullReferenceException.
            if (dt.Rows.Count > 0) Dr = dt.Rows[0]; 

            // Master takes procedure names from pz00109–pz00111, detail from pz00117–pz00119.
            if (MasterOrDetail)
            {
                insertSPName = Dr["pz00109"].ToString();
                updateSPName = Dr["pz00110"].ToString();
                deleteSPName = Dr["pz00111"].ToString();
            }
            else
            {
                insertSPName = Dr["pz00117"].ToString();
                updateSPName = Dr["pz00118"].ToString();
                deleteSPName = Dr["pz00119"].ToString();
            }

            // Loads parameter metadata for all three procedures in one query; ordering by length
            // of pz00203 then its value puts "2" before "10", and this order becomes the order
            // parameters are added.
            string sql = "select pz00202, pz00204,pz00205,pz00206 from sdpz002 where (pz00202='" + insertSPName + "' or pz00202='" + updateSPName + "' or pz00202 = '" + deleteSPName + "') and pz00208="+ vFormCode + " order by len(pz00203),pz00203";
            paramstable = DataHelp.GetDataSet(sql, ConnectionString);
            // Each call filters the shared metadata table down to that procedure's own rows.
            sDA.InsertCommand = SetSPCommand(insertSPName, paramstable);
            sDA.UpdateCommand = SetSPCommand(updateSPName, paramstable);
            sDA.DeleteCommand = SetSPCommand(deleteSPName, paramstable);
            return sDA;
        }
        /// <summary>
        /// 根据SP名设置存储过程
        /// </summary>
        /// <param name="SPName">存储过程名字</param>
        /// <param name="SPTable">系统函数的设定表</param>
  
        public SqlCommand SetSPCommand(string SPName, DataTable SPTable)
        {
            SqlCommand cmd = new SqlCommand();
            // Each command gets its own new, unopened connection built from the shared
            // ConnectionString.
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = ConnectionString;
            cmd.Connection = conn;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = SPName;

            // Only metadata rows whose pz00202 equals this procedure name become parameters, in
            // the table's existing order.
            DataRow[] myRow = SPTable.Select("pz00202='" + SPName + "'");
            SqlDbType sd = SqlDbType.VarChar;

            foreach (DataRow Dr in myRow)//这里的myRow中应该存储的是从表中取出的参数NAME
            {
                // Maps the stored type name to SqlDbType; any name not listed falls back to
                // VarChar.
                switch (Dr["pz00206"].ToString())
                {
                    case "varchar":
                        sd = SqlDbType.VarChar;
                        break;
                    case "nvarchar":
                        sd = SqlDbType.NVarChar;
                        break;
                    case "decimal":
                        sd = SqlDbType.Decimal;
                        break;
                    case "tinyint":
                        sd = SqlDbType.TinyInt;
                        break;
                    case "int":
                        sd = SqlDbType.Int;
                        break;
                    case "image":
                        sd = SqlDbType.Image;
                        break;
                    default:
                        sd = SqlDbType.VarChar;
                        break;
                }
                SqlParameter parm = new SqlParameter(Dr["pz00204"].ToString(), sd);
                // SourceColumn binds the parameter to a DataTable column, so during an adapter
                // update each row supplies its own value from that column.
                parm.SourceColumn = Dr["pz00205"].ToString();
                cmd.Parameters.Add(parm);
            }
            return cmd;
        }
        /// <summary>
        /// 新增
        /// </summary>
        public string Adds(string context)
        {
            string flag = "";
            String formid = Extensions.Request(context, "formid") ?? "";
            if (formid == "" || ConnectionString == "")
            {
                return "\"请正确填写参数\"";
            }
            else
            {
                // An absent ismain counts as "0", which selects parameters of the procedure named
                // in pz00109; any other value uses pz00117.
                String ismain = Extensions.Request(context, "ismain") ?? "0";
                string sql = "";
                if (ismain == "0")
                {
                    sql = "SELECT  pz00202,pz00204,pz00205, pz00206 FROM sdpz002 LEFT JOIN  sdpz001 ON pz00208=pz00102  where pz00208='" + EscapeSql(formid) + "'";
                    sql += "and pz00202= pz00109 ";
                }
                else
                {
                    sql = "SELECT  pz00202,pz00204,pz00205, pz00206 FROM sdpz002 LEFT JOIN  sdpz001 ON pz00208=pz00102  where pz00208='" + EscapeSql(formid) + "'";
                    sql += "and pz00202= pz00117";
                }
                 DataTable dt = DataHelp.GetDataSet(sql, ConnectionString);
             
                 String colname = Extensions.Request(context, "colname") ?? "";
                 String colvalue = Extensions.Request(context, "colvalue") ?? "";
                 // Names and values are paired by position, e.g. colname "a,b" with colvalue "1,2"
                 // maps a to "1"; fewer values than names makes the index lookup throw.
                 List<string> names = colname.Split(',').ToList();
                 string[] values = colvalue.Split(',');
                 List<SqlParameter> parms = new List<SqlParameter>();
                 // Every metadata row yields one parameter: a typed value when its pz00205 field
                 // is in the list, otherwise a default.
                 foreach (DataRow dr in dt.Rows)
                 {
                     string field = dr["pz00205"].ToString();
                     if (names.Contains(field))
                     {
                         parms.Add(getSqlP(dr, values[names.IndexOf(field)]));
                     }
                     else
                     {
                         parms.Add(getSqldefault(field, dr["pz00206"].ToString()));
                     }
                 }
                return "";
            }
        }
        /// <summary>
        /// 如果字段为空赋初值
        /// </summary>
        public SqlParameter getSqldefault(string name, string type)
        {
            // Defaults are 0 for int and tinyint, 0.0 for decimal, a new time-based random string
            // for "key", and "" for anything else; in Adds the name passed is the row's pz00205
            // value.
            SqlParameter sql = new SqlParameter();
            sql.ParameterName = name;
            switch (type)
            {
                case "int":
                    sql.Value = 0;
                    break;
                case "decimal":
                    sql.Value = 0.0;
                    break;
                case "tinyint":
                    sql.Value = 0;
                    break;
                case "key":
                    sql.Value = FunctionHelp.getRandomStrByTime();
                    break;
                default:
                    sql.Value = "";
                    break;
            }
            return sql;
        }
        /// <summary>
        /// 按字段的类型生成参数
        /// </summary>
        public SqlParameter getSqlP(DataRow dr, string str)
        {
            // The parameter name comes from pz00204; int and tinyint both go through
            // Convert.ToInt32, so non-numeric text throws a FormatException.
            SqlParameter sql = new SqlParameter();
            sql.ParameterName = dr["pz00204"].ToString();
            switch (dr["pz00206"].ToString())
            {
                case "int":
                    sql.Value = Convert.ToInt32(str);
                    break;
                case "decimal":
                    sql.Value = Convert.ToDecimal(str);
                    break;
                case "tinyint":
                    sql.Value =  Convert.ToInt32(str);
                    break;
                default:
                    sql.Value =str;
                    break;
            }
            return sql;
        }
   
        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        } 
    }
}
