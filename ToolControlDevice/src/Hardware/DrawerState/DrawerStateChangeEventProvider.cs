/*
 * Keeps the latest drawer state from BoxStatus messages: each payload is decoded, logged, stored
 * in DrawerStateStatus and raised through DrawerStateChangedEvent.
 */
using System;
using Common;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.DrawerState
{
	public class DrawerStateChangeEventProvider : IDrawerStateChangeEventProvider
	{
		public DrawerStateChangeData DrawerStateStatus { get; private set; }
		public event Action<DrawerStateChangeData> DrawerStateChangedEvent;

		public DrawerStateChangeEventProvider()
		{
			// Starts with a closed state for drawer 0, so DrawerStateStatus is never null, even
			// before the first message.
			DrawerStateStatus = new DrawerStateChangeData();
		}

		public void ProcessBoxStatusCommand(byte[] payload)
		{
			var drawerState = new DrawerStateChangeData(payload);

			Log.Write(drawerState.LogInfo());

			DrawerStateStatus = drawerState;
			DrawerStateChangedEvent?.Invoke(drawerState);
		}
	}
}
