// Stand-in for System.Data.OleDb where no OLE DB provider exists: the members that DB/Database.cs
// calls. The SQL goes as given to SQLite (Mono.Data.Sqlite). The connection string's Data Source is
// the database file; a file that does not exist yet is created from the script of the same name
// with the extension .sql beside the program. Provider and password are taken and not used.
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection Sqlite;
        readonly string file;

        public OleDbConnection(string connectionString)
        {
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            string dataSource = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            file = Path.GetFullPath(dataSource.Replace("|DataDirectory|", dataDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar));
            Sqlite = new SqliteConnection("Data Source=" + file);
        }

        public void Open()
        {
            bool created = !File.Exists(file);
            Sqlite.Open();
            if (created)
            {
                using (SqliteCommand schema = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(file) + ".sql")), Sqlite))
                    schema.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }

    public class OleDbCommand
    {
        readonly SqliteCommand command;

        public OleDbCommand(string sql)
        {
            command = new SqliteCommand(sql);
            Parameters = new OleDbParameterCollection(command);
        }

        public OleDbCommand(string sql, OleDbConnection connection) : this(sql)
        {
            Connection = connection;
        }

        public OleDbConnection Connection
        {
            set { command.Connection = value.Sqlite; }
        }

        public OleDbParameterCollection Parameters { get; }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }
    }

    public class OleDbParameterCollection
    {
        readonly SqliteCommand command;

        internal OleDbParameterCollection(SqliteCommand command)
        {
            this.command = command;
        }

        public void AddWithValue(string parameterName, object value)
        {
            command.Parameters.AddWithValue(parameterName, value);
        }
    }

    public class OleDbDataReader
    {
        readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public bool IsDBNull(int ordinal)
        {
            return reader.IsDBNull(ordinal);
        }

        public string GetString(int ordinal)
        {
            return reader.GetString(ordinal);
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
