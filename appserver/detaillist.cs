/*
 * Answers list, detail and tree requests that arrive as "key=value&..." strings, returning JSON
 * text built by string concatenation. ProcessRequest first picks the project connection from
 * projectid into the con field, then dispatches on type; every handler reads con, so none works
 * before that step. Handlers read configuration rows from sdpz001, sdpz005, sdpz008 and sdpz013
 * that hold SQL fragments and column names, compose queries from them and run them through
 * DataHelp. Paging is split in two: getListFirst returns the first page plus a paging template,
 * base query and keyword filter, and sqlsel calls it again and fills that template for later
 * pages.
 */
using System.Linq;
using System;
using System.Data;
using Newtonsoft.Json;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace appserver
{
    public class detailList
    {
        /// <summary>
        /// Connection string for the current request, set by ProcessRequest and read by every query
        /// method of this instance.
        /// </summary>
        private string con = "";
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal, e.g. O'Neil becomes
        /// O''Neil; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
        public string ProcessRequest(string context)
        {
            // A missing projectid becomes "", which makes getCon fall back to the first configured
            // project.
            string projectid = context.Request("projectid")??"";
            con = Extensions.getCon(projectid);
            // type is required: Request returns null for a missing key, so an absent type ends in
            // an exception rather than in the default branch.
            string type = context.Request("type").ToString();
            switch (type)
            {
                case "reload":
                    return getListFirst(context);
                case "list":
                    return sqlsel(context);
                case "detailList":
                    return detailList1(context);
                case "getTree1":
                    return getTreeJson1(context.Request("formid").ToString());
                case "getTree2":
                    return getTreeJson2(context.Request("formid").ToString());
                // Unknown types get an empty body, not "[]".
                default:
                    return "";
            }
        }
        /// <summary>
        /// Returns a flat [{id,text,parentId}] array. The sdpz005 row matched on pz00502 supplies
        /// the names of the id (pz00510), text (pz00509) and parent (pz00507) columns and the query
        /// itself (pz00504). Rows[0] needs at least one definition row, and nothing here catches
        /// the exception when there is none.
        /// </summary>
        public string getTreeJson1(string tcode)
        {
            string getcon = "select  * from sdpz005  where pz00502='" + SqlText(tcode) + "'";
            DataTable gettb = DataHelp.GetDataSet(getcon, con);
            string treeid = gettb.Rows[0]["pz00510"].ToString();
            string treetext = gettb.Rows[0]["pz00509"].ToString();
            string pidname = gettb.Rows[0]["pz00507"].ToString();
            // Every "$$$$$$" in the stored query becomes '' before it is run.
            string gettreecon = gettb.Rows[0]["pz00504"].ToString().Replace("$$$$$$", "''");
            DataTable ttb = DataHelp.GetDataSet(gettreecon, con);
            string json = "";
            foreach (DataRow dr in ttb.Rows)
            {
                // Only the text value passes through String2Json; id and parentId are written as
                // they are.
                json = json + "{\"id\":\"" + dr[treeid] + "\",\"text\":\"" + JsonHelp.String2Json(dr[treetext].ToString()) + "\",\"parentId\":\"" + dr[pidname] + "\"},";
            }
            // Drops the trailing comma; with no rows the result is "[]".
            if (json != "")
            {
                json = json.Substring(0, json.Length - 1);
            }
            return "[" + json + "]";
        }
        /// <summary>
        /// Builds the same tree as getTreeJson1 but nested: rows whose parent column equals '' are
        /// roots, and getJsonchild hangs their descendants under "children". Any exception yields
        /// "[]".
        /// </summary>
        public string getTreeJson2(string tcode)
        {
            try
            {
                string getcon = "select  * from sdpz005  where pz00502='" + SqlText(tcode) + "'";
                DataTable gettb = DataHelp.GetDataSet(getcon, con);
                string treeid = gettb.Rows[0]["pz00510"].ToString();
                string treetext = gettb.Rows[0]["pz00509"].ToString();
                string pidname = gettb.Rows[0]["pz00507"].ToString();
                string gettreecon = gettb.Rows[0]["pz00504"].ToString().Replace("$$$$$$", "''");
                DataTable ttb = DataHelp.GetDataSet(gettreecon, con);
                string json = "";
                foreach (DataRow dr in ttb.Select(pidname + "=''"))
                {
                    json = json + "{\"id\":\"" + dr[treeid] + "\",\"text\":\"" + JsonHelp.String2Json(dr[treetext].ToString()) + "\"";
                    // Appends either a ",\"children\":[...]" member or nothing, then the object is
                    // closed.
                    json += getJsonchild(ttb, treeid, treetext, pidname, dr[treeid].ToString());
                    json += "},";

                }
                if (json != "")
                {
                    json = json.Substring(0, json.Length - 1);
                }
                return "[" + json + "]";
            }
            catch (Exception e)
            {
                return "[]";
            }
        }

        /// <summary>
        /// Recursively renders the rows whose parent column equals pid. A leaf returns "", so it
        /// gets no children key at all. For rows A (parent '') and B (parent A) the full output is
        /// [{"id":"A","text":..,"children":[{"id":"B","text":..}]}]. The parent links must form a
        /// tree; a cycle would recurse until the stack runs out.
        /// </summary>
        public string getJsonchild(DataTable dt, string idname, string titlename, string pidname, string pid)
        {
            string json = "";
            // DataTable filter literals also escape a quote by doubling it, so SqlText fits here
            // too.
            if (dt.Select(pidname + "='" + SqlText(pid) + "'").Length != 0)
            {
                json = ",\"children\":[";
                foreach (DataRow dr in dt.Select(pidname + "='" + SqlText(pid) + "'"))
                {
                    json = json + "{\"id\":\"" + dr[idname] + "\",\"text\":\"" + JsonHelp.String2Json(dr[titlename].ToString()) + "\"";

                    json += getJsonchild(dt, idname, titlename, pidname, dr[idname].ToString());
                    json += "},";

                }
                // The list is non-empty at this point, so removing the last character always drops
                // a comma.
                json = json.Substring(0, json.Length - 1);
                return json + "]";
            }
            else
            {
                json = "";
                return json;
            }
        }


        /// <summary>
        /// Returns [rows, headers, dropdowns] for the detail columns of one record. sdpz001
        /// supplies the base query (pz00120), an optional key condition (pz00121), the leading
        /// column (pz00148) and the key column (pz00149). sdpz008 rows with pz00812=1 and pz00827=1
        /// supply the extra columns.
        /// </summary>
        public string detailList1(string context)
        {
            try
            {
                string formid = context.Request("formid").ToString();
                string keyid = context.Request("keyid").ToString();
                string[] tonsql = new string[2];
                string skeyword = context.Request("keyword")??"";
                // Both queries go to getDs as one batch; their results are read back as tables
                // named "0" and "1".
                tonsql[0] = "select pz00120,pz00121,pz00124,pz00148,pz00149 from sdpz001 where pz00102='" + SqlText(formid) + "'";
                if (skeyword == "")
                {
                    // options takes the first pz01315 in sdpz013 whose pz01313 equals the column
                    // name, or '' when there is none. Ordering by length first puts "2" before
                    // "10".
                    tonsql[1] = "select  options=ISNULL((SELECT TOP 1 pz01315 FROM sdpz013 WHERE pz01313=pz00803),''),pz00803,pz00804,pz00826 from sdpz008 where pz00802='" + SqlText(formid) + "' and pz00812=1 and pz00827=1 order by len(pz00809),pz00809";
                }
                else
                {
                    // Differs from the query above only in turning a NULL pz00826 into 0.
                    tonsql[1] = "select  options=ISNULL((SELECT TOP 1 pz01315 FROM sdpz013 WHERE pz01313=pz00803),''),pz00803,pz00804,pz00826=isnull(pz00826,0) from sdpz008 where pz00802='" + SqlText(formid) + "' and pz00812=1 and pz00827=1 order by len(pz00809),pz00809";
                }
                DataSet checkds = DataHelp.getDs(tonsql, con);
                DataTable checktable = checkds.Tables["0"];
                DataTable tontable = checkds.Tables["1"];
                // An empty pz00120 means no detail query is configured, and the method returns ""
                // instead of JSON.
                if (checktable.Rows[0]["pz00120"].ToString() != "")
                {
                    string colsel = checktable.Rows[0]["pz00148"].ToString();
                    string djson = "[\"id\"";
                    string bjson = "";//bjson为设置下拉框的内容
                    // num matches each column's index in djson, where index 0 is "id", so the
                    // client can tie a dropdown to its header.
                    int num = 1;
                    foreach (DataRow dr in tontable.Rows)
                    {
                        colsel = colsel + "," + dr["pz00803"].ToString();
                        djson = djson + ",\"" + dr["pz00804"] + "\"";
                        if (dr["options"].ToString() != "")
                        {
                            // A stored "Yes,No" on the second column yields
                            // {"num":2,"sjson":["Yes","No"]}.
                            string[] arr = dr["options"].ToString().Split(',');
                            bjson = bjson + "{\"num\":" + num + ",\"sjson\":[";
                            foreach (string sc in arr)
                            {
                                bjson = bjson + "\"" + JsonHelp.String2Json(sc) + "\",";
                            }
                            bjson = bjson.Substring(0, bjson.Length - 1);
                            bjson += "]},";
                        }
                        num++;
                    }
                    if (bjson != "")
                    {
                        bjson = "[" + bjson.Substring(0, bjson.Length - 1) + "]";
                    }
                    else
                    {
                        bjson = "[]";
                    }
                    djson += "]";
                    // " where 1=1" lets every later condition start with " and "; the stored query
                    // must therefore end where a WHERE clause can follow.
                    string sql1 = checktable.Rows[0]["pz00120"] + " where 1=1";
                    if (checktable.Rows[0]["pz00121"].ToString() != "")
                    {
                        // @key in the stored condition becomes the quoted keyid; without a
                        // condition the column named by pz00149 is compared to keyid.
                        sql1 = sql1 + " and " + checktable.Rows[0]["pz00121"].ToString().Replace("@key", "'" + SqlText(keyid) + "'");
                    }
                    else
                    {
                        sql1 = sql1 + " and " + checktable.Rows[0]["pz00149"] + "='" + SqlText(keyid) + "'";
                    }
                    // Wrapping in the derived table ntb lets colsel name columns of the composed
                    // query.
                    string sql2 = "select  " + colsel + " from (" + sql1 + ") as ntb  ";
                    string selret = JsonHelp.ToJsonN(DataHelp.GetDataSet(sql2, con));
                    return "[" + selret + "," + djson + "," + bjson + "]";
                }
                else
                {
                    return "";
                }

            }
            catch (Exception e)
            {
                // Errors are logged and reported to the caller only as "[]".
                FunctionHelp.WriteErorrLog(e);
                return "[]";
            }
        }

        /// <summary>
        /// Returns seven values: [rows, total count, headers, paging template, base query, keyword
        /// filter, dropdowns]. sqlsel depends on positions 3, 4 and 5, so their order must not
        /// change.
        /// </summary>
        public string getListFirst(string context)
        {
            try
            {
                string formid = context.Request("formid").ToString();
                // A null or empty result from this lookup ends the request with "[]" before any
                // other query runs.
                string icount = DataHelp.countUser("select top 1 p00156 from sdpz001 where pz00102='" + SqlText(formid) + "'");
                if ((icount == null)||(icount == ""))
                {
                    return "[]";
                }
                string[] tonsql = new string[2];
                string selectpage = "";
                string skeyword = context.Request("keyword")??"";
                tonsql[0] = "select pz00104,pz00105,pz00123,pz00147 from sdpz001 where pz00102='" + SqlText(formid) + "'";
                if (skeyword == "")
                {
                    // pz00812=0 selects the columns that detailList1 leaves out with its
                    // pz00812=1.
                    tonsql[1] = "select  options=ISNULL((SELECT TOP 1 pz01315 FROM sdpz013 WHERE pz01313=pz00803),''),pz00803,pz00804,pz00826 from sdpz008 where pz00802='" + SqlText(formid) + "' and pz00812=0 and pz00827=1 order by len(pz00809),pz00809";
                }
                else
                {
                    tonsql[1] = "select  options=ISNULL((SELECT TOP 1 pz01315 FROM sdpz013 WHERE pz01313=pz00803),''),pz00803,pz00804,pz00826=isnull(pz00826,0) from sdpz008 where pz00802='" + SqlText(formid) + "' and pz00812=0 and pz00827=1 order by len(pz00809),pz00809";
                }
                DataSet checkds = DataHelp.getDs(tonsql, con);
                DataTable checktable = checkds.Tables["0"];
                DataTable tontable = checkds.Tables["1"];
                // Parsing to int and back means only a number reaches "select top"; anything else
                // throws and the request returns "[]".
                string lensize = Convert.ToInt32(context.Request("lensize")??"10").ToString();
                string sqlcomon = checktable.Rows[0]["pz00104"] + " where 1=1 ";
                if (checktable.Rows[0]["pz00105"].ToString() != "")
                {
                    sqlcomon = sqlcomon + " and " + checktable.Rows[0]["pz00105"].ToString();
                }
                string keystr = "";
                // Columns flagged pz00826=1 are concatenated and matched against the keyword, e.g.
                // columns a and b give "a+b like '%@keyword%'"; without flagged columns the filter
                // is "1=1". The @keyword placeholder stays in the returned text for sqlsel to
                // fill.
                foreach (DataRow dr in tontable.Select("pz00826=1"))
                {
                    keystr = keystr + dr["pz00803"] + "+";
                }
                if (keystr != "")
                {
                    keystr = keystr.Substring(0, keystr.Length - 1);
                    keystr = keystr + " like '%@keyword%'";
                }
                else
                {
                    keystr = "1=1";
                }
                string sqlcount = "";
                if (skeyword != "")
                {
                    // The count applies the keyword filter only when a keyword was sent.
                    sqlcount = "select count(1) from (" + sqlcomon + ") as NTBB  where   (" + keystr.Replace("@keyword", SqlText(skeyword)) + ")";
                }
                else
                {
                    sqlcount = "select count(1) from (" + sqlcomon + ") as NTB ";
                }
                string colsel = checktable.Rows[0]["pz00147"].ToString();
                string djson = "[\"id\"";
                string bjson = "";//bjson为设置下拉框的内容
                int num = 1;
                foreach (DataRow dr in tontable.Rows)
                {
                    colsel = colsel + "," + dr["pz00803"].ToString();
                    djson = djson + ",\"" + dr["pz00804"] + "\"";
                    if (dr["options"].ToString() != "")
                    {
                        string[] arr = dr["options"].ToString().Split(',');
                        bjson = bjson + "{\"num\":" + num + ",\"sjson\":[";
                        foreach (string sc in arr)
                        {
                            bjson = bjson + "\"" + JsonHelp.String2Json(sc) + "\",";
                        }
                        bjson = bjson.Substring(0, bjson.Length - 1);
                        bjson += "]},";
                    }
                    num++;
                }
                if (bjson != "")
                {
                    bjson = "[" + bjson.Substring(0, bjson.Length - 1) + "]";
                }
                else
                {
                    bjson = "[]";
                }
                djson += "]";
                string orderby = checktable.Rows[0]["pz00123"].ToString();
                // Without a configured order, the leading column from pz00147 is used.
                if (orderby == "")
                {
                    orderby = checktable.Rows[0]["pz00147"].ToString();
                }

                string sql1 = "select top " + lensize + " " + colsel + " from (" + sqlcomon + ") as ntb order by " + orderby;
                string resortsql = "";
                // resortsql flips every asc and desc, e.g. "name asc, id desc" becomes "name desc,
                // id asc"; an order with neither gets " desc" appended.
                if (Regex.IsMatch(orderby, @"\b(asc|desc)\b", RegexOptions.IgnoreCase))
                {
                    resortsql = Regex.Replace(orderby, @"\b(asc|desc)\b", m => m.Value.ToLower() == "desc" ? "asc" : "desc", RegexOptions.IgnoreCase);
                }
                else
                {
                    resortsql = orderby + " desc";
                }
                // The inner query takes the first @startIndex rows in order and the outer one
                // keeps the last @lensize of those by the reversed order. With 10 per page and
                // page 2, it reads rows 1 to 30 and returns rows 30 down to 21, newest position
                // first.
                selectpage = "select top @lensize * from(select top @startIndex " + colsel + " from (@sqlcomon) as ntb where @slike order by " + orderby + " ) as btb order by " + resortsql + " ";

                string selret = JsonHelp.ToJsonN(DataHelp.GetDataSet(sql1, con));
                // CR/LF pairs are escaped so the multi-line SQL fragments stay inside single JSON
                // string values.
                return "[" + selret + ",\"" + DataHelp.countUser(sqlcount, con) + "\"," + djson + ",\"" + selectpage.Replace("\r\n", "\\r\\n") + "\",\"" + sqlcomon.Replace("\r\n", "\\r\\n") + "\",\"" + keystr.Replace("\r\n", "\\r\\n") + "\"," + bjson + "]";
            }
            catch (Exception e)
            {
                FunctionHelp.WriteErorrLog(e);
                return "[]";
            }
        }

        /// <summary>
        /// Returns [rows, count] for a later page. It re-runs getListFirst, including its
        /// first-page query and count, to get the template, base query and filter. If that returned
        /// "[]", reading first[3] throws and this method also returns "[]".
        /// </summary>
        public string sqlsel(string context)
        {
            try
            {
                JArray first = JArray.Parse(getListFirst(context));
                string resql = first[3].ToString();
                // startIndex is a zero-based page number, so the inner row limit is
                // lengSize*(startIndex+1): 10 per page and page 0 gives 10.
                int startIndex = Convert.ToInt32(context.Request("startIndex").ToString());
                // This reads lengSize, not the lensize key used by getListFirst; the page size of
                // the template comes from this value.
                int lengSize = Convert.ToInt32(context.Request("lengSize")??"10");
                int iresultstart = lengSize * startIndex + lengSize;
                string sqlcomon = first[4].ToString();
                string slike = " 1=1 ";
                string skeyword = context.Request("keyword")??"";
                string keylike = "";
                if (skeyword != "")
                {
                    keylike = first[5].ToString();
                    keylike = keylike.Replace("@keyword", SqlText(skeyword));
                    slike = slike + " and (" + keylike + ")";
                }
                string icount = "";
                // The count is computed only for page 0; later pages send "" in its place.
                if (startIndex == 0)
                {
                    if (skeyword != "")
                    {
                        icount = DataHelp.countUser("select count(1) from (" + sqlcomon + ") as BTN where " + keylike, con);
                    }
                    else
                    {
                        icount = DataHelp.countUser("select count(1) from (" + sqlcomon + ") as BTN ", con);
                    }
                }
                // Fills the placeholders left in the template by getListFirst.
                resql = resql.Replace("@lensize", lengSize.ToString()).Replace("@startIndex", iresultstart.ToString()).Replace("@sqlcomon", sqlcomon).Replace("@slike", slike);
                return "[" + JsonHelp.ToJsonN(DataHelp.GetDataSet(resql, con)) + ",\"" + icount + "\"]";
            }
            catch (Exception e)
            {
                FunctionHelp.WriteErorrLog(e);
                return "[]";
            }
        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
