using ManicTime.Client.DataExport;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace ManicTime.Client.Tracker.Tracking;

/// <summary>The tracker's SQLite database in the data folder: timelines, their groups and activities.</summary>
public class TrackingDatabase(GlobalAppSettings appSettings) : ITimelineService, IActivityReportDatabase, IEntityReportDatabase
{
    /// <summary>
    /// One file per data folder; FilePath puts it in the data folder named by the current settings.
    /// </summary>
    public const string FileName = "ManicTime.db";
    /// <summary>
    /// Stored times carry milliseconds and their UTC offset, so an activity keeps the local clock
    /// time it was recorded in.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";
    /// <summary>
    /// Range bounds carry no offset. Times are compared as text, so a range selects by the stored
    /// local clock time, not by instant.
    /// </summary>
    private const string RangeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";
    private const string TimelineOf = "(SELECT TimelineId FROM Timeline WHERE SchemaName = @schema)";
    /// <summary>
    /// Group ids per (schema name, key), filled on first lookup and guarded by locking the
    /// dictionary itself.
    /// </summary>
    private readonly Dictionary<(string, string), long> _groupIds = new();

    public static readonly TimelineSchema[] Schemas =
        [ChangeLogSchemas.Application, ChangeLogSchemas.Document, ChangeLogSchemas.ComputerUsage, ChangeLogSchemas.Tag];

    /// <summary>
    /// Read from the current snapshot on each use, so a changed data folder points later calls at
    /// another file.
    /// </summary>
    public string FilePath => Path.Combine(appSettings.GetSnapshot().DataDir(), FileName);

    public IEntityReportDatabase EntityReportDatabase => this;

    /// <summary>Creates the database (schema and the four timelines) when missing.</summary>
    public void Open()
    {
        // Every schema statement is IF NOT EXISTS, so this runs safely on each open.
        Execute(TrackingSchema.Sql);
        // SchemaName is unique, so the generated publish key is stored only the first time; later
        // opens keep the stored key.
        foreach (var schema in Schemas)
            Execute("INSERT OR IGNORE INTO Timeline (SchemaName, PublishKey) VALUES (@schema, @key)",
                ("@schema", schema.Type.Name), ("@key", Guid.NewGuid().ToString("N")));
    }

    /// <summary>
    /// Returns the group's id, creating the group when missing. values is called only on creation,
    /// so icons are built once per group.
    /// </summary>
    public long GetGroupId(string schema, string key, string name, Func<(int? Color, byte[] Icon16, byte[] Icon32)> values)
    {
        // The lock makes lookup-then-insert one step for concurrent callers.
        lock (_groupIds)
        {
            if (_groupIds.TryGetValue((schema, key), out var id))
                return id;
            var found = Query($"SELECT GroupId FROM \"Group\" WHERE TimelineId = {TimelineOf} AND Key = @key", r => r.GetInt64(0),
                ("@schema", schema), ("@key", key));
            if (found.Count == 0)
            {
                var (color, icon16, icon32) = values();
                found = Query($"INSERT INTO \"Group\" (TimelineId, Key, Name, Color, Icon16, Icon32) VALUES ({TimelineOf}, @key, @name, @color, @icon16, @icon32) RETURNING GroupId",
                    r => r.GetInt64(0), ("@schema", schema), ("@key", key), ("@name", name), ("@color", color), ("@icon16", icon16), ("@icon32", icon32));
            }
            // Either query yields exactly one row here, since the insert returns its new id.
            return _groupIds[(schema, key)] = found[0];
        }
    }

    /// <summary>
    /// A new activity ends where it starts; SetEndTime moves the end as tracking goes on.
    /// </summary>
    public long StartActivity(string schema, long groupId, string name, DateTimeOffset time, DocumentInfo? document, string? status) =>
        Query($"INSERT INTO Activity (TimelineId, Name, StartTime, EndTime, GroupId, Document, DocumentType, DocumentGroup, Status) VALUES ({TimelineOf}, @name, @time, @time, @group, @document, @type, @documentGroup, @status) RETURNING ActivityId",
            r => r.GetInt64(0), ("@schema", schema), ("@name", name), ("@time", time.ToString(TimeFormat)), ("@group", groupId),
            ("@document", document?.Document), ("@type", document?.DocumentType), ("@documentGroup", document?.DocumentGroup), ("@status", status))[0];

    public void SetEndTime(long activityId, DateTimeOffset time) =>
        Execute("UPDATE Activity SET EndTime = @time WHERE ActivityId = @id", ("@time", time.ToString(TimeFormat)), ("@id", activityId));

