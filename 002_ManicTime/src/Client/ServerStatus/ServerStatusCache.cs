using ManicTime.Client.Web.Localization;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace ManicTime.Client.ServerStatus;

/// <summary>The state of the last data sync (timelines that live on this device) and tag sync (timelines that live on the server).</summary>
public class ServerStatusCache
{
    private class Sync
    {
        public bool InProgress;
        public DateTimeOffset? SentAt;
        public Exception Error;
    }

    private readonly Sync _data = new(), _tags = new();

    public void SetInProgress()
    {
        lock (_data) _data.InProgress = _tags.InProgress = true;
    }

    /// <summary>Ends a sync: on success its time is kept and the last error cleared; on failure the error is kept.</summary>
    public void SetDone(bool tags, Exception error)
    {
        lock (_data)
        {
            var sync = tags ? _tags : _data;
            sync.InProgress = false;
            sync.Error = error;
            if (error == null) sync.SentAt = SettingsTimeProvider.Current.GetUtcNow();
        }
    }

    public ServerStatusViewItem GetServerStatusViewItem(HardcodedWebClientTranslation translation)
    {
        var now = SettingsTimeProvider.Current.GetUtcNow();
        lock (_data)
            return new ServerStatusViewItem
            {
                DataSync = new SyncStatusViewItem { InProgress = _data.InProgress, Error = _data.Error, SentAgoText = translation.DataSentAgo(_data.SentAt, now) },
                TagSync = new SyncStatusViewItem { InProgress = _tags.InProgress, Error = _tags.Error, SentAgoText = translation.TagsSyncedAgo(_tags.SentAt, now) },
            };
    }
}
