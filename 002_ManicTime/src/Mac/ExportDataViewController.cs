/*
 * A macOS window controller that exports one timeline's activities for a chosen date range to a
 * CSV file. AwakeFromNib sets both date pickers to today and tears down the window and the
 * controller when the window closes. OnExport opens a save sheet. Its completion callback maps the
 * dropdown choice to a timeline type, loads that timeline and its activities, and writes a header
 * plus one line per activity. On failure it logs the error, deletes any partly written file and
 * shows a message box; on success it closes the window.
 */
using AppKit;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DataExport;
using Oblatix.ManicTime.Shared.DataExport.File;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Timelines;
using Foundation;
using ManicTime.Client.DataExport;
using ObjCRuntime;
using Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ManicTime.Mac;
using Oblatix.ManicTime.Shared.TimeProviders;

[Register ("ExportDataViewController")]
public partial class ExportDataViewController : NSWindowController
{
	private ActivityReader _activityReader;
	/// <summary>
	/// A new source is created for each export. Its token only cancels loading the timelines and
	/// activities, because the file writes pass CancellationToken.None.
	/// </summary>
	private CancellationTokenSource? _cancellationTokenSource;
	private ITimelineService _timelineService;
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly FileDataExportService _fileDataExportService;
	private readonly TimeProvider _timeProvider;

	public ExportDataViewController(nint handle) : base(handle)
	{
	}

	[Export ("initWithCoder:")]
	public ExportDataViewController (NSCoder coder) : base (coder)
	{
	}

	public ExportDataViewController (
		ActivityReader activityReader, 
		ITimelineService timelineService,
		GlobalAppSettings globalAppSettings,
		FileDataExportService fileDataExportService,
		TimeProvider timeProvider) : base ("ExportDataView")
	{
		_timelineService = timelineService;
		_globalAppSettings = globalAppSettings;
		_fileDataExportService = fileDataExportService;
		_timeProvider = timeProvider;
		_activityReader = activityReader;
	}

	public new ExportDataView Window 
	{
		get { return (ExportDataView) base.Window; }
	}

	public override void AwakeFromNib ()
	{
		base.AwakeFromNib ();
		
		var currentDate = _timeProvider.GetLocalDateTimeToday ();

		// Both pickers use the same UTC zone, so the date shown and the value read back through
		// ToDateTime agree.
		FromDate.TimeZone =NSTimeZone.FromName ("UTC");
		ToDate.TimeZone = NSTimeZone.FromName ("UTC");
		
		FromDate.DateValue = currentDate.ToNSDate ();
		ToDate.DateValue = currentDate.ToNSDate ();

		// Closing the window hides it and disposes both the window and this controller, so the
		// controller cannot be reused after closing.
		Window.WillClose += (sender, e) =>
		{
			Window.OrderOut (this);
			Window.Dispose ();
			base.Dispose ();
		};
	}
	
	[Action ("OnCancel:")]
	private void OnCancel (NSObject sender)
	{
		Window.Close ();
	}

	[Action ("OnExport:")]
	private void OnExport (NSObject sender)
	{
		var dlg = NSSavePanel.SavePanel;
		dlg.Title = "Save CSV File";
		dlg.NameFieldStringValue = "ManicTimeData_" + _timeProvider.GetLocalDateTimeToday().ToString("yyyy-MM-dd") + ".csv";

		dlg.BeginSheet(Window, async result =>
		{
			// 1 is the save panel's OK response; cancelling returns without writing anything.
			if (result != 1)
			{
				return;
			}

			string? filePath = null;

			try
			{
				var timelineTypeName = GetTimelineTypeName();

				var fromDate = FromDate.DateValue.ToDateTime().Date;
				// The end date is exclusive. Picking the same day in both pickers gives that day's
				// midnight to the next midnight, which is one full day.
				var toDate = ToDate.DateValue.ToDateTime().Date.AddDays(1);

				_cancellationTokenSource = new CancellationTokenSource();

				// The first timeline whose schema type name matches is used. If none matches, the
				// exception sends control to the catch block, which shows the message.
				var timeline = (await _timelineService.GetTimelinesAsync (_cancellationTokenSource.Token))
					.FirstOrDefault (t => t.Schema.Type.Name == timelineTypeName) ?? 
					throw new InvalidOperationException($"The {timelineTypeName} timeline does not exist.");

				var activityReaderResult = await _activityReader.GetActivitiesAsync(timeline, fromDate, toDate, _cancellationTokenSource.Token);

				using (IFileDataExporter writer = 
					await _fileDataExportService.OpenAsync(dlg.Url.AbsoluteUrl.Path, ExportType.Csv, _globalAppSettings.GetSnapshot().GetExportSettings(), CancellationToken.None))
				{
					// The path is recorded only after the file has opened, so a failure before
					// this point deletes nothing.
					filePath = dlg.Url.AbsoluteUrl.Path;

					await writer.WriteLineAsync(ActivityReaderResultExport.CreateExportHeader(), CancellationToken.None);

					IEnumerable<ActivityReportActivity> activityReportActivities = activityReaderResult.Activities.Select(a => a.Value);

					foreach (var activity in activityReportActivities)
					{
						// For the Tags timeline the group name is looked up in GroupLists by
						// GroupListId; every other timeline looks it up in Groups by GroupId.
						string groupName = timelineTypeName == "ManicTime/Tags" ? activityReaderResult.GroupLists
								.FirstOrDefault(a => activity.GroupListId == a.Value.GroupListId).Value.Name :
							activityReaderResult.Groups
								.FirstOrDefault(a => activity.GroupId == a.Value.GroupId).Value.Name;

						await writer.WriteLineAsync(ActivityReaderResultExport.CreateExportLine(activity, groupName), CancellationToken.None);
					}
				}

				// The path is cleared once the writer is disposed, so an error while closing the
				// window cannot delete the finished file.
				filePath = null;

				Window.Close ();
			}
			catch(Exception ex) 
			{
				ApplicationLog.WriteError(nameof(ExportDataViewController), ex);

				if (filePath != null)
				{
					// A failed delete is only logged, so the user still sees the original error.
					try
					{
						System.IO.File.Delete(filePath);
					}
					catch (Exception ex1)
					{
						ApplicationLog.WriteError(nameof(ExportDataViewController), ex1);
					}
				}

				WindowHelper.ShowMessageBox ("Export failed", ex.GetBaseException().Message);	
			}
		});
	}

	/// <summary>
	/// Any dropdown title other than Applications, Documents or Computer usage falls back to
	/// ManicTime/Tags.
	/// </summary>
	private string? GetTimelineTypeName()
	{
		string timelineTypeName = "ManicTime/Tags";

		if (TimelinesDropdown.SelectedItem.Title == "Applications")
		{
			timelineTypeName = "ManicTime/Applications";
		}

		if (TimelinesDropdown.SelectedItem.Title == "Documents")
		{
			timelineTypeName = "ManicTime/Documents";
		}

		if (TimelinesDropdown.SelectedItem.Title == "Computer usage")
		{
			timelineTypeName = "ManicTime/ComputerUsage";
		}

		return timelineTypeName;
	}
}
