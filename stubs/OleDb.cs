// Stand-in for System.Data.OleDb and the Access engine behind it, which run on Windows only.
// It holds only the types and members that dnkp calls, and hands the work on to SQLite through
// Microsoft.Data.Sqlite: the file named by Data Source opens as an SQLite database, and the SQL
// that dnkp writes for Access is turned into SQLite's before it runs. Dates are stored as text
// "yyyy-MM-dd HH:mm:ss", so that they compare in date order.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date,
        Double,
        Integer,
        Numeric,
        VarChar
    }

    public class OleDbConnection
    {
        internal SqliteConnection sqlite;
        internal SqliteTransaction transaction;

        // Reads Data Source from a Jet connection string such as "Provider=...;Data Source=fp.db".
        public OleDbConnection(string connectionString)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            foreach (string part in connectionString.Split(';'))
            {
                string[] pair = part.Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    builder.DataSource = pair[1].Trim();
                }
            }
            // Like Access, open only a file that exists; without pooling, Close releases the file.
            builder.Mode = SqliteOpenMode.ReadWrite;
            builder.Pooling = false;
            sqlite = new SqliteConnection(builder.ToString());
        }

        public ConnectionState State
        {
            get { return sqlite.State; }
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            transaction = null;
            sqlite.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            transaction = sqlite.BeginTransaction();
            return new OleDbTransaction(this, transaction);
        }
    }

    public class OleDbTransaction
    {
        private OleDbConnection connection;
        private SqliteTransaction transaction;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction transaction)
        {
            this.connection = connection;
            this.transaction = transaction;
        }

        public void Commit()
        {
            transaction.Commit();
            connection.transaction = null;
        }

        public void Rollback()
        {
            transaction.Rollback();
            connection.transaction = null;
        }
    }

    public class OleDbParameter
    {
        public object Value { get; set; }
    }

    public class OleDbParameterCollection
    {
        private List<OleDbParameter> list = new List<OleDbParameter>();

        public OleDbParameter this[int index]
        {
            get { return list[index]; }
        }

        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            list.Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string name, OleDbType type, int size)
        {
            return Add(name, type);
        }

        public void Clear()
        {
            list.Clear();
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqliteCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(ToSqliteCommand().ExecuteReader());
        }

        // Access SQL to SQLite's: "delete * from" drops its "*", a #date# literal becomes the text
        // that dates are stored as, and each @name outside a quoted literal binds by position, as
        // in OleDb, whatever its name. The command runs in the connection's open transaction.
        private SqliteCommand ToSqliteCommand()
        {
            SqliteCommand command = Connection.sqlite.CreateCommand();
            command.Transaction = Connection.transaction;
            StringBuilder sql = new StringBuilder();
            string text = CommandText;
            int n = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int end = i;
                if (text[i] == '\'')
                {
                    end = text.IndexOf('\'', i + 1);
                    if (end < 0)
                    {
                        end = text.Length - 1;
                    }
                    sql.Append(text, i, end - i + 1);
                }
                else if (text[i] == '#')
                {
                    end = text.IndexOf('#', i + 1);
                    DateTime date = DateTime.Parse(text.Substring(i + 1, end - i - 1), CultureInfo.InvariantCulture);
                    sql.Append('\'').Append(ToText(date)).Append('\'');
                }
                else if (text[i] == '@')
                {
                    while (end + 1 < text.Length && (char.IsLetterOrDigit(text[end + 1]) || text[end + 1] == '_'))
                    {
                        end++;
                    }
                    sql.Append("@p").Append(n);
                    command.Parameters.AddWithValue("@p" + n, ToSqliteValue(Parameters[n].Value));
                    n++;
                }
                else
                {
                    sql.Append(text[i]);
                }
                i = end;
            }
            command.CommandText = Regex.Replace(sql.ToString(), @"^\s*delete\s+\*\s+from\b", "delete from", RegexOptions.IgnoreCase);
            return command;
        }

        private static object ToSqliteValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ToText((DateTime)value);
            }
            return value;
        }

        private static string ToText(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows
        {
            get { return reader.HasRows; }
        }

        public int FieldCount
        {
            get { return reader.FieldCount; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public string GetString(int i)
        {
            return reader.GetString(i);
        }

        public object GetValue(int i)
        {
            return reader.GetValue(i);
        }

        public float GetFloat(int i)
        {
            return reader.GetFloat(i);
        }

        public double GetDouble(int i)
        {
            return reader.GetDouble(i);
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public void Close()
        {
            reader.Dispose();
        }
    }
}
