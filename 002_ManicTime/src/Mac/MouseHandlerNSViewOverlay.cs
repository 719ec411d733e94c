/*
 * Transparent overlay view that sends mouse-down events to a supplied handler. It takes its frame
 * from a parent view when constructed.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac
{
    internal class MouseHandlerNSViewOverlay : NSView
    {
        private readonly Func<NSEvent, bool> _clickHandler;

        public MouseHandlerNSViewOverlay(NSView parentView, Func<NSEvent, bool> clickHandler)
        {
            _clickHandler = clickHandler;
            // The frame is copied once, so later resizing of the parent is not followed.
            Frame = parentView.Frame;
        }

        #region News

        /// <summary>
        /// Returning true lets the first click in an inactive window reach MouseDown.
        /// </summary>
        public override bool AcceptsFirstMouse(NSEvent theEvent)
        {
            return true;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // A true result from the handler consumes the click, so the normal NSView handling is
            // skipped.
            if (_clickHandler(theEvent))
                return;

            base.MouseDown(theEvent);
        }

        #endregion
    }
}
