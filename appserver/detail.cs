/*
 * Returns form record data as JSON strings. ProcessRequest sets ConnectionString from projectid,
 * then type "all" goes to detailList and any other type goes to getJson. Both read the form
 * configuration from sdpz001 by formid, take the base select in pz00104 and the key column in
 * pz00147, and append a where clause matching that column to keyid. detailList also loads column
 * settings from sdpz008, queries the detail source in pz00120, and assembles a nested JSON array
 * by string concatenation.
 */
using System;
using System.Data;
using Newtonsoft.Json.Linq;

namespace appserver {
    public class detail {
        public string ConnectionString = "";//数据连接
                               //获取当前页面的控件值
        public string ProcessRequest(string context) {
            string projectid = context.Request("projectid") ?? "";
            this.ConnectionString = Extensions.getCon(projectid);
            string type = context.Request("type") ?? "";
            switch (type) {
                case "all":
                    return this.detailList(context);
                default:
                    return getJson(context);
            }
        }
        /// <summary>
        /// 获取json
        /// </summary>
        public string getJson(string context) {
            // Quotes are doubled because formid and keyid are concatenated into SQL literals.
            string formid = context.Request("formid").ToString().Replace("'", "''");
            string keyid = context.Request("keyid").ToString().Replace("'", "''");
            DataTable tbstr = DataHelp.GetDataSet("select pz00104,pz00147 from sdpz001 where pz00102='"+formid+"'", this.ConnectionString);
            // The base select text from the first configuration row is used as-is with " where
            // key='keyid'" appended, so it has to be a query that accepts a trailing where clause.
            string sql = tbstr.Rows[0]["pz00104"].ToString()
                +" where "+tbstr.Rows[0]["pz00147"]+"='"+keyid+"'";
            return JsonHelp.ToJson(DataHelp.GetDataSet(sql, this.ConnectionString));
        }

