using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mono.Data.Sqlite;

namespace Obsalin
{
    /// <summary>The SQLite file beside the sessions. Values go in as parameters @p0, @p1, ...</summary>
    public static class NDb
    {
        public static string FilePath => App.PathSessions + "obsalin.db";

        public static SqliteConnection Open()
        {
            Directory.CreateDirectory(App.PathSessions);
            var connection = new SqliteConnection("Data Source=" + FilePath);
            connection.Open();
            return connection;
        }

        public static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>Runs a statement; one that fails is reported and gives -1.</summary>
        public static async Task<int> ExecuteAsync(string sql, params object[] values)
        {
            try
            {
                using (var connection = Open())
                using (var command = Command(connection, sql, values))
                    return await Task.Run(() => command.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                App.Debug(ex.Message + " - " + sql, "Error");
                return -1;
            }
        }

        /// <summary>The first column of a query's rows; none when it fails, which is reported.</summary>
        public static async Task<List<string>> QueryAsync(string sql, params object[] values)
        {
            var rows = new List<string>();
            try
            {
                using (var connection = Open())
                using (var command = Command(connection, sql, values))
                using (var reader = await Task.Run(() => command.ExecuteReader()))
                    while (reader.Read())
                        rows.Add(Convert.ToString(reader.GetValue(0)));
            }
            catch (Exception ex)
            {
                App.Debug(ex.Message + " - " + sql, "Error");
            }
            return rows;
        }
    }

    public static class EntityHelper
    {
        /// <summary>
        /// Writes the items into the table (made from the type's properties when missing), one row per
        /// Url, in one transaction. Gives the number written; a failure is reported and writes none.
        /// </summary>
        public static int UpsertRange<T>(IEnumerable<T> items, string table)
        {
            var props = typeof(T).GetProperties();
            string columns = string.Join(",", props.Select(p => "\"" + p.Name + "\""));
            string values = string.Join(",", props.Select((p, i) => "@p" + i));
            try
            {
                using (var connection = NDb.Open())
                using (var transaction = connection.BeginTransaction())
                {
                    NDb.Command(connection, $"CREATE TABLE IF NOT EXISTS \"{table}\" ({columns}, PRIMARY KEY(\"Url\"))", new object[0]).ExecuteNonQuery();
                    int count = 0;
                    foreach (var item in items)
                        count += NDb.Command(connection, $"INSERT OR REPLACE INTO \"{table}\" ({columns}) VALUES ({values})", props.Select(p => p.GetValue(item)).ToArray()).ExecuteNonQuery();
                    transaction.Commit();
                    return count;
                }
            }
            catch (Exception ex)
            {
                App.Debug(ex.Message + " - " + table, "Error");
                return 0;
            }
        }
    }
}
