// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served here:
// the members that Torbetor's SQL CE code calls, handed on to System.Data.SQLite.
using System;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            // The connection string, and through SqlCeCommand all command text, go to SQLite as
            // they stand, so they are read with SQLite's keywords and SQL dialect rather than SQL
            // Server Compact's, and the file opened must be a SQLite database.
            Inner = new SQLiteConnection(connectionString);
        }

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public SqlCeTransaction BeginTransaction() => new SqlCeTransaction(Inner.BeginTransaction());

        public void Dispose() => Inner.Dispose();
    }

    public class SqlCeTransaction : IDisposable
    {
        private readonly SQLiteTransaction _inner;

        internal SqlCeTransaction(SQLiteTransaction inner)
        {
            _inner = inner;
        }

        public void Commit() => _inner.Commit();

        public void Rollback() => _inner.Rollback();

        public void Dispose() => _inner.Dispose();
    }

    public class SqlCeParameterCollection
    {
        private readonly SQLiteParameterCollection _inner;

        internal SqlCeParameterCollection(SQLiteParameterCollection inner)
        {
            _inner = inner;
        }

        public void Add(string parameterName, object value) => _inner.AddWithValue(parameterName, value);
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SQLiteCommand _inner;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _inner = new SQLiteCommand(commandText, connection.Inner);
            Parameters = new SqlCeParameterCollection(_inner.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; }

        public int ExecuteNonQuery() => _inner.ExecuteNonQuery();

        public SqlCeDataReader ExecuteReader() => new SqlCeDataReader(_inner.ExecuteReader());

        public void Dispose() => _inner.Dispose();
    }

    public class SqlCeDataReader : IDisposable
    {
        private readonly SQLiteDataReader _inner;

        internal SqlCeDataReader(SQLiteDataReader inner)
        {
            _inner = inner;
        }

        public bool Read() => _inner.Read();

        public int GetInt32(int i) => _inner.GetInt32(i);

        public string GetString(int i) => _inner.GetString(i);

        public object GetValue(int i) => _inner.GetValue(i);

        public void Dispose() => _inner.Dispose();
    }
}
