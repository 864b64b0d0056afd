using System.Runtime.InteropServices;

/// <summary>
/// The module's SQL templates, each a native, zero-terminated wide string that its caller reads
/// with new string(Module1.Name). "%s" marks where the caller puts a value; a value that the
/// caller quotes-escapes stands inside a quoted literal, a set stands as is.
/// </summary>
internal static unsafe partial class Module1
{
    // index.db
    internal static readonly char* SelectVersion = Wide("SELECT version FROM version");
    internal static readonly char* SelectCountries = Wide("SELECT id, code, name FROM countries");
    internal static readonly char* SelectCountryIdByCode = Wide("SELECT id FROM countries WHERE code = '%s'");
    internal static readonly char* SelectAuthoritiesOfCountry = Wide("SELECT id, name FROM authorities WHERE country_id = '%s'");
    internal static readonly char* SelectCurriculaOfAuthority = Wide("SELECT c.id, c.name, c.database FROM curricula c JOIN authorities a ON a.id = c.authority_id WHERE a.country_id = '%s' AND a.name = '%s'");

    // a curriculum database
    internal static readonly char* SelectGrades = Wide("SELECT id, name FROM grades");
    internal static readonly char* SelectSubjects = Wide("SELECT id, name FROM subjects");
    internal static readonly char* SelectSubjectIdsOfGrades = Wide("SELECT subject_ids FROM grades WHERE id IN (%s)");
    internal static readonly char* SelectSubjectsById = Wide("SELECT id, name FROM subjects WHERE id IN (%s)");
    internal static readonly char* SelectStandards = Wide("SELECT id, subject_id, grade_id, code, description FROM standards WHERE grade_id <= '%s' AND grade_id >= '%s' AND subject_id IN (%s)");

    // extension.db
    internal static readonly char* SelectCategories = Wide("SELECT id, name FROM categories");
    internal static readonly char* SelectTagsOfCategory = Wide("SELECT id, name FROM tags WHERE category_id = '%s'");

    // the wrapper around each create and save; Rollback ends it when a step inside fails
    internal static readonly char* BeginTransaction = Wide("BEGIN TRANSACTION");
    internal static readonly char* Commit = Wide("COMMIT");
    internal static readonly char* Rollback = Wide("ROLLBACK");

    // customtags.db; AutoVacuumFull must run before a file's first table is made
    internal static readonly char* AutoVacuumFull = Wide("PRAGMA auto_vacuum = FULL");
    internal static readonly char* CreateCustomTagsTable = Wide("CREATE TABLE IF NOT EXISTS customtags (id INTEGER PRIMARY KEY, description TEXT NOT NULL)");
    internal static readonly char* InsertOrReplaceCustomTag = Wide("INSERT OR REPLACE INTO customtags (description, id) VALUES ('%s', '%s')");
    internal static readonly char* DeleteCustomTags = Wide("DELETE FROM customtags WHERE id IN (%s)");
    internal static readonly char* SelectCustomTags = Wide("SELECT id, description FROM customtags");

    // the metadata-tag and MRU tag stores
    internal static readonly char* MetaDataTagsFile = Wide("metadatatags.db");
    internal static readonly char* MruTagsFile = Wide("mrutags.db");
    internal static readonly char* CreateTagsTable = Wide("CREATE TABLE IF NOT EXISTS tags (tag TEXT NOT NULL)");
    internal static readonly char* DeleteTags = Wide("DELETE FROM tags");
    internal static readonly char* InsertTag = Wide("INSERT INTO tags (tag) VALUES ('%s')");
    internal static readonly char* SelectTags = Wide("SELECT tag FROM tags");
    internal static readonly char* SelectTagsOfResource = Wide("SELECT tag FROM resourcetags WHERE resource_id = '%s'");
    internal static readonly char* CreateResourceTagsTable = Wide("CREATE TABLE IF NOT EXISTS resourcetags (resource_id TEXT NOT NULL, tag TEXT NOT NULL)");
    internal static readonly char* CreateResourceTagsIndex = Wide("CREATE INDEX IF NOT EXISTS {0} ON resourcetags (resource_id)");
    internal static readonly char* ResourceTagsIndexName = Wide("resourcetags_resource_id");

    /// <summary>
    /// Copies the text to unmanaged memory with a closing zero. It lives as long as the process,
    /// as a native string literal does.
    /// </summary>
    private static char* Wide(string text)
    {
        return (char*)Marshal.StringToHGlobalUni(text);
    }
}
