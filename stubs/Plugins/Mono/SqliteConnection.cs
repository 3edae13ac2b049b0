// Stand-in for Mono.Data.Sqlite.SqliteConnection: a Microsoft.Data.Sqlite connection that accepts Mono-style connection strings.
using System;
using System.Collections.Generic;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection() { }

        public SqliteConnection(string _sConnectionString) : base(_sConnectionString) { }

        // Mono's SQLite takes double-quoted string literals and leaves foreign keys off unless asked; the served SQLite does not
        public override void Open()
        {
            base.Open();
            SQLitePCL.raw.sqlite3_db_config(Handle, 1013, 1, out int _);
            SQLitePCL.raw.sqlite3_db_config(Handle, 1014, 1, out int _);
            if (new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(ConnectionString).ForeignKeys == null)
                SQLitePCL.raw.sqlite3_db_config(Handle, 1002, 0, out int _);
        }

        public override string ConnectionString
        {
            set { base.ConnectionString = translate(value); }
        }

        public static string translate(string _sConnectionString)
        {
            if (string.IsNullOrEmpty(_sConnectionString))
                return _sConnectionString ?? "";
            List<string> l_asParts = new List<string>();
            foreach (string l_sPart in _sConnectionString.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int l_iEqual = l_sPart.IndexOf('=');
                if (l_iEqual < 0)
                    continue;
                string l_sKey = l_sPart.Substring(0, l_iEqual).Trim().ToLowerInvariant();
                string l_sValue = l_sPart.Substring(l_iEqual + 1).Trim();
                // Any key not listed here, such as Version or Password, is dropped without error,
                // whereas Mono's connection reads those keys.
                switch (l_sKey)
                {
                    case "uri":
                    case "data source":
                    case "datasource":
                    case "filename":
                        if (l_sValue.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                            l_sValue = l_sValue.Substring(7);
                        else if (l_sValue.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                            l_sValue = l_sValue.Substring(5);
                        l_asParts.Add("Data Source=" + quote(l_sValue));
                        break;
                    case "read only":
                        if (l_sValue.Equals("true", StringComparison.OrdinalIgnoreCase))
                            l_asParts.Add("Mode=ReadOnly");
                        break;
                    case "mode":
                    case "cache":
                    case "pooling":
                    case "foreign keys":
                    case "default timeout":
                        l_asParts.Add(l_sPart.Trim());
                        break;
                }
            }
            if (!l_asParts.Exists(_sPart => _sPart.StartsWith("pooling", StringComparison.OrdinalIgnoreCase)))
                l_asParts.Add("Pooling=False");
            return string.Join(";", l_asParts);
        }

        private static string quote(string _sValue)
        {
            return _sValue.IndexOfAny(new[] { ';', '=', '"', '\'' }) < 0 ? _sValue : "\"" + _sValue.Replace("\"", "\"\"") + "\"";
        }
    }
}
