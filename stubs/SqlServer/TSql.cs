// STAND-IN for Microsoft SQL Server (see Tds.cs): runs T-SQL on a SQLite file, after rewriting the
// T-SQL forms that the GDPR tool's statements use into SQLite's, and types the results as SQL
// Server would (dates as datetime, blobs as binary, whole numbers as int).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class TSql
{
    public enum Kind { Int, Date, Str, Bin }

    public class Result
    {
        public string Error;
        public string[] Names;
        public string[] Declared;
        public List<object[]> Rows = new List<object[]>();
        public int Affected;

        public Kind[] Kinds()
        {
            var kinds = new Kind[Names.Length];
            for (int c = 0; c < Names.Length; c++)
            {
                string decl = (Declared[c] ?? "").ToLowerInvariant();
                var values = Rows.Select(r => r[c]).Where(v => v != null).ToList();
                if (values.Count == 0)
                    kinds[c] = decl.Contains("int") || decl.Contains("bit") ? Kind.Int : decl.Contains("date") ? Kind.Date
                        : decl.Contains("bin") || decl.Contains("image") || decl.Contains("blob") ? Kind.Bin : Kind.Str;
                else if (values.Any(v => v is byte[])) kinds[c] = Kind.Bin;
                // An expression has no declared type; SQLite then names the value's type ("TEXT").
                else if (values.All(v => v is string s && IsDate(s)) && (decl.Length == 0 || Declared[c] == "TEXT" || decl.Contains("date"))) kinds[c] = Kind.Date;
                else kinds[c] = values.Any(v => v is string) ? Kind.Str : Kind.Int;
            }
            return kinds;
        }
    }

    const RegexOptions I = RegexOptions.IgnoreCase;
    static readonly Regex DateText = new Regex(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$");

    readonly SqliteConnection Conn;

    public TSql(string file, string schema)
    {
        bool isNew = !File.Exists(file);
        Conn = new SqliteConnection("Data Source=" + file);
        Conn.Open();
        Conn.CreateFunction("GETDATE", () => Text(DateTime.Now));
        // Any unit but d, dd or day gives a difference in years in this stub. SQL Server instead
        // counts the named unit, such as months or hours.
        Conn.CreateFunction<object, object, object, object>("DATEDIFF", (unit, a, b) =>
            N(a) == null || N(b) == null ? null : Day(unit) ? (ToDate(b).Date - ToDate(a).Date).Days : ToDate(b).Year - ToDate(a).Year);
        // DATEADD likewise adds years for any unit but days, unlike SQL Server.
        Conn.CreateFunction<object, object, object, object>("DATEADD", (unit, n, a) =>
            N(a) == null ? null : Text(Day(unit) ? ToDate(a).AddDays(Convert.ToDouble(n)) : ToDate(a).AddYears(Convert.ToInt32(n))));
        Conn.CreateFunction<object, object>("TSQL_DATE", a => N(a) == null ? null : ToDate(a).ToString("yyyy-MM-dd"));
        Conn.CreateFunction<object, object>("DATALENGTH", a =>
            N(a) == null ? null : a is byte[] b ? b.Length : Encoding.Unicode.GetByteCount(Convert.ToString(a, CultureInfo.InvariantCulture)));
        Conn.CreateFunction<object, object>("LEN", a => N(a) == null ? null : Convert.ToString(a, CultureInfo.InvariantCulture).TrimEnd(' ').Length);
        // Matching here is always case-insensitive, unlike SQL Server, where it follows the
        // collation.
        Conn.CreateFunction<object, object, object>("CHARINDEX", (find, s) =>
            N(find) == null || N(s) == null ? null : s.ToString().IndexOf(find.ToString(), StringComparison.OrdinalIgnoreCase) + 1);
        Conn.CreateFunction<object, object, object>("TSQL_RIGHT", (s, n) =>
        {
            if (N(s) == null || N(n) == null) return null;
            string str = s.ToString();
            int len = Convert.ToInt32(n);
            if (len < 0) throw new ArgumentException("Invalid length parameter passed to the right function.");
            return len >= str.Length ? str : str.Substring(str.Length - len);
        });
        if (isNew && schema != null)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = File.ReadAllText(schema);
            cmd.ExecuteNonQuery();
        }
    }

    static object N(object o) { return o is DBNull ? null : o; }
    static bool Day(object unit) { return Regex.IsMatch(unit.ToString(), "^(d|dd|day)$", I); }
    public static bool IsDate(string s) { return DateText.IsMatch(s); }
    public static string Text(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); }
    public static DateTime ToDate(object v) { return v is DateTime d ? d : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture); }

    /// <summary>The body of a stored procedure, kept in the schema's StandInProcedures table.</summary>
    public string Procedure(string name)
    {
        lock (Conn)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "SELECT Body FROM StandInProcedures WHERE Name = @Name COLLATE NOCASE";
            cmd.Parameters.AddWithValue("@Name", name);
            return cmd.ExecuteScalar() as string;
        }
    }

    /// <summary>Runs each statement of a batch in turn, one batch at a time, stopping at an error.</summary>
    public List<Result> Run(string sql, List<KeyValuePair<string, object>> pars)
    {
        var results = new List<Result>();
        lock (Conn)
        {
            foreach (string statement in Split(sql))
            {
                try { results.Add(RunOne(statement, pars)); }
                catch (Exception ex) { results.Add(new Result { Error = ex.Message }); break; }
            }
        }
        return results;
    }

    Result RunOne(string statement, List<KeyValuePair<string, object>> pars)
    {
        // IF [NOT] EXISTS (query) statement ELSE statement
        var m = Regex.Match(statement, @"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", I);
        if (m.Success)
        {
            int close = Close(statement, m.Length - 1);
            bool exists = Convert.ToInt64(Query("SELECT EXISTS(" + Translate(statement.Substring(m.Length, close - m.Length)) + ")", pars).Rows[0][0]) != 0;
            string rest = statement.Substring(close + 1);
            int at = Outside(rest).Where(i => (i == 0 || !char.IsLetterOrDigit(rest[i - 1])) && Regex.IsMatch(rest.Substring(i), @"^ELSE\b", I)).DefaultIfEmpty(-1).First();
            string then = at < 0 ? rest : rest.Substring(0, at), other = at < 0 ? null : rest.Substring(at + 4);
            string chosen = exists != m.Groups[1].Success ? then : other;
            return chosen == null ? new Result() : Query(Translate(chosen), pars);
        }
        return Query(Translate(statement), pars);
    }

    Result Query(string sql, List<KeyValuePair<string, object>> pars)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var p in pars) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        var res = new Result();
        if (r.FieldCount > 0)
        {
            res.Names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
            res.Declared = Enumerable.Range(0, r.FieldCount).Select(i => { try { return r.GetDataTypeName(i); } catch (Exception) { return ""; } }).ToArray();
            while (r.Read())
                res.Rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i)).ToArray());
        }
        res.Affected = r.RecordsAffected;
        return res;
    }

    /// <summary>Positions outside string literals.</summary>
    static IEnumerable<int> Outside(string s)
    {
        bool quoted = false;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\'') quoted = !quoted;
            else if (!quoted) yield return i;
        }
    }

    static IEnumerable<string> Split(string sql)
    {
        int start = 0;
        foreach (int i in Outside(sql).Where(i => sql[i] == ';').Append(sql.Length))
        {
            string part = sql.Substring(start, i - start);
            if (part.Trim().Length > 0) yield return part;
            start = i + 1;
        }
    }

    /// <summary>The position of the parenthesis that closes the one at open.</summary>
    static int Close(string s, int open)
    {
        int depth = 0;
        foreach (int i in Outside(s).Where(i => i >= open))
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')' && --depth == 0) return i;
        }
        throw new ArgumentException("Incorrect syntax: unbalanced parentheses.");
    }

    public static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", I);
        sql = Regex.Replace(sql, @"\[(\w+)\]", "$1");
        sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s*)?(CONSTRAINT\s+\w+\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY", I);
        sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", I);
        sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type = 'table')", I);
        sql = Regex.Replace(sql, @"\b(DATEDIFF|DATEADD)\s*\(\s*(\w+)\s*,", "$1('$2',", I);
        sql = Regex.Replace(sql, @"\bRIGHT\s*\(", "TSQL_RIGHT(", I);
        // CAST(x AS date) gives a number in SQLite
        var cast = new Regex(@"\bCAST\s*\(", I);
        for (var m = cast.Match(sql); m.Success; m = cast.Match(sql, m.Index + 1))
        {
            int close = Close(sql, m.Index + m.Length - 1);
            var inner = Regex.Match(sql.Substring(m.Index + m.Length, close - m.Index - m.Length), @"^(.*)\s+AS\s+date\s*$", I | RegexOptions.Singleline);
            if (inner.Success) sql = sql.Substring(0, m.Index) + "TSQL_DATE(" + inner.Groups[1].Value + ")" + sql.Substring(close + 1);
        }
        // + beside a string literal joins strings
        var b = new StringBuilder(sql);
        foreach (int i in Outside(sql).Where(i => sql[i] == '+').Reverse())
        {
            string before = sql.Substring(0, i).TrimEnd(), after = sql.Substring(i + 1).TrimStart();
            // Only a + beside a string literal becomes ||. Between two string columns it stays
            // numeric addition in SQLite, unlike SQL Server, which joins them.
            if (before.EndsWith("'") || after.StartsWith("'")) b.Replace("+", "||", i, 1);
        }
        return b.ToString();
    }
}
