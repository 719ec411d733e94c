/*
 * Drives the status-bar menu popover. Initialize must run once, with the menu button and
 * controller, before any click arrives; it wires a local mouse monitor, a global monitor and the
 * controller's close callback. Clicks in the button's window toggle the popover, and while it is
 * open the global monitor closes it on a mouse-down in another app. The button's Highlighted flag
 * is the shared state that records whether the popover is open.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac
{
    class MainMenuPopupService 
    {
        private static NSPopover _popover;
        private static GlobalEventMonitor _globalMouseDownEventMonitor;
        private static NSStatusBarButton _menuButton;
        
        public static void Initialize(NSStatusBarButton menuButton, MainMenuPopupController mainMenuPopupController)
        {
            if (_menuButton != null)
            {
                // A second call throws, since the static fields would be replaced and another
                // local monitor added.
                throw new Exception("MainMenuPopupService already initialized");
            }

            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown, OnApplicationMouseButtonDown);

            _globalMouseDownEventMonitor = new GlobalEventMonitor(NSEventMask.LeftMouseDown | NSEventMask.RightMouseDown, OnGlobalMouseButtonDown);

            mainMenuPopupController.Initialize(ClosePopupWindow);
            
            _popover = new NSPopover
            {
                ContentViewController = mainMenuPopupController
            };

            _menuButton = menuButton;
        }
        
        private static void ClosePopupWindow(NSObject sender)
        {
            if (_menuButton.Highlighted) 
            {
                ClosePopup(sender);
                _menuButton.Highlighted = false;
            }

            // The global monitor is stopped even when the popover was already closed.
            _globalMouseDownEventMonitor.Stop();
        }
        
        private static void OnGlobalMouseButtonDown(NSEvent sender)
        {
            ClosePopupWindow(sender);
        }

        private static NSEvent OnApplicationMouseButtonDown(NSEvent sender)
        {
            // Command-clicks and clicks outside the button's window pass through unchanged; a
            // plain click toggles and returns null so AppKit does not deliver it further.
            if (sender.Window == _menuButton.Window && !sender.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
 
            {
                TogglePopover(_menuButton);
                return null;
            }
            return sender;
        }
        
        [Export("togglePopover:")]
        private static void TogglePopover(NSObject sender)
        {
            if (_menuButton.Highlighted) 
            {
                ClosePopup(sender);
                _menuButton.Highlighted = false;
                _globalMouseDownEventMonitor.Stop();
            } 
            else 
            {
                OpenPopup();
                _menuButton.Highlighted = true;
                _globalMouseDownEventMonitor.Start();
            }
        }
        
        private static void OpenPopup() 
        {
            // The popover is anchored to the button's bounds on the MinY edge.
            _popover.Show(_menuButton.Bounds, _menuButton, NSRectEdge.MinYEdge);
        }

        private static void ClosePopup(NSObject sender) 
        {
            if (_popover != null) 
            {
                _popover.PerformClose(sender);
            }
        }
    }
}
