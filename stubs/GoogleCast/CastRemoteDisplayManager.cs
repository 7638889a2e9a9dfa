// Stand-in for Google Cast Remote Display's CastRemoteDisplayManager: the scene component that finds
// cast devices and runs the second-screen session on one of them. No network is searched here: the
// devices come from the environment variable GAME_CAST_DEVICES, written "id:name,id:name" (e.g.
// "tv1:Living Room,tv2:Kitchen"); when it is unset there are none. CastDevicesUpdatedEvent fires once,
// on the frame after Start. SelectCastDevice of a listed id starts a session on the next frame
// (RemoteDisplaySessionStartEvent); an id not listed raises RemoteDisplayErrorEvent instead.
// StopRemoteDisplaySession ends a started or starting session (RemoteDisplaySessionEndEvent).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Google.Cast.RemoteDisplay
{
	public class CastRemoteDisplayManager : MonoBehaviour
	{
		public UnityEvent<CastRemoteDisplayManager> CastDevicesUpdatedEvent = new UnityEvent<CastRemoteDisplayManager>();
		public UnityEvent<CastRemoteDisplayManager> RemoteDisplaySessionStartEvent = new UnityEvent<CastRemoteDisplayManager>();
		public UnityEvent<CastRemoteDisplayManager> RemoteDisplaySessionEndEvent = new UnityEvent<CastRemoteDisplayManager>();
		public UnityEvent<CastRemoteDisplayManager> RemoteDisplayErrorEvent = new UnityEvent<CastRemoteDisplayManager>();

		[SerializeField]
		private Camera remoteDisplayCamera;
		private Texture remoteDisplayPausedTexture;

		private List<CastDevice> castDevices;
		private CastDevice selectedDevice;
		private CastError lastError;
		private bool sessionStarting;
		private bool sessionActive;
		// Counts the select and stop requests, so a session start still waiting for its frame is
		// dropped when a later request came in between.
		private int request;

		/// <summary>
		/// The camera that renders the second screen. Without one set on the component, one is made
		/// on first use.
		/// </summary>
		public Camera RemoteDisplayCamera
		{
			get
			{
				if (remoteDisplayCamera == null)
				{
					remoteDisplayCamera = new GameObject("RemoteDisplayCamera").AddComponent<Camera>();
				}
				return remoteDisplayCamera;
			}
		}

		public Texture RemoteDisplayPausedTexture
		{
			get { return remoteDisplayPausedTexture; }
			set { remoteDisplayPausedTexture = value; }
		}

		private void Start()
		{
			StartCoroutine(ReportDevices());
		}

		private IEnumerator ReportDevices()
		{
			yield return null;
			Debug.Log("Cast: " + GetCastDevices().Count + " cast device(s) found");
			CastDevicesUpdatedEvent.Invoke(this);
		}

		public IList<CastDevice> GetCastDevices()
		{
			if (castDevices == null)
			{
				castDevices = ReadDevices(Environment.GetEnvironmentVariable("GAME_CAST_DEVICES"));
			}
			return castDevices;
		}

		public CastDevice GetSelectedCastDevice()
		{
			return selectedDevice;
		}

		public CastError GetLastError()
		{
			return lastError;
		}

		public void SelectCastDevice(string deviceId)
		{
			CastDevice device = null;
			foreach (CastDevice castDevice in GetCastDevices())
			{
				if (castDevice.DeviceId == deviceId)
				{
					device = castDevice;
				}
			}
			Debug.Log("Cast: select device '" + deviceId + "'" + (device != null ? " (" + device.DeviceName + ")" : " (not listed)"));
			request++;
			sessionStarting = true;
			StartCoroutine(StartSession(device, deviceId, request));
		}

		private IEnumerator StartSession(CastDevice device, string deviceId, int startRequest)
		{
			yield return null;
			if (startRequest != request)
			{
				yield break;
			}
			sessionStarting = false;
			if (device == null)
			{
				lastError = new CastError(CastErrorCode.FAILED_TO_START_RECEIVER, "No cast device with id '" + deviceId + "'");
				Debug.Log("Cast: error " + lastError.ErrorCode + ": " + lastError.Message);
				RemoteDisplayErrorEvent.Invoke(this);
				yield break;
			}
			if (selectedDevice != null)
			{
				selectedDevice.Status = string.Empty;
			}
			selectedDevice = device;
			selectedDevice.Status = "Casting";
			sessionActive = true;
			Debug.Log("Cast: session started on " + device.DeviceName);
			RemoteDisplaySessionStartEvent.Invoke(this);
		}

		public void StopRemoteDisplaySession()
		{
			request++;
			if (!sessionActive && !sessionStarting)
			{
				return;
			}
			sessionActive = false;
			sessionStarting = false;
			if (selectedDevice != null)
			{
				selectedDevice.Status = string.Empty;
				selectedDevice = null;
			}
			StartCoroutine(EndSession());
		}

		private IEnumerator EndSession()
		{
			yield return null;
			Debug.Log("Cast: session ended");
			RemoteDisplaySessionEndEvent.Invoke(this);
		}

		private static List<CastDevice> ReadDevices(string setting)
		{
			List<CastDevice> devices = new List<CastDevice>();
			if (string.IsNullOrEmpty(setting))
			{
				return devices;
			}
			foreach (string entry in setting.Split(','))
			{
				string item = entry.Trim();
				if (item.Length == 0)
				{
					continue;
				}
				int colon = item.IndexOf(':');
				string id = colon < 0 ? item : item.Substring(0, colon).Trim();
				string name = colon < 0 ? item : item.Substring(colon + 1).Trim();
				devices.Add(new CastDevice(id, name));
			}
			return devices;
		}
	}
}
