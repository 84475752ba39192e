// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which exists on Windows only and
// which Mono's System.Data.OleDb does not implement. It holds only the members of System.Data.OleDb
// that AutoUpdate calls, and hands the work on to SQLite through Mono.Data.Sqlite: the Data Source
// of the Jet connection string names an SQLite file (stubs/schema.sql makes one). It does not check
// the database password.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public void Open()
        {
            DbConnectionStringBuilder jet = new DbConnectionStringBuilder();
            jet.ConnectionString = ConnectionString;
            string file = ((string)jet["Data Source"]).Replace('\\', Path.DirectorySeparatorChar);

            // Jet fails on a missing file, where SQLite would make a new one.
            if (!File.Exists(file))
                throw new FileNotFoundException("Could not find file '" + file + "'.", file);

            Sqlite = new SqliteConnection("Data Source=" + file);
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null)
                Sqlite.Close();
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public List<OleDbParameter> Parameters { get; } = new List<OleDbParameter>();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = new SqliteCommand(CommandText, Connection.Sqlite))
            {
                // Like Jet, the ? placeholders take the parameters by position; their names don't count.
                foreach (OleDbParameter parameter in Parameters)
                    command.Parameters.Add(new SqliteParameter { Value = parameter.Value });
                return command.ExecuteNonQuery();
            }
        }
    }

    public class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