        /// <summary>
        /// 获取表格数据
        /// </summary>
        public string detailList(string context) {
            try {
                string formid =  context.Request("formid").ToString().Replace("'", "''");
                string keyid = context.Request("keyid").ToString().Replace("'", "''");
                // Two queries are sent together; below, the header query's result is read as table
                // "0" and the column query's result as table "1".
                string[] sqlpra = new string[2];
                string djpow = context.Request("djpow")??"";
                string keyword = context.Request("keyword") ?? "";
                // Header row: base select, key column, detail source (pz00120), optional detail
                // filter (pz00121), starting column list (pz00148), detail key column (pz00149),
                // and pz00127, with null turned into an empty string.
                sqlpra[0] = "select pz00104,pz00147, pz00120,pz00121,pz00122,pz00124,pz00127=isnull(pz00127,''),pz00148,pz00149 from sdpz001 where pz00102='"+formid+"'";
                // The two variants differ only in that a keyword maps a null pz00826 to 0.
                if (keyword == "") {
                    sqlpra[1] = "select  options=ISNULL((SELECT TOP 1 pz01315 FROM sdpz013 WHERE pz01313=pz00803),''),pz00803,pz00804,pz00826 from sdpz008 where pz00802='" + formid + "' and pz00812=1 and pz00827=1";
                } else {
                    sqlpra[1] = "select  options=ISNULL((SELECT TOP 1 pz01315 FROM sdpz013 WHERE pz01313=pz00803),''),pz00803,pz00804,pz00826=isnull(pz00826,0) from sdpz008 where pz00802='" + formid + "' and pz00812=1 and pz00827=1";
                }
                // djpow narrows the columns by pz00822: "1" keeps only 0 or null, "2" drops 2, "3"
                // drops 1, and any other value applies no filter.
                if (djpow=="1") {
                    sqlpra[1]  += " and isnull(pz00822,0)=0";
                }else if (djpow == "2") {
                    sqlpra[1] += " and isnull(pz00822,0)<>2 ";
                }else if (djpow == "3") {
                    sqlpra[1] += "  and isnull(pz00822,0)<>1 ";
                }
                // Sorting by length first puts "9" before "10", which orders digit-only pz00809
                // values numerically.
                sqlpra[1] += " order by len(pz00809),pz00809";
                DataSet ds = DataHelp.getDs(sqlpra, this.ConnectionString);
                DataTable tb = ds.Tables["0"];
                string sql = tb.Rows[0]["pz00104"].ToString()+
                    " where "+tb.Rows[0]["pz00147"]+"='"+keyid+"'";
                DataTable tbm = DataHelp.GetDataSet(sql, this.ConnectionString);
                string mjson = JsonHelp.ToJson(tbm);
                string standard = "[";
                // If pz00127 names a column, its value from the first master row becomes the
                // single entry, with empty mapped to "0", giving ["5"] for example; otherwise
                // standard stays []. If no master row exists, Rows[0] throws and the catch returns
                // "[]".
                string standardpow = tb.Rows[0]["pz00127"].ToString();
                if (standardpow != "") {
                    string tf = tbm.Rows[0][standardpow].ToString();
                    if (tf == "") {
                        tf = "0";
                    } standard += "\"" + tf + "\"";
                }
                    standard += "]";
                    // Without a detail source the result is [master, [], standard].
                    if (tb.Rows[0]["pz00120"].ToString() == "") {
                        return "[" + JsonHelp.ToJson(tbm) + ",[]," + standard + "]";
                    } else {
                        DataTable tbls = ds.Tables["1"];
                        if (tb.Rows[0]["pz00120"].ToString() != "") {
                            // content begins with pz00148 and gains each column name, while
                            // powjson begins with "id" and gains each label, so label position i
                            // matches column i.
                            string content = tb.Rows[0]["pz00148"].ToString();
                            string powjson = "[\"id\"";
                            string json = "";
                            // i counts every column row, including rows without options, so num
                            // matches the column's position in powjson. Options "a,b" on the third
                            // column give {"num":3,"sjson":["a","b"]}.
                            int i = 1;
                            foreach (DataRow dr in tbls.Rows) {
                                content += "," + dr["pz00803"].ToString();
                                powjson += ",\"" + dr["pz00804"] + "\"";

                                if (dr["options"].ToString() != "") {
                                    string[] svs = dr["options"].ToString().Split(',');
                                    json += "{\"num\":" + i + ",\"sjson\":[";
                                    foreach (string sv in svs) {
                                        json += "\"" + JsonHelp.String2Json(sv) + "\",";
                                    }
                                    // Removes the comma left after the last option.
                                    json = json.Substring(0, json.Length - 1);
                                    json += "]},";
                                }
                                i++;
                            }
                            if (json != "") {
                                // Removes the comma left after the last object.
                                json = "[" + json.Substring(0, json.Length - 1) + "]";
                            } else {
                                json = "[]";
                            }

                            powjson += "]";
                            string whstr = tb.Rows[0]["pz00120"] + " where 1=1";
                            if (tb.Rows[0]["pz00121"].ToString() != "") {
                                // A configured filter has @key replaced with the quoted keyid;
                                // otherwise the detail key column pz00149 is matched to keyid.
                                whstr += " and " + tb.Rows[0]["pz00121"].ToString().Replace("@key", "'" + keyid + "'");
                            } else {
                                whstr += " and " + tb.Rows[0]["pz00149"] + "='" + keyid + "'";
                            }
                            // Wrapping the source as the derived table ntb lets the column list
                            // select from whatever the configured source returns.
                            string sqlq = "select  " + content + " from (" + whstr + ") as ntb  ";
                            string qzjson = JsonHelp.ToJsonN(DataHelp.GetDataSet(sqlq, this.ConnectionString));
                            // Final shape: [master, [detailRows, labels, optionLists], standard].
                            return "[" + mjson + ",[" + qzjson + "," + powjson + "," + json + "]," + standard + "]";
                        } else
                            return "\"\"";
                    }
            } catch (Exception e) {
                // Any failure is logged and returns an empty JSON array.
                FunctionHelp.WriteErorrLog(e);
                return "[]";
            }
        }
 
      
        //是否有效控制
        public bool IsReusable {
            get {
                return false;
            }
        }
    }
}
