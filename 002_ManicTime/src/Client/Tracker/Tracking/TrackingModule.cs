using Autofac;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using Oblatix.ManicTime.Shared.DataExport.File;
using Oblatix.ManicTime.Shared.ImageServiceProvider;
using Oblatix.ManicTime.Shared.ImageServiceProvider.ImageSharp;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace ManicTime.Client.Tracker.Tracking;

/// <summary>The tracker, its database and readers, off the record, and export.</summary>
public class TrackingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One shared instance, so the group-id cache is shared. It also serves the timeline and
        // report interfaces it implements.
        builder.RegisterType<TrackingDatabase>().AsSelf().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<ActivityTracker>().SingleInstance();
        builder.RegisterType<OffTheRecordStateUpdater>().SingleInstance();
        builder.RegisterType<ManualOffTheRecordSchedule>().SingleInstance();
        builder.RegisterType<TimeLimitedOffTheRecordSchedule>().SingleInstance();
        builder.RegisterType<FileDataExportService>().SingleInstance();
        builder.RegisterType<ImageSharpImageServiceProvider>().As<IImageServiceProvider>().SingleInstance();
        // Not a single instance: each resolve returns SettingsTimeProvider.Current at that moment.
        builder.Register(_ => SettingsTimeProvider.Current).As<TimeProvider>();
    }
}