    /// <summary>
    /// A schema name not among Schemas still yields a timeline, with a schema built from that name.
    /// </summary>
    public Task<IReadOnlyList<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken) =>
        Read<Timeline>("SELECT SchemaName, PublishKey FROM Timeline",
            r => new Timeline { Schema = Schemas.FirstOrDefault(s => s.Type.Name == r.GetString(0)) ?? new TimelineSchema(r.GetString(0)), PublishKey = r.GetString(1) });

    public async Task<IReadOnlyDictionary<string, IReadOnlyList<ActivityReportActivity>>> GetActivitiesAsync(
        IReadOnlyCollection<string> publishKeys, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken)
    {
        // Keys travel as one JSON array parameter, and an empty collection matches nothing. Rows
        // are activities overlapping the range.
        var rows = await Read("""
            SELECT t.PublishKey, a.ActivityId, a.Name, a.StartTime, a.EndTime, a.GroupId, a.GroupListId
            FROM Activity a JOIN Timeline t USING (TimelineId)
            WHERE t.PublishKey IN (SELECT value FROM json_each(@keys)) AND a.StartTime < @to AND a.EndTime > @from
            ORDER BY a.StartTime
            """,
            r => (Key: r.GetString(0), Activity: new ActivityReportActivity
            {
                ActivityId = r.GetInt32(1), Name = r.GetString(2),
                StartTime = DateTimeOffset.Parse(r.GetString(3)), EndTime = DateTimeOffset.Parse(r.GetString(4)),
                GroupId = r.IsDBNull(5) ? null : r.GetInt32(5), GroupListId = r.IsDBNull(6) ? null : r.GetInt32(6),
            }),
            ("@keys", JsonConvert.SerializeObject(publishKeys)), ("@from", fromTime.ToString(RangeFormat)), ("@to", toTime.ToString(RangeFormat))).ConfigureAwait(false);
        // GroupBy keeps the StartTime order within each key; keys with no activities are absent
        // from the result.
        return rows.GroupBy(r => r.Key).ToDictionary(g => g.Key, g => (IReadOnlyList<ActivityReportActivity>)g.Select(r => r.Activity).ToList());
    }

    public Task<IReadOnlyList<ReportGroupList>> GetGroupListsAsync(string publishKey, int[] groupListIds, CancellationToken cancellationToken) =>
        Read("""
            SELECT l.GroupListId, l.Name, (SELECT json_group_array(g.GroupId) FROM GroupListGroup g WHERE g.GroupListId = l.GroupListId)
            FROM GroupList l JOIN Timeline t USING (TimelineId)
            WHERE t.PublishKey = @key AND l.GroupListId IN (SELECT value FROM json_each(@ids))
            """,
            r => new ReportGroupList { GroupListId = r.GetInt32(0), Name = r.GetString(1), GroupIds = JsonConvert.DeserializeObject<int[]>(r.GetString(2)) },
            ("@key", publishKey), ("@ids", JsonConvert.SerializeObject(groupListIds)));

    public async IAsyncEnumerable<ReportGroup> GetGroupsAsync(GetGroupsQuery query, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // All rows are read before the first group is yielded.
        var groups = await Read("""
            SELECT g.GroupId, g.Name, g.FolderId FROM "Group" g JOIN Timeline t USING (TimelineId)
            WHERE t.PublishKey = @key AND g.GroupId IN (SELECT value FROM json_each(@ids))
            """,
            r => new ReportGroup { GroupId = r.GetInt32(0), Name = r.GetString(1), FolderId = r.IsDBNull(2) ? null : r.GetInt32(2) },
            ("@key", query.PublishKey), ("@ids", JsonConvert.SerializeObject(query.GroupIds))).ConfigureAwait(false);
        foreach (var group in groups)
            yield return group;
    }

    public Task<IReadOnlyList<ReportFolder>> GetFoldersAsync(string publishKey, int[] folderIds, CancellationToken cancellationToken) =>
        Read("""
            SELECT f.FolderId FROM Folder f JOIN Timeline t USING (TimelineId)
            WHERE t.PublishKey = @key AND f.FolderId IN (SELECT value FROM json_each(@ids))
            """,
            r => new ReportFolder { FolderId = r.GetInt32(0) }, ("@key", publishKey), ("@ids", JsonConvert.SerializeObject(folderIds)));

    /// <summary>Reads nothing (and creates no file) before the tracker has made the database.</summary>
    private Task<IReadOnlyList<T>> Read<T>(string sql, Func<SqliteDataReader, T> read, params (string, object)[] args) =>
        Task.FromResult<IReadOnlyList<T>>(File.Exists(FilePath) ? Query(sql, read, args) : []);

    /// <summary>
    /// No reader means ExecuteNonQuery; the empty list is discarded.
    /// </summary>
    private void Execute(string sql, params (string, object)[] args) => Query<int>(sql, null, args);

    /// <summary>
    /// Each call opens and disposes its own connection, so nothing is held between calls.
    /// </summary>
    private List<T> Query<T>(string sql, Func<SqliteDataReader, T>? read, params (string Name, object Value)[] args)
    {
        // SQLite creates the file but not its folder.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath }.ToString());
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in args)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        var result = new List<T>();
        if (read == null)
        {
            command.ExecuteNonQuery();
            return result;
        }
        using var reader = command.ExecuteReader();
        while (reader.Read())
            result.Add(read(reader));
        return result;
    }
}
