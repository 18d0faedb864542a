/*
 * Returns, quoted as a JSON string, the value FunctionHelp.getPow gives for formid and logid on
 * the project's connection.
 */
namespace appserver
{
    /// <summary>
    /// 用户 logid 在表单 formid 上的权限
    /// </summary>
    public class getpow
    {
        public string ProcessRequest(string context)
        {
            string con = Extensions.getCon(context.Request("projectid") ?? "");
            return "\"" + FunctionHelp.getPow(context.Request("formid") ?? "", context.Request("logid") ?? "", con) + "\"";
        }
    }
}
