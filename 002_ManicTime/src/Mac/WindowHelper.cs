/*
 * Window and alert helpers for AppKit. OpenTopWindowInOrder queues windows so each opens only when
 * the previously queued one starts closing, keeping the latest in the static _lastController and
 * clearing it when that window closes. OpenTopWindow raises a window to floating level, activates
 * the app and centers the window. The confirm boxes show a sheet and report the pressed button as
 * a zero-based index.
 */
using System;
using AppKit;
using Oblatix.ManicTime.Shared.Helpers;
using Foundation;

namespace ManicTime.Mac
{
    public class WindowHelper
    {
        private static NSWindowController _lastController;

        public static void OpenTopWindowInOrder(NSWindowController controller, NSObject sender = null)
        {
            if (_lastController == null) 
            {            
                OpenTopWindow(controller, sender);
                controller.Window.WillClose += (a, b) =>
                {
                    // The field is cleared only when no later window has been queued after this
                    // one, so the chain stays intact.
                    if (_lastController == controller)
                    {
                        _lastController = null;
                    }
                };
            }
            else
            {
                // The new window waits on the last queued window's close, so a third call chains
                // behind the second.
                _lastController.Window.WillClose += (a, b) =>
                {
                    WindowHelper.OpenTopWindow(controller);
                    controller.Window.WillClose += (c, d) =>
                    {
                        if (_lastController == controller)
                        {
                            _lastController = null;
                        }
                    };
                };
            }

            _lastController = controller;
        }

        public static void OpenTopWindow(NSWindowController controller, NSObject sender = null)
        {
            controller.Window.Level = NSWindowLevel.Floating;
            
            // Passing true brings this app forward even when another app is frontmost.
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);

            // Without a sender, the shared application is passed as the sender.
            controller.Window.MakeKeyAndOrderFront(sender ?? NSObject.FromObject(NSApplication.SharedApplication));
            controller.Window.OrderFrontRegardless();
            controller.Window.Center();
        }

        public static void ShowMessageBox(string title, string message)
        {
            var alert = new NSAlert();
            alert.MessageText = title;
            alert.InformativeText = message;

            alert.RunModal();
        }

        public static void ShowConfirmBox(NSWindow ownerWindow, string title, string message, Action onOk)
        {
            ShowConfirmBox(ownerWindow, title, message, (result) =>
            {
                // 0 is the first button, "Ok".
                if (result == 0)
                {
                    onOk();
                }
            }, "Ok", "Cancel");
        }

        public static void ShowConfirmBox(NSWindow ownerWindow, string title, string message, Action<int> onResult, params string[] buttons)
        {
            var alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Informational;
            alert.InformativeText = message;
            alert.MessageText = title;

            buttons.Each(x => alert.AddButton(x));

            alert.BeginSheetForResponse(ownerWindow, (result) =>
            {
                // Subtracting the first-button code turns AppKit's return value into a zero-based
                // index: the first added button gives 0 and the second gives 1.
                onResult((int)result - (int)NSAlertButtonReturn.First);
            });
        }
    }
}
