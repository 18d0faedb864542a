using System.Data;
using System.Data.SqlClient;

namespace appserver
{
    /// <summary>
    /// Fields are per instance, not static, so session values are shared only by passing one
    /// instance around. OpenSql returns false for null, opens any connection not already Open, and
    /// lets exceptions from Open propagate.
    /// </summary>
    public class Global1
    {
        /// <summary>
        /// 全局连接字符串
        /// </summary>
        public string ConnectionString;
        /// <summary>
        /// 当前登陆用户ID
        /// </summary>
        public string LoginUserID;
        /// <summary>
        /// 当前登陆用户姓名
        /// </summary>
        public string LoginUserName;
        /// <summary>
        /// 被选择员工ID
        /// </summary>
        public string UserID;
        /// <summary>
        /// 打开数据库链接
        /// </summary>
        /// <param name="connect">要打开的数据库链接</param>
        /// <returns>是否已经打开</returns>
        public bool OpenSql(SqlConnection connect)
        {
            //未实例化
            if (connect == null) return false;
            //未打开
            if (connect.State != ConnectionState.Open) connect.Open();
            //判断是否已经打开成功
            return connect.State == ConnectionState.Open;
        }

    }
}
