// Stand-in for the SqlCipher4Unity3D plug-in: only the members DatabaseManager and DatabaseModels
// call. It hands on to Microsoft.Data.Sqlite with the SQLite3 Multiple Ciphers library, so that
// "PRAGMA key" really encrypts the file. Tables map public properties to columns; Table<T>() reads the
// rows for LINQ. All values go in as parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using SQLite.Attributes;

namespace SQLite.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute { }
}

namespace SqlCipher4Unity3D
{
    [Flags]
    public enum SQLiteOpenFlags { ReadOnly = 1, ReadWrite = 2, Create = 4 }

    public class SQLiteConnection : IDisposable
    {
        static SQLiteConnection() => SQLitePCL.Batteries_V2.Init();

        readonly SqliteConnection connection;

        /// <summary>
        /// storeDateTimeAsTicks is ignored here; in SqlCipher4Unity3D it chooses whether DateTime
        /// values are stored as ticks or as text.
        /// </summary>
        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks)
        {
            var mode = openFlags.HasFlag(SQLiteOpenFlags.Create) ? SqliteOpenMode.ReadWriteCreate
                : openFlags.HasFlag(SQLiteOpenFlags.ReadWrite) ? SqliteOpenMode.ReadWrite : SqliteOpenMode.ReadOnly;
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath, Mode = mode, Pooling = false }.ToString());
            connection.Open();
        }

        static PropertyInfo[] Columns(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();

        static PropertyInfo Key(Type type) => Columns(type).Single(p => p.IsDefined(typeof(PrimaryKeyAttribute)));

        int Run(string sql, IEnumerable<(string name, object value)> parameters = null)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters ?? Enumerable.Empty<(string, object)>())
                command.Parameters.AddWithValue(name, value is bool b ? (b ? 1 : 0) : value ?? DBNull.Value);
            return command.ExecuteNonQuery();
        }

        /// <summary>Runs a statement; its arguments bind to the numbered parameters ?1, ?2, ...</summary>
        public int Execute(string query, params object[] args) => Run(query, args.Select((value, i) => ("?" + (i + 1), value)));

        public int CreateTable<T>()
        {
            var columns = Columns(typeof(T)).Select(p =>
            {
                var t = p.PropertyType;
                var sqlType = t == typeof(string) ? "TEXT" : t == typeof(float) || t == typeof(double) ? "REAL" : "INTEGER";
                return $"\"{p.Name}\" {sqlType}" + (p.IsDefined(typeof(PrimaryKeyAttribute)) ? " PRIMARY KEY NOT NULL" : "");
            });
            // If the table already exists, it is left unchanged. SqlCipher4Unity3D's CreateTable
            // instead adds columns for properties the class has gained.
            return Run($"CREATE TABLE IF NOT EXISTS \"{typeof(T).Name}\" ({string.Join(", ", columns)})");
        }

        public int Insert(object obj)
        {
            var columns = Columns(obj.GetType());
            return Run($"INSERT INTO \"{obj.GetType().Name}\" ({string.Join(", ", columns.Select(p => $"\"{p.Name}\""))}) " +
                       $"VALUES ({string.Join(", ", columns.Select(p => "@" + p.Name))})",
                columns.Select(p => ("@" + p.Name, p.GetValue(obj))));
        }

        public int Update(object obj)
        {
            var key = Key(obj.GetType());
            var columns = Columns(obj.GetType()).Where(p => p != key).ToArray();
            return Run($"UPDATE \"{obj.GetType().Name}\" SET {string.Join(", ", columns.Select(p => $"\"{p.Name}\" = @{p.Name}"))} WHERE \"{key.Name}\" = @{key.Name}",
                columns.Append(key).Select(p => ("@" + p.Name, p.GetValue(obj))));
        }

        public int Delete(object objectToDelete)
        {
            var key = Key(objectToDelete.GetType());
            return Run($"DELETE FROM \"{objectToDelete.GetType().Name}\" WHERE \"{key.Name}\" = @key", new[] { ("@key", key.GetValue(objectToDelete)) });
        }

        /// <summary>The table's rows, read when enumerated, for LINQ.</summary>
        public IEnumerable<T> Table<T>() where T : new() => new TableQuery<T>(this);

        sealed class TableQuery<T> : IEnumerable<T> where T : new()
        {
            readonly SQLiteConnection owner;
            public TableQuery(SQLiteConnection owner) { this.owner = owner; }
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public IEnumerator<T> GetEnumerator()
            {
                var columns = Columns(typeof(T));
                var rows = new List<T>();
                using (var command = owner.connection.CreateCommand())
                {
                    // Each enumeration reads every row into a list, and LINQ then filters it in
                    // memory. SqlCipher4Unity3D's TableQuery turns Where, OrderBy and similar
                    // calls into SQL.
                    command.CommandText = $"SELECT * FROM \"{typeof(T).Name}\"";
                    using var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var row = new T();
                        foreach (var p in columns)
                        {
                            var value = reader[p.Name];
                            p.SetValue(row, value is DBNull ? null : Convert.ChangeType(value, p.PropertyType));
                        }
                        rows.Add(row);
                    }
                }
                return rows.GetEnumerator();
            }
        }

        public void Close() => connection.Close();

        public void Dispose() => connection.Dispose();
    }
}
