// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using System;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard
{
	[Register ("ConfigurationWizardShellView")]
	public class ConfigurationWizardShellView : global::AppKit.NSWindow
	{ // Constructors for classes derived from NSObject require this

		public ConfigurationWizardShellView (NativeHandle handle) : base (handle) {} // for subclasses and instantiation

		[Export ("initWithCoder:")]
		public ConfigurationWizardShellView (Foundation.NSCoder coder) : base (coder) {} // for nib serialization

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		[Action ("onClick:")]
		private void onClick (Foundation.NSObject sender)
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}

	} /* class ConfigurationWizardShellView */
}
