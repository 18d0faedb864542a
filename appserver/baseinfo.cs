/*
 * Lists each project from FunctionHelp.getXmlAll(Extensions.getprojectsxml()) as a JSON array of
 * objects with ID, number, name, onlinetype and hostname, each escaped by String2Json. connStr is
 * never included.
 */
using System.Text;

namespace appserver
{
    /// <summary>
    /// projects.xml 中的项目列表，供客户端选择 projectid（不含连接字符串）
    /// </summary>
    public class baseinfo
    {
        public string ProcessRequest(string context)
        {
            StringBuilder sb = new StringBuilder();
            foreach (proXml p in FunctionHelp.getXmlAll(Extensions.getprojectsxml()))
            {
                sb.Append(sb.Length == 0 ? "" : ",").AppendFormat("{{\"ID\":\"{0}\",\"number\":\"{1}\",\"name\":\"{2}\",\"onlinetype\":\"{3}\",\"hostname\":\"{4}\"}}",
                    JsonHelp.String2Json(p.ID), JsonHelp.String2Json(p.number), JsonHelp.String2Json(p.name), JsonHelp.String2Json(p.onlinetype), JsonHelp.String2Json(p.hostname));
            }
            return "[" + sb + "]";
        }
    }
}
