using Foundation;

namespace ManicTime.Mac
{
	partial class ExportDataViewController
	{
		[Outlet]
		AppKit.NSDatePicker FromDate { get; set; }

		[Outlet]
		AppKit.NSPopUpButton TimelinesDropdown { get; set; }

		[Outlet]
		AppKit.NSDatePicker ToDate { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (FromDate != null) {
				FromDate.Dispose ();
				FromDate = null;
			}

			if (ToDate != null) {
				ToDate.Dispose ();
				ToDate = null;
			}

			if (TimelinesDropdown != null) {
				TimelinesDropdown.Dispose ();
				TimelinesDropdown = null;
			}
		}
	}
}
