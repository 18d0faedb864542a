/*
 * Saves one form record and returns a quoted reply string. ProcessRequest picks the connection
 * string from projectid and stores it in the con field. Every query in the class reads that field,
 * so ProcessRequest must run first. Adds reads the form's config row and checks the posted values
 * against the columns that must be unique. It then picks a stored procedure, matches its
 * configured parameters to posted column names, and fills missing ones with typed defaults. For
 * two form codes it first saves detail rows through a SqlDataAdapter built by ReadSP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace appserver
{
    public class Add
    {
        /// <summary>
        /// Connection string shared by every query here. It is only set in ProcessRequest, and Adds
        /// refuses to run while it is empty.
        /// </summary>
        private string con = "";
        public string ProcessRequest(string context)
        {
            string projectid = Extensions.Request(context, "projectid") ?? "";
            con = Extensions.getCon(projectid);
            return Adds(context);
        }
        #region 保存数据
        /// <summary>
        /// Returns "yes", or mainid when bakid is "1", wrapped in double quotes. It returns a
        /// duplicate message when a unique column already holds a posted value. Any exception
        /// becomes its message plus "!" in quotes.
        /// </summary>
        private string Adds(string context)
        {
            try
            {
                string key = "";
                string formid = Extensions.Request(context, "formid") ?? "";
                string userid = Extensions.Request(context, "userid");
                string logid = Extensions.Request(context, "logid") ?? "";
                string datetime = DateTime.Now.ToString("yyyy-MM-dd");
                string procedurename = "";
                // Stops before any query when formid is missing or no connection string was found
                // for projectid.
                if (formid == "" || con == "") { return "\"请正确填写参数\""; }
                String ismain = Extensions.Request(context, "ismain") ?? "0";
                string mainid = Extensions.Request(context, "mainid") ?? "";
                string sql = "";
                // Runs two queries in one batch: the form's config row, and the columns flagged
                // pz01021='1' for the uniqueness check. They are read back as tables "0" and "1".
                string[] sqls = { "select pz00109,pz00110,pz00112,pz00117,pz00118, pz00127,pz00128,pz00140,pz00145,pz00146,pz00147 from sdpz001 where pz00102='" + formid.Replace("'", "''") + "'", "  SELECT PZ01012 FROM dbo.sdpz010 WHERE  pz01021='1'  AND PZ01002='" + formid.Replace("'", "''") + "'" };
                DataSet ds = DataHelp.getDs(sqls, con);
                DataTable dt = ds.Tables["0"];
                DataTable dt_Must = ds.Tables["1"];
                bool is_ok = false;
                // The duplicate check is skipped when no columns are flagged or when the request
                // carries a mainid.
                if (dt_Must.Rows.Count == 0 || mainid != "")
                {
                    is_ok = true;
                }
                else
                {
                    // colname and colvalue are parallel comma lists. A flagged column that is not
                    // posted gives LastIndexOf -1, and indexing with it throws into the outer
                    // catch.
                    List<string> collst = Extensions.Request(context, "colname").ToString().Split(',').ToList();
                    string[] ccv = Extensions.Request(context, "colvalue").ToString().Split(',');
                    // "1=2" seeds an always-false condition so that every flagged column can be
                    // appended with " or ". For example, columns code and name with posted values
                    // x and y give "1=2 or code='x' or name='y'". If colname repeats a column, the
                    // last value is used.
                    string cws = "1=2 ";
                    foreach (DataRow item in dt_Must.Rows)
                    {
                        cws += " or " + item["pz01012"] + "='" + ccv[collst.LastIndexOf(item["pz01012"].ToString())].Replace("'", "''") + "' ";
                    }
                    // The table checked is named by pz00112 of the config row. A missing config
                    // row makes Rows[0] throw.
                    string csql = "select  count(1) from " + dt.Rows[0]["pz00112"] + " where " + cws;
                    // The record counts as unique only when the count comes back as the string
                    // "0".
                    is_ok = DataHelp.countUser(csql, con) == "0";
                }
                if (is_ok)
                {
                    sql = "SELECT pz00204,pz00205, pz00206 FROM sdpz002   where pz00208='" + formid.Replace("'", "''") + "' ";
                    // ismain "0" uses pz00109, or pz00110 when a mainid is given. Any other ismain
                    // uses pz00117, or pz00118 with a mainid.
                    if (ismain == "0")
                    {
                        if (mainid == "")
                        {
                            procedurename = dt.Rows[0]["pz00109"].ToString();
                        }
                        else
                        {
                            procedurename = dt.Rows[0]["pz00110"].ToString();
                        }
                    }
                    else
                    {
                        if (mainid == "")
                        {
                            procedurename = dt.Rows[0]["pz00117"].ToString();
                        }
                        else
                        {
                            procedurename = dt.Rows[0]["pz00118"].ToString();
                        }
                    }
                    // Ordering by length first makes numeric-like pz00203 values sort numerically,
                    // so "2" comes before "10".
                    sql += "and pz00202= '" + procedurename + "' ORDER  BY LEN(pz00203), pz00203";
                    if (mainid == "")
                    {
                        // A new record gets a generated key. It is later posted as the pz00147
                        // value and passed to the detail inserts.
                        mainid = FunctionHelp.getRandomStrByTime();
                    }
                    DataTable pdt = DataHelp.GetDataSet(sql, con);
                    string cdt = Extensions.Request(context, "colname");
                    string cls = Extensions.Request(context, "colvalue");
                    // Every column name appended to cdt gets exactly one value appended to cls, so
                    // positions stay aligned. For example, colname "a" and colvalue "5" become
                    // "a,X,Y,Z" and "5,0,,". Here X, Y and Z are the names held in pz00127,
                    // pz00128 and pz00140.
                    if (dt.Rows[0]["pz00127"].ToString() != "")
                    {
                        cdt += "," + dt.Rows[0]["pz00127"].ToString();
                        cdt += "," + dt.Rows[0]["pz00128"].ToString();
                        cdt += "," + dt.Rows[0]["pz00140"].ToString();

                        cls += ",0";
                        cls += ",";
                        cls += ",";
                    }
                    // When pz00145 is configured, its two columns receive the user id and today's
                    // date in yyyy-MM-dd form.
                    if (dt.Rows[0]["pz00145"].ToString() != "")
                    {
                        cdt += "," + dt.Rows[0]["pz00145"].ToString();
                        cdt += "," + dt.Rows[0]["pz00146"].ToString();
                        cls += "," + userid;
                        cls += "," + datetime;
                    }
                    cdt += "," + dt.Rows[0]["pz00147"].ToString();
                    cls += "," + mainid;
                    // Splitting on commas means a posted value that itself contains a comma would
                    // shift every later value by one position.
                    List<string> c = cdt.Split(',').ToList();
                    string[] v = cls.Split(',');
                    List<SqlParameter> list = new List<SqlParameter>();
                    // Each parameter is matched by its column name in pz00205. IndexOf takes the
                    // first occurrence here, unlike the duplicate check above. Parameters whose
                    // column was not posted get a default chosen by the type in pz00206.
                    foreach (DataRow pdr in pdt.Rows)
                    {
                        string cc = pdr["pz00205"].ToString();
                        if (c.Contains(cc))
                        {
                            list.Add(getSqlP(pdr, v[c.IndexOf(cc)]));
                        }
                        else
                        {
                            list.Add(getSqldefault(cc, pdr["pz00206"].ToString()));
                        }
                    }
                    string is_ok2 = "yes";
                    string str = "系统错误!";
                    string ids = Extensions.Request(context, "ids");
                    string bakid = Extensions.Request(context, "bakid");
                    // This tests the mainid from the request, not the local variable that may have
                    // just been generated. Detail rows are therefore only inserted for new
                    // records.
                    if ((Extensions.Request(context, "mainid") ?? "") == "")
                    {
                        // Only forms "12015" and "12003" insert detail rows. For every other form,
                        // is_ok2 stays "yes".
                        switch (formid)
                        {
                            case "12015":
                                is_ok2 = InsertBs016Rows(context, mainid);
                                break;
                            case "12003":
                                is_ok2 = InsertBs004Rows(context, mainid);
                                break;
                            default:
                                break;
                        }
                    }
                    // When the detail insert fails, the procedure is skipped and str keeps its
                    // initial error text. The detail message itself is not returned.
                    if (is_ok2 == "yes")
                    {
                        str = DataHelp.RunProcedure(procedurename, con, list.ToArray());
                    }
                    if (str == "yes")
                    {
                        // With bakid "1", a successful save returns the record key instead of
                        // "yes".
                        if (bakid == "1")
                        {
                            str = mainid;
                        }
                    }
                    if ((Extensions.Request(context, "mainid") ?? "") == "")
                    {
                        // checkfunction is called for new records only, and only when this count
                        // comes back as "0".
                        string str2 = DataHelp.countUser("SELECT pa00103 FROM dbo.sdpa001 WHERE pa00107='CanNeedToCheck'", con);
                        if (str2 == "0")
                        {
                            FunctionHelp.checkfunction(userid, formid, mainid, con);
                        }
                    }
                    return "\"" + str + "\"";
                }
                else
                {
                    return "\"你输入的信息有重复!\"";
                }
            }
            catch (Exception ex)
            {
                return "\"" + ex.Message + "!\"";
            }
        }
        /// <summary>
        /// Builds a parameter for a procedure argument that has no posted value, naming it "@" plus
        /// the column name. Type "key" gets a fresh generated string, the numeric types get zero,
        /// and anything else gets a single space.
        /// </summary>
        public SqlParameter getSqldefault(string name, string type)
        {
            SqlParameter sp = new SqlParameter();
            sp.ParameterName = "@" + name;
            sp.SqlDbType = DataHelp.getType(type);
            switch (type)
            {
                case "int": sp.Value = 0; break;
                case "decimal": sp.Value = 0d; break;
                case "tinyint":
                    sp.Value = 0; break;
                case "key": sp.Value = FunctionHelp.getRandomStrByTime(); break;
                default:
                    sp.Value = " "; break;
            }
            return sp;
        }
        /// <summary>
        /// The parameter name is taken from pz00204 as stored, with no "@" added. Convert.ToInt32
        /// and Convert.ToDecimal throw on empty or non-numeric text. Adds turns that into its error
        /// reply.
        /// </summary>
        public SqlParameter getSqlP(DataRow dr, string str)
        {
            SqlParameter sp = new SqlParameter();
            sp.ParameterName = dr["pz00204"].ToString();
            sp.SqlDbType = DataHelp.getType(dr["pz00206"].ToString());
            switch (dr["pz00206"].ToString())
            {
                case "int": sp.Value = Convert.ToInt32(str); break;
                case "decimal": sp.Value = Convert.ToDecimal(str); break;
                case "tinyint":
                    sp.Value = Convert.ToInt32(str); break;
                default:
                    sp.Value = str; break;
            }
            return sp;
        }
        #region 领用
        /// <summary>
        /// Builds one new sdbs016 row per id from the parallel lists ids, nums and mons, plus an
        /// optional price list. The rows are saved through the adapter for form "12015", using the
        /// pz00117 procedures. Returns "yes" or the exception message.
        /// </summary>
        public string InsertBs016Rows(string context, string manid)
        {
            // If Request returns null for ids, nums or mons, calling ToString throws before any
            // row is built.
            string ids = Extensions.Request(context, "ids").ToString(); string[] idlist = ids.Split(',');
            string nums = Extensions.Request(context, "nums").ToString(); string[] numlist = nums.Split(',');
            string mons = Extensions.Request(context, "mons").ToString(); string[] monlist = mons.Split(',');
            string prices = Extensions.Request(context, "price") ?? ""; string[] pricelist = prices.Split(',');
            // "where 1=2" fetches only the schema of sdbs016. Replacing commas turns "a,b" into
            // the list ('a','b') for the item lookup.
            string[] sqla = { "select * from sdbs016 where 1=2", "select bs00201,bs00208,bs00211 from sdbs002 where  bs00201 in ('" + ids.Replace("'", "''").Replace(",", "','") + "')" };
            DataSet ds = DataHelp.getDs(sqla, con);
            DataTable dt = ds.Tables["0"];
            DataTable dt1 = ds.Tables["1"];
            SqlDataAdapter Adapter = ReadSP("12015", false);
            for (int i = 0; i < idlist.Length; i++)
            {
                // An id with no matching sdbs002 row leaves Select empty, so [0] throws.
                DataRow dr1 = dt1.Select("bs00201='" + idlist[i].Replace("'", "''") + "'")[0];
                DataRow dr = dt.NewRow();
                double price = double.Parse(dr1["bs00211"].ToString());
                // Any non-empty price text replaces the stored bs00211 price for every row. The
                // price list then needs one entry per id.
                if (prices.Length > 0) { price = double.Parse(pricelist[i]); }
                dr["bs01601"] = FunctionHelp.getRandomStrByTime();
                dr["bs01602"] = manid;
                dr["bs01603"] = idlist[i];
                dr["bs01604"] = dr1["bs00208"].ToString();
                dr["bs01605"] = double.Parse(numlist[i]);
                dr["bs01606"] = price;
                dr["bs01607"] = double.Parse(monlist[i]);
                dr["bs01608"] = 1;
                dr["bs01609"] = price;
                dr["bs01611"] = "";
                dr["bs01616"] = 0;
                dr["bs01617"] = price;
                // bs01618 is only filled when the table actually has that column.
                if (dt.Columns.Contains("bs01618"))
                {
                    dr["bs01618"] = double.Parse(monlist[i]);
                }
                dt.Rows.Add(dr);
            }
            try
            {
                // Update sends each added row to the adapter's InsertCommand. Parameter values are
                // copied from row columns through each parameter's SourceColumn.
                Adapter.Update(dt);
                return "yes";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #region 入库
        /// <summary>
        /// Same flow as InsertBs016Rows, but for sdbs004 under form "12003", with the base price
        /// taken from bs00210. On failure it returns a fixed quoted error text rather than the
        /// exception message.
        /// </summary>
        public string InsertBs004Rows(string context, string manid)
        {
            string ids = Extensions.Request(context, "ids").ToString(); string[] idlist = ids.Split(',');
            string nums = Extensions.Request(context, "nums").ToString(); string[] numlist = nums.Split(',');
            string mons = Extensions.Request(context, "mons").ToString(); string[] monlist = mons.Split(',');
            string prices = Extensions.Request(context, "price") ?? ""; string[] pricelist = prices.Split(',');
            string[] sqla = { "select * from sdbs004 where 1=2", "select bs00201,bs00208,bs00210 from sdbs002 where  bs00201 in ('" + ids.Replace("'", "''").Replace(",", "','") + "')" };
            DataSet ds = DataHelp.getDs(sqla, con);
            DataTable dt = ds.Tables["0"];
            DataTable dt1 = ds.Tables["1"];
            SqlDataAdapter Adapter = ReadSP("12003", false);
            for (int i = 0; i < idlist.Length; i++)
            {
                DataRow dr1 = dt1.Select("bs00201='" + idlist[i].Replace("'", "''") + "'")[0];
                DataRow dr = dt.NewRow();
                double price = double.Parse(dr1["bs00210"].ToString());
                if (prices.Length > 0) { price = double.Parse(pricelist[i]); }
                dr["bs00401"] = FunctionHelp.getRandomStrByTime();
                dr["bs00402"] = manid;
                dr["bs00403"] = idlist[i];
                dr["bs00404"] = dr1["bs00208"].ToString();
                dr["bs00405"] = double.Parse(numlist[i]);
                dr["bs00406"] = price;
                dr["bs00407"] = double.Parse(monlist[i]);
                dr["bs00408"] = 0;
                dr["bs00409"] = double.Parse(monlist[i]);
                dr["bs00410"] = 1;
                dr["bs00412"] = price;
                // The price goes to bs00417 when that column exists, otherwise to bs00413.
                if (dt.Columns.Contains("bs00417"))
                {
                    dr["bs00417"] = price;
                }
                else
                {
                    dr["bs00413"] = price;
                }
                dr["bs00414"] = "";
                dr["bs00415"] = "";
                dr["bs00416"] = "";
                dt.Rows.Add(dr);
            }
            try
            {
                Adapter.Update(dt);
                return "yes";
            }
            catch (Exception)
            {
                return "\"系统错误\"";
            }
        }
        #endregion
        #endregion
        #region 准备SqlDataAdapter
        /// <summary>
        /// Builds insert, update and delete stored-procedure commands from the config row of
        /// vFormCode. MasterOrDetail true uses pz00109, pz00110 and pz00111; false uses pz00117,
        /// pz00118 and pz00119. If no config row exists, dr stays null and the first field read
        /// throws.
        /// </summary>
        public virtual SqlDataAdapter ReadSP(string vFormCode, bool MasterOrDetail)
        {
            SqlDataAdapter Adapter = new SqlDataAdapter();
            DataRow dr = null;
            String insertSPName = "", updateSPName = "", deleteSPName = "";
            DataTable dt = DataHelp.GetDataSet("select * from sdpz001 where pz00102='" + vFormCode + "'", con);
            if (dt.Rows.Count > 0)
                dr = dt.Rows[0];
            if (MasterOrDetail)
            {
                insertSPName = dr["pz00109"].ToString();
                updateSPName = dr["pz00110"].ToString();
                deleteSPName = dr["pz00111"].ToString();
            }
            else
            {
                insertSPName = dr["pz00117"].ToString();
                updateSPName = dr["pz00118"].ToString();
                deleteSPName = dr["pz00119"].ToString();
            }
            // vFormCode is compared to pz00208 without quotes, so it must be numeric text. All
            // three procedures' parameter rows are fetched at once, ordered as in Adds.
            String sql = "select pz00202, pz00204,pz00205,pz00206 from sdpz002 where (pz00202='" + insertSPName + "' or pz00202='" + updateSPName + "' or pz00202 = '" + deleteSPName + "') and pz00208=" + vFormCode + " order by len(pz00203),pz00203";
            DataTable paramstable = DataHelp.GetDataSet(sql, con);
            Adapter.InsertCommand = SetSPCommand(insertSPName, paramstable);
            Adapter.UpdateCommand = SetSPCommand(updateSPName, paramstable);
            Adapter.DeleteCommand = SetSPCommand(deleteSPName, paramstable);
            return Adapter;
        }
        /// <summary>
        /// Each command gets its own unopened SqlConnection built from con; the data adapter opens
        /// it during Update. Only the parameter rows whose pz00202 equals SPName are used. Unknown
        /// type names map to VarChar. SourceColumn ties each parameter to the DataTable column
        /// named in pz00205.
        /// </summary>
        public SqlCommand SetSPCommand(string SPName, DataTable SPTable)
        {
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = con;

            cmd.Connection = conn;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = SPName;
            DataRow[] drArray = SPTable.Select("pz00202='" + SPName + "'");
            foreach (DataRow dr in drArray)
            {
                SqlDbType sqlDbType;
                switch (dr["pz00206"].ToString())
                {
                    case "varchar":
                        sqlDbType = SqlDbType.VarChar;
                        break;
                    case "nvarchar":
                        sqlDbType = SqlDbType.NVarChar;
                        break;
                    case "decimal":
                        sqlDbType = SqlDbType.Decimal;
                        break;
                    case "tinyint":
                        sqlDbType = SqlDbType.TinyInt;
                        break;
                    case "int":
                        sqlDbType = SqlDbType.Int;
                        break;
                    case "image":
                        sqlDbType = SqlDbType.Image;
                        break;
                    default:
                        sqlDbType = SqlDbType.VarChar;
                        break;
                }
                SqlParameter param = new SqlParameter(dr["pz00204"].ToString(), sqlDbType);
                param.SourceColumn = dr["pz00205"].ToString();
                cmd.Parameters.Add(param);
            }
            return cmd;
        }


        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
