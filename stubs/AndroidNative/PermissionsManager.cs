// Stand-in for the native plug-in's runtime permissions (PermissionsManager with
// AN_ManifestPermission, AN_ManifestPermissionMethods and AN_GrantPermissionsResult). A permission
// counts as granted once it has been requested: RequestPermissions grants every one asked for, on
// the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PermissionsManager : SA_Singleton<PermissionsManager>
{
	public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted;

	private static readonly List<AN_ManifestPermission> granted = new List<AN_ManifestPermission>();

	public static bool IsPermissionGranted(AN_ManifestPermission permission)
	{
		return granted.Contains(permission);
	}

	public void RequestPermissions(params AN_ManifestPermission[] permissions)
	{
		StandInPlugin.NextFrame(this, delegate
		{
			Dictionary<AN_ManifestPermission, AN_PermissionState> states = new Dictionary<AN_ManifestPermission, AN_PermissionState>();
			foreach (AN_ManifestPermission permission in permissions)
			{
				if (!granted.Contains(permission))
				{
					granted.Add(permission);
				}
				// Every permission asked for is reported granted here, unlike Android, where the
				// user may deny a runtime permission.
				states[permission] = AN_PermissionState.PERMISSION_GRANTED;
				Debug.Log("Permission granted: " + permission.GetFullName());
			}
			if (ActionPermissionsRequestCompleted != null)
			{
				ActionPermissionsRequestCompleted(new AN_GrantPermissionsResult(states));
			}
		});
	}
}

public enum AN_ManifestPermission
{
	READ_CONTACTS
}

public static class AN_ManifestPermissionMethods
{
	public static string GetFullName(this AN_ManifestPermission permission)
	{
		return "android.permission." + permission;
	}
}

public class AN_GrantPermissionsResult
{
	public Dictionary<AN_ManifestPermission, AN_PermissionState> RequestedPermissionsState { get; private set; }

	public AN_GrantPermissionsResult(Dictionary<AN_ManifestPermission, AN_PermissionState> requestedPermissionsState)
	{
		RequestedPermissionsState = requestedPermissionsState;
	}
}
