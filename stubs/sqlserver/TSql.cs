// SQL Server stand-in: translates the T-SQL that the app server sends into SQLite statements.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class TSql
{
    // Kind: 0 word, 1 number, 2 string, 3 symbol, 4 @parameter, 5 quoted name
    public record Tok(string T, int Kind)
    {
        public bool Is(string w) => (Kind == 0 || Kind == 3) && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => T;
    }

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "from", "where", "and", "or", "not", "like", "in", "is", "between", "as", "on", "when", "then", "else",
        "case", "end", "by", "order", "group", "having", "set", "values", "union", "all", "distinct", "top", "into",
        "exists", "null", "join", "left", "inner", "right", "outer", "update", "insert", "delete", "escape", "asc", "desc", "return"
    };

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "insert", "update", "delete", "create", "drop", "alter", "set", "declare", "exec", "execute", "truncate"
    };

    public static List<Tok> Lex(string s)
    {
        var toks = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'') { i++; c = '\''; }
            int start = i;
            if (c == '\'')
            {
                i++;
                while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                i++;
                toks.Add(new Tok(s.Substring(start, Math.Min(i, s.Length) - start), 2));
            }
            else if (c == '[' || c == '"')
            {
                int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                toks.Add(new Tok("\"" + s.Substring(i + 1, e - i - 1) + "\"", 5));
                i = e + 1;
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                toks.Add(new Tok(s.Substring(start, i - start), 1));
            }
            else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                string w = s.Substring(start, i - start);
                toks.Add(c == '#' ? new Tok("\"" + w + "\"", 5) : new Tok(w, c == '@' && !w.StartsWith("@@") ? 4 : 0));
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                int n = two is "<=" or ">=" or "<>" or "!=" or "||" ? 2 : 1;
                toks.Add(new Tok(s.Substring(i, n), 3));
                i += n;
            }
        }
        return toks;
    }

    /// <summary>Splits a batch into statements (T-SQL needs no ';') and translates each to SQLite.</summary>
    public static List<string> Statements(string batch)
    {
        var result = new List<string>();
        var cur = new List<Tok>();
        int depth = 0;
        bool insertHasSource = false;
        void Flush()
        {
            // A statement that begins SET NOCOUNT is dropped here and never run, whereas SQL
            // Server applies that setting for the rest of the session.
            if (cur.Count > 0 && !(cur[0].Is("set") && cur.Count > 1 && cur[1].Is("nocount"))) result.Add(Translate(cur));
            cur = new List<Tok>();
            insertHasSource = false;
        }
        foreach (Tok t in Lex(batch))
        {
            if (t.Is("(")) depth++;
            if (t.Is(")")) depth--;
            if (depth == 0 && t.Is(";")) { Flush(); continue; }
            if (depth == 0 && t.Kind == 0 && cur.Count > 0 && Starters.Contains(t.T))
            {
                string kind = cur[0].T.ToLowerInvariant();
                Tok prev = cur[^1];
                bool starts = !(kind == "create" || (t.Is("set") && kind == "update")
                    || (t.Is("select") && (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect") || (kind == "insert" && !insertHasSource))));
                if (starts) Flush();
            }
            if (depth == 0 && (t.Is("values") || t.Is("select")) && cur.Count > 0 && cur[0].Is("insert")) insertHasSource = true;
            cur.Add(t);
        }
        Flush();
        return result;
    }

    static int Match(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Is("(")) d++;
            else if (t[i].Is(")") && --d == 0) return i;
        }
        return t.Count - 1;
    }

    static int MatchBack(List<Tok> t, int close)
    {
        int d = 0;
        for (int i = close; i >= 0; i--)
        {
            if (t[i].Is(")")) d++;
            else if (t[i].Is("(") && --d == 0) return i;
        }
        return 0;
    }

    /// <summary>End (exclusive) of the clause that starts at i: a ')' closing it, or a stop word at its depth.</summary>
    static int ClauseEnd(List<Tok> t, int i, params string[] stops)
    {
        int d = 0;
        for (int j = i; j < t.Count; j++)
        {
            if (t[j].Is("(")) d++;
            else if (t[j].Is(")")) { if (d == 0) return j; d--; }
            else if (d == 0 && stops.Any(t[j].Is)) return j;
        }
        return t.Count;
    }

    public static string Translate(List<Tok> src)
    {
        var t = new List<Tok>();
        for (int i = 0; i < src.Count; i++)
        {
            Tok k = src[i];
            if (k.Is("dbo") && i + 1 < src.Count && src[i + 1].Is(".")) { i++; continue; }
            if (k.Is("isnull") && i + 1 < src.Count && src[i + 1].Is("(")) k = new Tok("ifnull", 0);
            if (k.Kind == 1 && k.T.Length > 1 && k.T[0] == '0' && !k.T.Contains('.')) k = new Tok("'" + k.T + "'", 2);
            t.Add(k);
            if ((k.Is("delete") && i + 1 < src.Count && !src[i + 1].Is("from")) || (k.Is("insert") && i + 1 < src.Count && !src[i + 1].Is("into")))
                t.Add(new Tok(k.Is("delete") ? "from" : "into", 0));
            // convert(type, x, style) and datediff(part, a, b): the first argument becomes a string
            if ((k.Is("convert") || k.Is("datediff") || k.Is("dateadd") || k.Is("datepart")) && i + 1 < src.Count && src[i + 1].Is("("))
            {
                int e = ClauseEnd(src, i + 2, ",");
                t.Add(src[i + 1]);
                t.Add(new Tok("'" + string.Concat(src.Skip(i + 2).Take(e - i - 2).Select(x => x.T)) + "'", 2));
                i = e - 1;
            }
        }
        // union [all] ( select ... ) -> union [all] select ...
        for (int i = 0; i < t.Count - 1; i++)
        {
            if ((t[i].Is("union") || t[i].Is("all")) && t[i + 1].Is("("))
            {
                int close = Match(t, i + 1);
                t.RemoveAt(close);
                t.RemoveAt(i + 1);
            }
        }
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("select")) continue;
            int p = i + 1;
            if (p < t.Count && t[p].Is("distinct")) p++;
            if (p < t.Count && t[p].Is("top"))
            {
                int n = t[p + 1].Is("(") ? Match(t, p + 1) - p + 1 : 2;
                var count = t.GetRange(p + 1, n - 1);
                t.RemoveRange(p, n);
                int end = ClauseEnd(t, p, "union", "except", "intersect");
                t.InsertRange(end, new[] { new Tok("limit", 0) }.Concat(count));
            }
            // alias=expr in the select list -> expr as alias
            int listEnd = ClauseEnd(t, p, "from", "where", "union", "order", "group", "into");
            var items = new List<List<Tok>> { new() };
            int d = 0;
            for (int j = p; j < listEnd; j++)
            {
                if (t[j].Is("(")) d++;
                if (t[j].Is(")")) d--;
                if (d == 0 && t[j].Is(",")) { items.Add(new List<Tok>()); continue; }
                items[^1].Add(t[j]);
            }
            var list = new List<Tok>();
            foreach (var item in items)
            {
                if (list.Count > 0) list.Add(new Tok(",", 3));
                if (item.Count > 2 && (item[0].Kind == 0 || item[0].Kind == 5) && !Keywords.Contains(item[0].T) && item[1].Is("="))
                    list.AddRange(item.Skip(2).Append(new Tok("as", 0)).Append(item[0]));
                else list.AddRange(item);
            }
            t.RemoveRange(p, listEnd - p);
            t.InsertRange(p, list);
        }
        RewritePlus(t);
        var sb = new StringBuilder();
        foreach (Tok k in t) sb.Append(k.T).Append(' ');
        return sb.ToString();
    }

    static bool OperandEnd(Tok k) => k.Kind == 1 || k.Kind == 2 || k.Kind == 4 || k.Kind == 5 || k.Is(")") || k.Is("end") || (k.Kind == 0 && !Keywords.Contains(k.T)) || k.Is("null");

    /// <summary>T-SQL '+' adds numbers and joins strings: a + b becomes tsql_add(a, b), which does the same at run time.</summary>
    static void RewritePlus(List<Tok> t)
    {
        for (int p = 1; p < t.Count - 1; p++)
        {
            if (!t[p].Is("+") || !OperandEnd(t[p - 1])) continue;
            int l = p - 1;
            while (true)
            {
                if (t[l].Is(")")) { l = MatchBack(t, l); if (l > 0 && t[l - 1].Kind == 0 && !Keywords.Contains(t[l - 1].T)) l--; }
                else if (t[l].Is("end")) { int d = 0; for (; l > 0; l--) { if (t[l].Is("end")) d++; if (t[l].Is("case") && --d == 0) break; } }
                while (l > 1 && t[l - 1].Is(".")) l -= 2;
                if (l > 1 && (t[l - 1].Is("-") || t[l - 1].Is("*") || t[l - 1].Is("/") || t[l - 1].Is("%")) && OperandEnd(t[l - 2])) { l -= 2; continue; }
                break;
            }
            int r = p + 1;
            while (true)
            {
                while (t[r].Is("-") || t[r].Is("+")) r++;
                if (t[r].Is("(")) r = Match(t, r);
                else if (t[r].Is("case")) { int d = 0; for (; r < t.Count; r++) { if (t[r].Is("case")) d++; if (t[r].Is("end") && --d == 0) break; } }
                else
                {
                    while (r + 2 < t.Count && t[r + 1].Is(".")) r += 2;
                    if (r + 1 < t.Count && t[r + 1].Is("(") && t[r].Kind == 0) r = Match(t, r + 1);
                }
                if (r + 2 < t.Count && (t[r + 1].Is("*") || t[r + 1].Is("/") || t[r + 1].Is("%"))) { r += 2; continue; }
                break;
            }
            var call = new List<Tok> { new("tsql_add", 0), new("(", 3) };
            call.AddRange(t.GetRange(l, p - l));
            call.Add(new Tok(",", 3));
            call.AddRange(t.GetRange(p + 1, r - p));
            call.Add(new Tok(")", 3));
            t.RemoveRange(l, r - l + 1);
            t.InsertRange(l, call);
            p = l;
        }
    }

    /// <summary>The T-SQL functions SQLite lacks.</summary>
    public static void Register(SqliteConnection db)
    {
        db.CreateFunction("len", (object a) => a == null ? null : (object)(long)Text(a).TrimEnd(' ').Length);
        // Gives text with whole seconds and no fraction, whereas SQL Server's GETDATE returns a
        // datetime value that carries a fractional second.
        db.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), false);
        db.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        db.CreateFunction("tsql_add", (object a, object b) => Add(a, b));
        db.CreateFunction("datediff", (string part, object a, object b) => a == null || b == null ? null : (object)DateDiff(part, Date(a), Date(b)));
        db.CreateFunction("convert", (string type, object v) => Convert(type, v));
        // The style argument is ignored, so a CONVERT that SQL Server would format by style gives
        // the same result here as the two-argument form.
        db.CreateFunction("convert", (string type, object v, object style) => Convert(type, v));
    }

    static string Text(object v) => v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(v, CultureInfo.InvariantCulture);

    // as in SQL Server, a blank string is 1900-01-01
    static DateTime Date(object v) => Text(v).Trim() == "" ? new DateTime(1900, 1, 1) : DateTime.Parse(Text(v), CultureInfo.InvariantCulture);

    /// <summary>
    /// For hour, minute and second this truncates the elapsed time, whereas SQL Server counts the
    /// boundaries crossed. From 10:59 to 11:01 gives 0 hours here and 1 in SQL Server. Any other
    /// part name, such as week or quarter, is counted in days here.
    /// </summary>
    static long DateDiff(string part, DateTime a, DateTime b) => part.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => b.Year - a.Year,
        "mm" or "m" or "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "hh" or "hour" => (long)(b - a).TotalHours,
        "mi" or "n" or "minute" => (long)(b - a).TotalMinutes,
        "ss" or "s" or "second" => (long)(b - a).TotalSeconds,
        _ => (long)(b.Date - a.Date).TotalDays,
    };

    static object Add(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string && b is string) return (string)a + (string)b;
        if (a is long x && b is long y) return x + y;
        if (double.TryParse(Text(a), NumberStyles.Float, CultureInfo.InvariantCulture, out double p) && double.TryParse(Text(b), NumberStyles.Float, CultureInfo.InvariantCulture, out double q))
            return p + q;
        // Text and numbers that do not both parse are joined here, so 'a' + 1 gives 'a1'. SQL
        // Server instead converts the string to int for that expression and raises a conversion
        // error.
        return Text(a) + Text(b);
    }

    static object Convert(string type, object v)
    {
        if (v == null) return null;
        type = type.ToLowerInvariant();
        if (type.Contains("char"))
        {
            string s = Text(v);
            int open = type.IndexOf('(');
            // A char type with no length keeps the whole text here, whereas SQL Server's CONVERT
            // cuts such a value to 30 characters.
            if (open > 0 && int.TryParse(type.Substring(open + 1).TrimEnd(')'), out int n) && s.Length > n) s = s.Substring(0, n);
            return s;
        }
        // The cast through double truncates, so the string '2.7' gives 2 here, whereas SQL Server
        // refuses to convert that string to int.
        if (type.Contains("int")) return (long)double.Parse(Text(v), CultureInfo.InvariantCulture);
        if (type.Contains("dec") || type.Contains("num") || type.Contains("float") || type.Contains("real") || type.Contains("money"))
            return double.Parse(Text(v), CultureInfo.InvariantCulture);
        return v;
    }
}
