/*
 * Gives each test its own temporary directory of SQLite files. Create runs a schema script from
 * the data folder beside the test binaries. Run executes one statement with values bound as @p0,
 * @p1 and so on. Dispose deletes the directory with everything in it.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace ResponseTeacher.Tests
{
    /// <summary>
    /// A new database directory whose files are made from the shipped schema, with rows passed
    /// as parameters.
    /// </summary>
    internal sealed class Databases : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each instance's files apart, even between tests that use the
        /// same file names.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "rds-" + Guid.NewGuid().ToString("N"));

        public Databases()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Create(string file, string schema)
        {
            Run(file, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", schema)));
        }

        public void Run(string file, string sql, params object[] values)
        {
            // Each call opens and closes its own connection, so a missing file is created on first
            // use.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, file)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // values[i] binds to @p{i}, so the SQL must name its parameters in that
                        // order.
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
