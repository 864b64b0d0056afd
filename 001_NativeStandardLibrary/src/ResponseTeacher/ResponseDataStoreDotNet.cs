/*
 * Reads and writes a set of SQLite files in one directory: "index.db" for countries, authorities
 * and curricula, "extension.db" for categories and tags, "customtags.db", the files named by
 * Module1.MetaDataTagsFile and Module1.MruTagsFile, and caller-named databases for grades,
 * subjects and standards. Each public method takes SQL text from Module1, fills its "%s" slots
 * with EscapeSqlValue output, and passes it to GetQueryResults or ExecSQL. These share one
 * connection and m_currentDB, so naming a different file closes the open connection and opens the
 * new one. Statement errors are printed and become null or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace ResponseTeacher
{
    public class ResponseDataStoreDotNet
    {
        /// <summary>
        /// The only open connection. It is replaced whenever a call names a database other than
        /// m_currentDB, and nothing here synchronizes access to it.
        /// </summary>
        private SQLiteConnection m_connection;
        private string m_databaseDir;
        /// <summary>
        /// The file name m_connection was opened for. An empty value matches no real file name, so
        /// the next call opens a fresh connection.
        /// </summary>
        private string m_currentDB;

        public ResponseDataStoreDotNet(string dir)
        {
            m_connection = null;
            m_currentDB = "";
            m_databaseDir = dir;
        }

        /// <summary>
        /// With an empty directory, Path.Combine returns the bare file name, so each database
        /// resolves against the process's current directory.
        /// </summary>
        public ResponseDataStoreDotNet()
        {
            m_connection = null;
            m_currentDB = "";
            m_databaseDir = "";
        }

        /// <summary>
        /// Clearing m_currentDB makes the next call reopen in the new directory. The old connection
        /// stays open until that reopen closes it.
        /// </summary>
        public void SetDatabaseDirectory(string dir)
        {
            m_databaseDir = dir;
            m_currentDB = "";
        }

        /// <summary>
        /// m_connection is closed but kept, and clearing m_currentDB makes the next call open a new
        /// one even for the same file.
        /// </summary>
        public void CloseConnection()
        {
            if (m_connection != null)
            {
                m_connection.Close();
                m_currentDB = "";
            }
        }

        public unsafe string GetVersion()
        {
            string sql = new string(Module1.SelectVersion);
            // Null if the query fails. Throws if it returns no rows or the first column is not a
            // string.
            return (string)GetQueryResults(sql, "index.db")?.Rows[0].ItemArray[0];
        }

        public unsafe DataTable GetAllCountries()
        {
            string sql = new string(Module1.SelectCountries);
            return GetQueryResults(sql, "index.db");
        }

        public unsafe DataTable GetCountryId(string countryCode)
        {
            string sql = new string(Module1.SelectCountryIdByCode);
            // Every "%s" receives the same escaped value, with each single quote doubled; for
            // example O'Neil becomes O''Neil.
            sql = sql.Replace("%s", EscapeSqlValue(countryCode));
            return GetQueryResults(sql, "index.db");
        }

        public unsafe DataTable GetAuthorityBasedOnCountryID(string countryID)
        {
            string sql = new string(Module1.SelectAuthoritiesOfCountry);
            sql = sql.Replace("%s", EscapeSqlValue(countryID));
            return GetQueryResults(sql, "index.db");
        }

        /// <summary>
        /// A single Replace would put one value in every slot. The loop below fills the first "%s"
        /// with countryID and any later ones with authorityName.
        /// </summary>
        public unsafe DataTable GetCurriculumBasedOnCountryIDAuthorityName(string countryID, string authorityName)
        {
            string template = new string(Module1.SelectCurriculaOfAuthority);
            string sql = "";
            int argumentIndex = 0;
            int i = 0;
            while (i < template.Length)
            {
                // The bounds check lets a '%' in the last position be copied as plain text instead
                // of reading past the end.
                if (i < template.Length - 1 && template[i] == '%' && template[i + 1] == 's')
                {
                    if (argumentIndex == 0)
                    {
                        sql += EscapeSqlValue(countryID);
                    }
                    else
                    {
                        sql += EscapeSqlValue(authorityName);
                    }
                    argumentIndex++;
                    // This extra step, together with the one at the end of the loop, skips both
                    // characters of "%s".
                    i++;
                }
                else
                {
                    sql += template[i];
                }
                i++;
            }
            return GetQueryResults(sql, "index.db");
        }

        public unsafe DataTable GetAllGrades(string database)
        {
            string sql = new string(Module1.SelectGrades);
            return GetQueryResults(sql, database);
        }

        /// <summary>
        /// Runs two queries against the same database. The first gets comma-separated subject id
        /// lists for gradeIntSet, and the second selects the subjects whose ids are merged from
        /// those lists.
        /// </summary>
        public unsafe DataTable GetAllSubjects(string database, string gradeIntSet)
        {
            string sql = new string(Module1.SelectSubjectIdsOfGrades);
            sql = sql.Replace("%s", EscapeSqlValue(gradeIntSet));
            // A failed query returns null, and so does this method.
            DataTable queryResults = GetQueryResults(sql, database);
            if (queryResults == null)
            {
                return null;
            }
            List<string> list = new List<string>();
            for (int rowIndex = 0; rowIndex < queryResults.Rows.Count; rowIndex++)
            {
                // A first column that is not a string, such as DBNull, makes this cast throw
                // instead of returning null.
                string[] array = ((string)queryResults.Rows[rowIndex].ItemArray[0]).Split(new char[] { ',' });
                foreach (string subject in array)
                {
                    // Empty pieces and repeats are dropped, and first-seen order is kept; for
                    // example, rows "3,5," and "5,7" give 3, 5, 7.
                    if (subject.Length > 0 && !list.Contains(subject))
                    {
                        list.Add(subject);
                    }
                }
            }
            // The ids are joined with commas and no trailing comma: 3, 5, 7 becomes "3,5,7". If
            // there are no rows, the string stays empty.
            string subjectList = "";
            for (int listIndex = 0; listIndex < list.Count; listIndex++)
            {
                subjectList += list[listIndex];
                if (listIndex < list.Count - 1)
                {
                    subjectList += ",";
                }
            }
            string subjectSql = new string(Module1.SelectSubjectsById);
            subjectSql = subjectSql.Replace("%s", EscapeSqlValue(subjectList));
            return GetQueryResults(subjectSql, database);
        }

        public unsafe DataTable GetAllSubjects(string database)
        {
            string sql = new string(Module1.SelectSubjects);
            return GetQueryResults(sql, database);
        }

        public unsafe DataTable GetAllExtensionCateogries()
        {
            string sql = new string(Module1.SelectCategories);
            return GetQueryResults(sql, "extension.db");
        }

        public unsafe DataTable GetTagsBasedOnCategoryID(string categoryID)
        {
            string sql = new string(Module1.SelectTagsOfCategory);
            sql = sql.Replace("%s", EscapeSqlValue(categoryID));
            return GetQueryResults(sql, "extension.db");
        }

        /// <summary>
        /// The three "%s" slots take maxGrade, minGrade and subjectIDList in that order. A fourth
        /// slot would be dropped from the SQL.
        /// </summary>
        public unsafe DataTable GetStandardsOnSubjects(string database, string maxGrade, string minGrade, string subjectIDList)
        {
            string template = new string(Module1.SelectStandards);
            string sql = "";
            int argumentIndex = 0;
            int i = 0;
            while (i < template.Length)
            {
                if (i < template.Length - 1 && template[i] == '%' && template[i + 1] == 's')
                {
                    if (argumentIndex == 0)
                    {
                        sql += EscapeSqlValue(maxGrade);
                    }
                    else if (argumentIndex == 1)
                    {
                        sql += EscapeSqlValue(minGrade);
                    }
                    else if (argumentIndex == 2)
                    {
                        sql += EscapeSqlValue(subjectIDList);
                    }
                    argumentIndex++;
                    i++;
                }
                else
                {
                    sql += template[i];
                }
                i++;
            }
            return GetQueryResults(sql, database);
        }

        /// <summary>
        /// Runs four statements in order and stops at the first failure. The first and last
        /// (BeginTransaction and Commit) wrap the middle ones, the same pair as in SaveMetaDataTags
        /// and CreateDbTable.
        /// </summary>
        public unsafe bool CreateCustomTagsTable()
        {
            string sql = new string(Module1.BeginTransaction);
            if (!ExecSQL(sql, "customtags.db"))
            {
                return false;
            }
            sql = new string(Module1.AutoVacuumFull);
            if (!ExecSQL(sql, "customtags.db"))
            {
                // The Rollback result is ignored, and false is returned either way.
                ExecSQL(new string(Module1.Rollback), "customtags.db");
                return false;
            }
            sql = new string(Module1.CreateCustomTagsTable);
            if (!ExecSQL(sql, "customtags.db"))
            {
                ExecSQL(new string(Module1.Rollback), "customtags.db");
                return false;
            }
            // If Commit fails, no Rollback is sent, and the method returns false.
            sql = new string(Module1.Commit);
            if (ExecSQL(sql, "customtags.db"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first "%s" takes description and every later one takes id, so the template's slot
        /// order decides which is which.
        /// </summary>
        public unsafe bool UpdateCustomTag(string id, string description)
        {
            string template = new string(Module1.InsertOrReplaceCustomTag);
            string sql = "";
            int argumentIndex = 0;
            int i = 0;
            while (i < template.Length)
            {
                if (i < template.Length - 1 && template[i] == '%' && template[i + 1] == 's')
                {
                    if (argumentIndex == 0)
                    {
                        sql += EscapeSqlValue(description);
                    }
                    else
                    {
                        sql += EscapeSqlValue(id);
                    }
                    argumentIndex++;
                    i++;
                }
                else
                {
                    sql += template[i];
                }
                i++;
            }
            return ExecSQL(sql, "customtags.db");
        }

        public unsafe bool DeleteCustomTag(string idset)
        {
            string sql = new string(Module1.DeleteCustomTags);
            // idset is escaped and inserted as one string, so a list of ids arrives as whatever
            // text the caller joined.
            return ExecSQL(sql.Replace("%s", EscapeSqlValue(idset)), "customtags.db");
        }

        public unsafe DataTable GetAllCustomTags()
        {
            string sql = new string(Module1.SelectCustomTags);
            return GetQueryResults(sql, "customtags.db");
        }

        /// <summary>
        /// CreateDbTable commits its own transaction first. The table and index statements then run
        /// on their own, and the method stops at the first one that fails.
        /// </summary>
        public unsafe bool CreateMetaTagDatabase()
        {
            bool result = CreateDbTable(new string(Module1.MetaDataTagsFile));
            if (result)
            {
                result = ExecSQL(new string(Module1.CreateResourceTagsTable), new string(Module1.MetaDataTagsFile));
                if (result)
                {
                    // string.Format puts the index name into the template's format items before
                    // the statement runs.
                    result = ExecSQL(string.Format(new string(Module1.CreateResourceTagsIndex), new string(Module1.ResourceTagsIndexName)), new string(Module1.MetaDataTagsFile));
                }
            }
            return result;
        }

        public unsafe bool CreateMetaTagTable()
        {
            return CreateDbTable(new string(Module1.MetaDataTagsFile));
        }

        /// <summary>
        /// The same wrapper runs around the statement DeleteTags and one InsertTag per value. On
        /// failure it rolls the wrapper back with Rollback and returns at once, and the closing
        /// Commit is skipped.
        /// </summary>
        public unsafe bool SaveMetaDataTags(List<string> values)
        {
            string sql = new string(Module1.BeginTransaction);
            if (!ExecSQL(sql, new string(Module1.MetaDataTagsFile)))
            {
                return false;
            }
            sql = new string(Module1.DeleteTags);
            if (!ExecSQL(sql, new string(Module1.MetaDataTagsFile)))
            {
                ExecSQL(new string(Module1.Rollback), new string(Module1.MetaDataTagsFile));
                return false;
            }
            // With an empty list, the delete and the commit still run, which leaves the tag table
            // empty.
            foreach (string item in values)
            {
                sql = new string(Module1.InsertTag);
                sql = sql.Replace("%s", EscapeSqlValue(item));
                if (!ExecSQL(sql, new string(Module1.MetaDataTagsFile)))
                {
                    ExecSQL(new string(Module1.Rollback), new string(Module1.MetaDataTagsFile));
                    return false;
                }
            }
            sql = new string(Module1.Commit);
            return ExecSQL(sql, new string(Module1.MetaDataTagsFile));
        }

        public unsafe DataTable GetAllMetaDataTags()
        {
            string sql = new string(Module1.SelectTags);
            return GetQueryResults(sql, new string(Module1.MetaDataTagsFile));
        }

        public unsafe DataTable GetMetaDataTagsBasedOnResourceID(string resourceid)
        {
            string sql = new string(Module1.SelectTagsOfResource);
            sql = sql.Replace("%s", EscapeSqlValue(resourceid));
            return GetQueryResults(sql, new string(Module1.MetaDataTagsFile));
        }

        public unsafe bool CreateMruTagTable()
        {
            return CreateDbTable(new string(Module1.MruTagsFile));
        }

        /// <summary>
        /// dbFilePath goes through Path.Combine with the directory, so a rooted path is used as it
        /// is and a relative one resolves under m_databaseDir.
        /// </summary>
        public unsafe bool SaveMruTags(string dbFilePath, List<string> values)
        {
            string sql = new string(Module1.BeginTransaction);
            if (!ExecSQL(sql, dbFilePath))
            {
                return false;
            }
            sql = new string(Module1.DeleteTags);
            // This result is not checked, so the inserts and the Commit go ahead even if the
            // delete fails.
            ExecSQL(sql, dbFilePath);
            foreach (string item in values)
            {
                sql = new string(Module1.InsertTag);
                sql = sql.Replace("%s", EscapeSqlValue(item));
                if (!ExecSQL(sql, dbFilePath))
                {
                    ExecSQL(new string(Module1.Rollback), dbFilePath);
                    return false;
                }
            }
            sql = new string(Module1.Commit);
            return ExecSQL(sql, dbFilePath);
        }

        public unsafe DataTable GetAllMruTags(string dbFilePath)
        {
            string sql = new string(Module1.SelectTags);
            return GetQueryResults(sql, dbFilePath);
        }

        public unsafe string GetMruDbFileName()
        {
            return new string(Module1.MruTagsFile);
        }

        /// <summary>
        /// Shared by CreateMetaTagTable, CreateMetaTagDatabase and CreateMruTagTable, with the same
        /// steps as CreateCustomTagsTable but with Module1.CreateTagsTable. Because a change of
        /// database closes the connection, no call for another file may come between
        /// BeginTransaction and Commit.
        /// </summary>
        private unsafe bool CreateDbTable(string dbPath)
        {
            string sql = new string(Module1.BeginTransaction);
            if (!ExecSQL(sql, dbPath))
            {
                return false;
            }
            sql = new string(Module1.AutoVacuumFull);
            if (!ExecSQL(sql, dbPath))
            {
                ExecSQL(new string(Module1.Rollback), dbPath);
                return false;
            }
            sql = new string(Module1.CreateTagsTable);
            if (!ExecSQL(sql, dbPath))
            {
                ExecSQL(new string(Module1.Rollback), dbPath);
                return false;
            }
            sql = new string(Module1.Commit);
            return ExecSQL(sql, dbPath);
        }

        /// <summary>
        /// A null value stays null. Through string.Replace that removes the "%s", and through += it
        /// appends nothing, so the slot ends up empty.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        private DataTable GetQueryResults(string sql, string database)
        {
            // Opens a connection only when the file name differs, so repeated calls on one file
            // reuse the connection and any transaction open on it.
            if (string.Compare(database, m_currentDB) != 0)
            {
                string path = Path.Combine(m_databaseDir, database);
                if (m_connection != null)
                {
                    m_connection.Close();
                }
                // m_currentDB is cleared before opening, so if the open throws, the next call
                // tries again instead of using a closed connection.
                m_currentDB = "";
                m_connection = new SQLiteConnection("Data Source =" + path);
                // Opening is outside the try, so a failure to open throws to the caller rather
                // than returning null.
                m_connection.Open();
                m_currentDB = database;
            }
            try
            {
                DataTable dataTable = new DataTable();
                using (SQLiteCommand sqliteCommand = new SQLiteCommand(m_connection))
                {
                    sqliteCommand.CommandText = sql;
                    using (SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        dataTable.Load(sqliteDataReader);
                    }
                }
                return dataTable;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        private bool ExecSQL(string sql, string database)
        {
            if (string.Compare(database, m_currentDB) != 0)
            {
                string path = Path.Combine(m_databaseDir, database);
                if (m_connection != null)
                {
                    m_connection.Close();
                }
                m_currentDB = "";
                m_connection = new SQLiteConnection("Data Source =" + path);
                m_connection.Open();
                m_currentDB = database;
            }
            try
            {
                // Only an error fails: ExecuteNonQuery returns -1 for statements that change no
                // rows, such as BEGIN TRANSACTION and COMMIT.
                using (SQLiteCommand sqliteCommand = new SQLiteCommand(m_connection) { CommandText = sql })
                {
                    sqliteCommand.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same connection switching as ExecSQL. It returns the first column of the first
        /// row, and null both on an error and when there are no rows.
        /// </summary>
        private object ExecSQLScalar(string sql, string database)
        {
            if (string.Compare(database, m_currentDB) != 0)
            {
                string path = Path.Combine(m_databaseDir, database);
                if (m_connection != null)
                {
                    m_connection.Close();
                }
                m_currentDB = "";
                m_connection = new SQLiteConnection("Data Source =" + path);
                m_connection.Open();
                m_currentDB = database;
            }
            try
            {
                using (SQLiteCommand sqliteCommand = new SQLiteCommand(m_connection) { CommandText = sql })
                {
                    return sqliteCommand.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
