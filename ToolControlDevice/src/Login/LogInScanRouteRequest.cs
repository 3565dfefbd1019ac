/*
 * Asks to take over, or to give up, the routing of user scans. Equals and GetHashCode use only
 * SubscriberId, so a release request removes the earlier subscribe request from the same
 * subscriber.
 */
using System;
using ToolControlGUI.HardwareInterfaces;

namespace ToolControlDevice.Login
{
	public class LogInScanRouteRequest
	{
		public string SubscriberId { get; }
		public bool IsSubscribing { get; }
		public Action<UserScanData> Callback { get; }
		public string Description { get; }

		public LogInScanRouteRequest(bool isSubscribing, string id, string description, Action<UserScanData> callback)
		{
			IsSubscribing = isSubscribing;
			SubscriberId = id;
			Description = description;
			Callback = callback;
		}

		public override bool Equals(object obj)
		{
			return (obj is LogInScanRouteRequest model) && (model.SubscriberId == SubscriberId);
		}

		public override int GetHashCode()
		{
			return SubscriberId.GetHashCode();
		}
	}
}
