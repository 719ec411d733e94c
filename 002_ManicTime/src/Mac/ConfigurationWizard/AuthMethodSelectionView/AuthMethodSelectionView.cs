/*
 * Defines an empty wizard view for choosing a sign-in method; its native-handle constructor and
 * its nib-decoding constructor both call an `Initialize` hook that has no body.
 */
using System;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.AuthMethodSelectionView;

namespace ManicTime.Mac.ConfigurationWizard.AuthMethodSelectionView
{
    [Register("AuthMethodSelectionView")]
    public  class AuthMethodSelectionView : NSView, IConfigurationWizardView
    {
        public AuthMethodSelectionView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AuthMethodSelectionView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
    }
}
