using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace appserver
{
    public class autocode
    {
        public String Connection = "";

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
                string[] sqls = { "SELECT  TOP 1 pa00103 FROM sdpa001 WHERE  pa00107='C"+Esc(fid)+"'"
                                  ,"select pz00112,pz00137 from sdpz001 where pz00102='"+Esc(fid)+"'"};
                DataSet dts122369 = DataHelp.getDs(sqls, Connection);
                if (dts122369.Tables["0"].Rows.Count == 0)
                {
                    return "[]";
                }

                String codeRule = dts122369.Tables["0"].Rows[0]["pa00103"].ToString();
                String fileName = dts122369.Tables["1"].Rows[0]["pz00137"].ToString();
                String tableName = dts122369.Tables["1"].Rows[0]["pz00112"].ToString();
                DateTime dta = DateTime.Now;
                String sqlCodeRule = codeRule.Replace("<YEAR>", dta.Year.ToString()).Replace("<MONTH>", dta.Month > 9 ? dta.Month + "" : "0" + dta.Month).Replace("<DAY>", dta.Day > 9 ? dta.Day + "" : "0" + dta.Day);
                int chbDBCount1 = sqlCodeRule.IndexOf('*');
                int chbDBCount2 = sqlCodeRule.LastIndexOf('*');
                sqlCodeRule = sqlCodeRule.Replace("*", "");
                String sql35278="select top 1 "+fileName+" from "+tableName+"  where "+fileName+" like '%"+sqlCodeRule+"%' order by  len("+fileName+") desc,"+fileName+" desc";
                DataTable dts3527 = DataHelp.GetDataSet(sql35278, Connection);
                int dqxh35 = 1;
                string pkcode = "";
                if (dts3527.Rows.Count > 0)
                {
                    pkcode = dts3527.Rows[0][0].ToString();
                    if (sqlCodeRule.Length + chbDBCount2 - chbDBCount1 + 1 < pkcode.Length)
                        chbDBCount2++;
                    string ERvalue = pkcode.Substring(chbDBCount1, chbDBCount2 - chbDBCount1 + 1);
                    int num35 = Convert.ToInt32(ERvalue) + 1;
                    dqxh35 = num35;
                }
                else
                {
                    pkcode = codeRule.Replace("*", "0").Replace("<YEAR>", dta.Year.ToString()).Replace("<MONTH>", dta.Month > 9 ? dta.Month + "" : "0" + dta.Month).Replace("<DAY>", dta.Day > 9 ? dta.Day + "" : "0" + dta.Day);
                }

                int qj = chbDBCount2 + 1 - chbDBCount1 - dqxh35.ToString().Length;
                String qzer = "";
                for (int i = 0; i < qj; i++)
                {
                    qzer+="0";
                }
                string result=pkcode.Substring(0, chbDBCount1) + qzer  + dqxh35.ToString();
                if (chbDBCount2 + 1 < pkcode.Length)
                    result += pkcode.Substring(chbDBCount2 + 1);


              return "[{\"id\":\""+fileName+"\",\"text\":\""+result+"\"}]";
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
