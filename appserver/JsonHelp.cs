/*
 * Serialises DataTables to JSON by hand. ToJson writes each row as an object keyed by column name
 * and ToJsonN writes it as a positional array; both go through Rows, and String2Json escapes every
 * string. Every cell is written as a JSON string whatever its column type, and a null table gives
 * [].
 */
using System.Data;
using System.Text;

namespace appserver
{
    /// <summary>
    /// DataTable 转 JSON
    /// </summary>
    public static class JsonHelp
    {
        public static string ToJson(DataTable dt)
        {
            return Rows(dt, true);
        }

        public static string ToJsonN(DataTable dt)
        {
            return Rows(dt, false);
        }

        private static string Rows(DataTable dt, bool named)
        {
            StringBuilder sb = new StringBuilder("[");
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // sb starts as "[", so a length above 1 means a row has already been written
                    // and a separating comma is needed.
                    sb.Append(sb.Length > 1 ? "," : "").Append(named ? "{" : "[");
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        if (i > 0) sb.Append(",");
                        if (named) sb.Append("\"").Append(String2Json(dt.Columns[i].ColumnName)).Append("\":");
                        // Cells go through ToString, so DBNull becomes "" and numbers are quoted,
                        // e.g. 3 becomes "3".
                        sb.Append("\"").Append(String2Json(dr[i].ToString())).Append("\"");
                    }
                    sb.Append(named ? "}" : "]");
                }
            }
            return sb.Append("]").ToString();
        }

        public static string String2Json(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
