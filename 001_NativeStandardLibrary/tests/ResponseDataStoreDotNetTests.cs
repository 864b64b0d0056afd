/*
 * Checks ResponseDataStoreDotNet against small databases built by Databases. The tests cover
 * reading the index, a curriculum file and extension.db, and keeping custom, metadata and MRU
 * tags. They also check that quotes stay inside their values and that failures give null or false.
 * The store picks its files by name inside one directory, so each fixture writes only the files
 * its test reads.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace ResponseTeacher.Tests
{
    public class ResponseDataStoreDotNetTests
    {
        /// <summary>
        /// Returns one column's values as text, in row order, so whole columns can be compared with
        /// expected arrays.
        /// </summary>
        private static string[] Column(DataTable table, int column)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        private static Databases Index()
        {
            Databases db = new Databases();
            db.Create("index.db", "index.sql");
            db.Run("index.db", "INSERT INTO version VALUES (@p0)", "2.1");
            // The apostrophe reaches the table through a parameter, so the stored code really
            // holds a quote for KeepsAQuoteInsideItsLiteral to look up.
            db.Run("index.db", "INSERT INTO countries VALUES (1, 'CA', 'Canada'), (2, 'US', 'United States'), (3, @p0, 'Quoted')", "O'Neil");
            db.Run("index.db", "INSERT INTO authorities VALUES (10, 1, 'Ontario'), (11, 1, 'Quebec'), (20, 2, 'Ontario'), (30, 3, @p0)", "King's");
            // Authority 20 is a second "Ontario", under country 2. A curriculum lookup must
            // therefore match both the country and the name to tell its rows apart.
            db.Run("index.db", "INSERT INTO curricula VALUES (100, 10, 'Ontario Math', 'on.db'), (110, 11, 'Quebec Math', 'qc.db'), (200, 20, 'Ontario County', 'oc.db'), (300, 30, 'Kings', 'k.db')");
            return db;
        }

        private static Databases Curriculum()
        {
            Databases db = new Databases();
            db.Create("on.db", "curriculum.sql");
            db.Run("on.db", "INSERT INTO subjects VALUES (1, 'Math'), (2, 'Science'), (3, 'Art'), (4, 'Music')");
            db.Run("on.db", "INSERT INTO grades VALUES (1, 'Grade 1', '1,2'), (2, 'Grade 2', '2,,3,'), (3, 'Grade 3', '4')");
            // Columns are id, subject_id, grade_id, code and description.
            db.Run("on.db", "INSERT INTO standards VALUES (1, 1, 1, 'M1', 'Count'), (2, 3, 2, 'A2', 'Draw'), (3, 1, 3, 'M3', 'Add'), (4, 2, 2, 'S2', 'Plants')");
            return db;
        }

        [Fact]
        public void ChoosesTheDirectoryAndSwitchesBetweenFiles()
        {
            // Both directories have an index.db, with versions 2.1 and 3.0. Only the second also
            // has on.db, holding the single grade 7.
            using (Databases first = Index())
            using (Databases second = new Databases())
            {
                second.Create("index.db", "index.sql");
                second.Run("index.db", "INSERT INTO version VALUES ('3.0')");
                second.Create("on.db", "curriculum.sql");
                second.Run("on.db", "INSERT INTO grades (id, name) VALUES (7, 'Grade 7')");

                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(first.Dir);
                Assert.Equal("2.1", store.GetVersion());
                store.SetDatabaseDirectory(second.Dir);
                Assert.Equal("3.0", store.GetVersion());
                // Reading on.db and then index.db again must each reach the right file of the new
                // directory.
                Assert.Equal(new[] { "Grade 7" }, Column(store.GetAllGrades("on.db"), 1));
                Assert.Equal("3.0", store.GetVersion());
                // Calls after CloseConnection must still work.
                store.CloseConnection();
                Assert.Equal("3.0", store.GetVersion());

                // A store made without a directory works once one is set.
                ResponseDataStoreDotNet unset = new ResponseDataStoreDotNet();
                unset.SetDatabaseDirectory(first.Dir);
                Assert.Equal("2.1", unset.GetVersion());
            }
        }

        [Fact]
        public void ReadsTheStandardsIndex()
        {
            using (Databases db = Index())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                Assert.Equal("2.1", store.GetVersion());
                Assert.Equal(new[] { "CA", "US", "O'Neil" }, Column(store.GetAllCountries(), 1));
                Assert.Equal(new[] { "1" }, Column(store.GetCountryId("CA"), 0));
                // Authority 20 is also named Ontario but belongs to country 2, so it is left out.
                Assert.Equal(new[] { "Ontario", "Quebec" }, Column(store.GetAuthorityBasedOnCountryID("1"), 1));
                DataTable curricula = store.GetCurriculumBasedOnCountryIDAuthorityName("1", "Quebec");
                Assert.Equal(new[] { "Quebec Math" }, Column(curricula, 1));
                Assert.Equal(new[] { "qc.db" }, Column(curricula, 2));
            }
        }

        [Fact]
        public void ReadsACurriculumDatabase()
        {
            using (Databases db = Curriculum())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                Assert.Equal(new[] { "Grade 1", "Grade 2", "Grade 3" }, Column(store.GetAllGrades("on.db"), 1));
                Assert.Equal(new[] { "Math", "Science", "Art", "Music" }, Column(store.GetAllSubjects("on.db"), 1));
                Assert.Equal(new[] { "Math", "Science", "Art" }, Column(store.GetAllSubjects("on.db", "1,2"), 1));
                // Grades 1 to 2 with subjects 1 and 3 leave M1 (grade 1, subject 1) and A2 (grade
                // 2, subject 3). M3 is grade 3, and S2 is subject 2.
                Assert.Equal(new[] { "M1", "A2" }, Column(store.GetStandardsOnSubjects("on.db", "2", "1", "1,3"), 3));
            }
        }

        [Fact]
        public void ReadsTheExtensionCategoriesAndTheirTags()
        {
            using (Databases db = new Databases())
            {
                db.Create("extension.db", "extension.sql");
                db.Run("extension.db", "INSERT INTO categories VALUES (1, 'Topic'), (2, 'Level')");
                db.Run("extension.db", "INSERT INTO tags VALUES (1, 1, 'Fractions'), (2, 2, 'Easy'), (3, 1, 'Decimals')");
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                Assert.Equal(new[] { "Topic", "Level" }, Column(store.GetAllExtensionCateogries(), 1));
                // Category 1 owns tags 1 and 3, which come back in insert order.
                Assert.Equal(new[] { "Fractions", "Decimals" }, Column(store.GetTagsBasedOnCategoryID("1"), 1));
            }
        }

        [Fact]
        public void KeepsCustomTags()
        {
            using (Databases db = new Databases())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                Assert.True(store.CreateCustomTagsTable());
                Assert.True(store.UpdateCustomTag("1", "first"));
                Assert.True(store.UpdateCustomTag("2", "second"));
                Assert.True(store.UpdateCustomTag("3", "third"));
                // Saving an existing id replaces its description instead of adding a row.
                Assert.True(store.UpdateCustomTag("1", "one"));
                // The ids to delete come as one comma list.
                Assert.True(store.DeleteCustomTag("2,3"));
                DataTable tags = store.GetAllCustomTags();
                Assert.Equal(new[] { "1" }, Column(tags, 0));
                Assert.Equal(new[] { "one" }, Column(tags, 1));
                // Making the table again succeeds and keeps its rows.
                Assert.True(store.CreateCustomTagsTable());
                Assert.Equal(new[] { "one" }, Column(store.GetAllCustomTags(), 1));
            }
        }

        [Fact]
        public void KeepsMetaDataTags()
        {
            using (Databases db = new Databases())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                // Saving fails while the file has no table.
                Assert.False(store.SaveMetaDataTags(new List<string> { "no table yet" }));
                Assert.True(store.CreateMetaTagDatabase());
                Assert.True(store.CreateMetaTagTable());
                Assert.True(store.SaveMetaDataTags(new List<string> { "old" }));
                // A save replaces the whole set, so "old" is gone.
                Assert.True(store.SaveMetaDataTags(new List<string> { "math", "grade 2" }));
                Assert.Equal(new[] { "math", "grade 2" }, Column(store.GetAllMetaDataTags(), 0));

                store.CloseConnection();
                // The helper writes resource rows through its own connection, after the store's
                // connection is closed. Only r1's "math" should come back.
                db.Run("metadatatags.db", "INSERT INTO resourcetags VALUES (@p0, 'math'), ('r2', 'art')", "r1");
                Assert.Equal(new[] { "math" }, Column(store.GetMetaDataTagsBasedOnResourceID("r1"), 0));
            }
        }

        [Fact]
        public void KeepsMruTags()
        {
            using (Databases db = new Databases())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                string file = store.GetMruDbFileName();
                Assert.True(store.CreateMruTagTable());
                // Making the MRU table also creates its file, under the name the store reports, in
                // the database directory.
                Assert.True(File.Exists(Path.Combine(db.Dir, file)));
                Assert.True(store.SaveMruTags(file, new List<string> { "a" }));
                // As with metadata tags, a save replaces the earlier set.
                Assert.True(store.SaveMruTags(file, new List<string> { "b", "c" }));
                Assert.Equal(new[] { "b", "c" }, Column(store.GetAllMruTags(file), 0));
            }
        }

        [Fact]
        public void KeepsAQuoteInsideItsLiteral()
        {
            using (Databases db = Index())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                Assert.Equal(new[] { "3" }, Column(store.GetCountryId("O'Neil"), 0));
                Assert.Equal(new[] { "Kings" }, Column(store.GetCurriculumBasedOnCountryIDAuthorityName("3", "King's"), 1));
                // The quotes in this code stay part of the compared value, so no row matches
                // rather than every row.
                Assert.Empty(store.GetCountryId("x' OR '1'='1").Rows);

                Assert.True(store.CreateCustomTagsTable());
                Assert.True(store.UpdateCustomTag("5", "O'Neil"));
                Assert.Equal(new[] { "O'Neil" }, Column(store.GetAllCustomTags(), 1));
                Assert.True(store.CreateMetaTagTable());
                Assert.True(store.SaveMetaDataTags(new List<string> { "it's" }));
                Assert.Equal(new[] { "it's" }, Column(store.GetAllMetaDataTags(), 0));
            }
        }

        [Fact]
        public void GivesNullForAFailedQueryAndFalseForAFailedStatement()
        {
            using (Databases db = new Databases())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                // The empty directory has no tables, so queries give null and statements give
                // false until a table is made.
                Assert.Null(store.GetAllCountries());
                Assert.Null(store.GetAllCustomTags());
                Assert.False(store.UpdateCustomTag("1", "no table yet"));
                Assert.False(store.DeleteCustomTag("1"));
                Assert.True(store.CreateCustomTagsTable());
                Assert.False(store.UpdateCustomTag("not a number", "bad id"));
                Assert.Empty(store.GetAllCustomTags().Rows);
            }
        }

        [Fact]
        public void SubstitutesValuesInTheirOrder()
        {
            using (Databases db = Index())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                // Country 2 with name Ontario must give Ontario County. Swapping the two values
                // would find no match.
                Assert.Equal(new[] { "Ontario County" }, Column(store.GetCurriculumBasedOnCountryIDAuthorityName("2", "Ontario"), 1));
            }
            using (Databases db = Curriculum())
            {
                ResponseDataStoreDotNet store = new ResponseDataStoreDotNet(db.Dir);
                // Upper bound 3 and lower bound 2 with subjects 1 and 3 give A2 (grade 2) and M3
                // (grade 3).
                Assert.Equal(new[] { "A2", "M3" }, Column(store.GetStandardsOnSubjects("on.db", "3", "2", "1,3"), 3));
                // Upper bound 1 below lower bound 3 gives an empty range.
                Assert.Empty(store.GetStandardsOnSubjects("on.db", "1", "3", "1,3").Rows);
            }
        }
    }
}
