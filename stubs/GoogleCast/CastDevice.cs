// Stand-in for Google Cast Remote Display's CastDevice: one cast receiver that the manager lists.
// Its status is empty while it is idle and "Casting" while a session runs on it.
namespace Google.Cast.RemoteDisplay
{
	public class CastDevice
	{
		public string DeviceId { get; private set; }
		public string DeviceName { get; private set; }
		public string Status { get; internal set; }

		internal CastDevice(string deviceId, string deviceName)
		{
			DeviceId = deviceId;
			DeviceName = deviceName;
			Status = string.Empty;
		}
	}
}
