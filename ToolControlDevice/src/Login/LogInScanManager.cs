/*
 * Sets up the input listeners that feed user scans into the event manager, and disposes all of
 * them together. An RFID badge reader is created unless the card scanner config is SdkDisabled. A
 * keyboard listener is always created, and a Zebra scanner is added only when its constructor does
 * not throw.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
	public class LogInScanManager : IDisposable
	{
		readonly List<IDisposable> mListenerList;

		public LogInScanManager(IDisplayManagerInfo info, WcfDeviceParameters deviceParameters, LogInScanRouteRequest initialBlockingRequest = null)
		{
			Common.Log.Write("Creating LogInScanManager");
			mListenerList = new List<IDisposable>();
			// A missing parameter chain counts as not SdkDisabled, so the RFID reader is added by
			// default.
			if (deviceParameters?.ServiceParameters?.CardScannerConfig != ToolControlSystem.Enums.CardScannerConfig.SdkDisabled)
				mListenerList.Add(new RFIDeasBadgeScanner(info.EventManager));

			mListenerList.Add(new KeyboardListener(info.EventManager));
			// A Zebra constructor failure is only logged, so login still works with the listeners
			// already in the list.
			try
			{
				mListenerList.Add(new Zebra(info.EventManager));
			}
			catch (Exception e)
			{
				Common.Log.Write("Zebra scanner failed: " + e.Message);
				// ignore
			}
		}


		public void Dispose()
		{
			// Each listener is disposed in its own try block, so one that throws does not stop the
			// rest from being released.
			foreach (var listener in mListenerList)
			{
				try
				{
					listener.Dispose();
				}
				catch (Exception e)
				{
					Common.Log.Write(e);
					//ignore
				}
			}
		}
	}
}
