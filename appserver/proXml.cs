/*
 * Holds one project entry as plain public fields; baseinfo sends every field except connStr to
 * clients.
 */
namespace appserver
{
    /// <summary>
    /// projects.xml 中的一个项目（NewPage）
    /// </summary>
    public class proXml
    {
        public string ID;
        public string number;
        public string name;
        public string connStr;
        public string onlinetype;
        public string hostname;
    }
}
