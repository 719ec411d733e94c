namespace ManicTime.Client.Tracker.Tracking;

/// <summary>The activity database's schema (SQLite), applied when the tracker opens it.</summary>
public static class TrackingSchema
{
    /// <summary>
    /// Every statement is IF NOT EXISTS, so running this on an existing file changes nothing, and
    /// existing tables keep their columns. "Group" is quoted because GROUP is an SQL keyword.
    /// UNIQUE (TimelineId, Key) backs the group lookup by key. Times are text, ordered as strings
    /// by the ActivityTime index.
    /// </summary>
    public const string Sql = """
        CREATE TABLE IF NOT EXISTS Timeline (
            TimelineId INTEGER PRIMARY KEY,
            SchemaName TEXT NOT NULL UNIQUE,
            PublishKey TEXT NOT NULL UNIQUE);
        CREATE TABLE IF NOT EXISTS Folder (
            FolderId INTEGER PRIMARY KEY,
            TimelineId INTEGER NOT NULL REFERENCES Timeline,
            Name TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS "Group" (
            GroupId INTEGER PRIMARY KEY,
            TimelineId INTEGER NOT NULL REFERENCES Timeline,
            Key TEXT NOT NULL,
            Name TEXT NOT NULL,
            Color INTEGER,
            Icon16 BLOB,
            Icon32 BLOB,
            FolderId INTEGER REFERENCES Folder,
            UNIQUE (TimelineId, Key));
        CREATE TABLE IF NOT EXISTS GroupList (
            GroupListId INTEGER PRIMARY KEY,
            TimelineId INTEGER NOT NULL REFERENCES Timeline,
            Name TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS GroupListGroup (
            GroupListId INTEGER NOT NULL REFERENCES GroupList,
            GroupId INTEGER NOT NULL REFERENCES "Group",
            PRIMARY KEY (GroupListId, GroupId));
        CREATE TABLE IF NOT EXISTS Activity (
            ActivityId INTEGER PRIMARY KEY,
            TimelineId INTEGER NOT NULL REFERENCES Timeline,
            Name TEXT NOT NULL,
            StartTime TEXT NOT NULL,
            EndTime TEXT NOT NULL,
            GroupId INTEGER REFERENCES "Group",
            GroupListId INTEGER REFERENCES GroupList,
            Document TEXT,
            DocumentType TEXT,
            DocumentGroup TEXT,
            Status TEXT);
        CREATE INDEX IF NOT EXISTS ActivityTime ON Activity (TimelineId, StartTime, EndTime);
        """;
}
