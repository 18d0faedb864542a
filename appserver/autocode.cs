/*
 * Generates the next document code for a form. It reads the form's code rule and the table and
 * column that hold the codes, fills in the date tokens, and finds the highest stored code that
 * contains the rule's fixed text. It then increments the serial digits that the asterisks mark.
 * ProcessRequest sets Connection, which every query in getAuto uses. The result is a one-element
 * JSON array pairing the column name with the new code, or "[]" when no rule exists or any step
 * throws.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace appserver
{
    public class autocode
    {
        public String Connection = "";

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null is returned
        /// as null.
        /// </summary>
        private static string Esc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string ProcessRequest(string context)
        {
            string FormID = Extensions.Request(context, "formid").ToString();
            String projectid = Extensions.Request(context, "projectid") == null ? "" : Extensions.Request(context, "projectid");
            Connection = Extensions.getCon(projectid);
            return this.getAuto(FormID);
        }

        public  string getAuto(String fid)
        {

            try
            {
                // The rule is looked up under the form id prefixed with "C". The second query
                // supplies the table (pz00112) and the code column (pz00137).
                string[] sqls = { "SELECT  TOP 1 pa00103 FROM sdpa001 WHERE  pa00107='C"+Esc(fid)+"'"
                                  ,"select pz00112,pz00137 from sdpz001 where pz00102='"+Esc(fid)+"'"};
                DataSet ds = DataHelp.getDs(sqls, Connection);
                if (ds.Tables["0"].Rows.Count == 0)
                {
                    return "[]";
                }

                String codeRule = ds.Tables["0"].Rows[0]["pa00103"].ToString();
                String fieldName = ds.Tables["1"].Rows[0]["pz00137"].ToString();
                String tableName = ds.Tables["1"].Rows[0]["pz00112"].ToString();
                DateTime dta = DateTime.Now;
                // Months and days are padded to two digits, so the fixed text matches codes stored
                // on the same date.
                String sqlCodeRule = codeRule.Replace("<YEAR>", dta.Year.ToString()).Replace("<MONTH>", dta.Month > 9 ? dta.Month + "" : "0" + dta.Month).Replace("<DAY>", dta.Day > 9 ? dta.Day + "" : "0" + dta.Day);
                // The asterisks mark the serial digits. Their positions are taken after date
                // substitution so they index into stored codes; rule "AB***" gives first 2 and
                // last 4.
                int first = sqlCodeRule.IndexOf('*');
                int last = sqlCodeRule.LastIndexOf('*');
                sqlCodeRule = sqlCodeRule.Replace("*", "");
                // Sorting by length, then by value, descending puts the largest serial first, so
                // "AB1000" ranks above "AB999".
                String sql="select top 1 "+fieldName+" from "+tableName+"  where "+fieldName+" like '%"+sqlCodeRule+"%' order by  len("+fieldName+") desc,"+fieldName+" desc";
                DataTable dt = DataHelp.GetDataSet(sql, Connection);
                int serial = 1;
                string pkcode = "";
                if (dt.Rows.Count > 0)
                {
                    pkcode = dt.Rows[0][0].ToString();
                    // Widens the serial by one digit when the stored code is longer than the rule:
                    // "AB1000" has 6 chars against 2 + 3 = 5, so "1000" is read rather than "100".
                    if (sqlCodeRule.Length + last - first + 1 < pkcode.Length)
                        last++;
                    string ERvalue = pkcode.Substring(first, last - first + 1);
                    // For "AB007" this reads "007", so serial becomes 8.
                    serial = Convert.ToInt32(ERvalue) + 1;
                }
                else
                {
                    // With no match, the rule with zeros in place of the stars supplies the fixed
                    // text around the serial, and serial stays 1, giving "AB001".
                    pkcode = codeRule.Replace("*", "0").Replace("<YEAR>", dta.Year.ToString()).Replace("<MONTH>", dta.Month > 9 ? dta.Month + "" : "0" + dta.Month).Replace("<DAY>", dta.Day > 9 ? dta.Day + "" : "0" + dta.Day);
                }

                // Left-pads the serial to the star count: for "AB007", qj is 3 - 1 = 2, giving
                // "AB" + "00" + "8" = "AB008".
                int qj = last + 1 - first - serial.ToString().Length;
                String qzer = "";
                for (int i = 0; i < qj; i++)
                {
                    qzer+="0";
                }
                string result=pkcode.Substring(0, first) + qzer  + serial.ToString();
                if (last + 1 < pkcode.Length)
                    result += pkcode.Substring(last + 1);


              return "[{\"id\":\""+fieldName+"\",\"text\":\""+result+"\"}]";
            }

            
            
            catch (Exception)
            {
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
