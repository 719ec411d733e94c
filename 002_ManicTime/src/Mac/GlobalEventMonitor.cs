/*
 * Wraps an AppKit global event monitor: the constructor stores a mask and handler, Start registers
 * them with NSEvent, and Stop removes any registration, so repeated Stop calls do nothing.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac
{
	public class GlobalEventMonitor
	{
		NSObject _monitor;
		NSEventMask _mask;
		GlobalEventHandler _handler;
    
		public GlobalEventMonitor(NSEventMask mask, GlobalEventHandler handler)
		{
			_mask = mask;
			_handler = handler;
		}

		public void Start()
		{
			_monitor = NSEvent.AddGlobalMonitorForEventsMatchingMask(_mask, _handler);
		}
    
		public void Stop ()
		{
			if (_monitor != null) 
			{
				NSEvent.RemoveMonitor (_monitor);
				_monitor = null;
			}
		}
	}
}
