/*
 * Checks one Android manifest permission and, if it is not already held, shows an explanatory
 * dialog, asks the system for the permission, and reports the outcome through a callback.
 * RequestPermissionIfRequired stores the request in static fields, and every later handler reads
 * those fields. Control passes from the dialog's ActionComplete to MessageReturned, then to
 * PermissionsManager's request, then to PermissionRequestComplete, and then to PermissionSuccess
 * or PermissionError. PermissionError shows a second dialog before it reports false.
 * MessageReturned and PermissionRequestComplete unsubscribe themselves as soon as they run.
 */
using UnityEngine;

public static class RequestPermission
{
    private static AN_ManifestPermission currentPermission;
    private static DTranslation currentPermissionCopy;
    private static DTranslation currentPermissionDeniedCopy;
    private static System.Action<AN_ManifestPermission, bool> permissionGrantedCallback;

    public static void RequestPermissionIfRequired(AN_ManifestPermission permission, DTranslation needsPermissionCopy, DTranslation permissionDeniedCopy, System.Action<AN_ManifestPermission, bool> permissionGranted)
    {
        // The request is kept in static fields because the event handlers take no such arguments.
        // A second call made before the first finishes replaces these values for both.
        currentPermission = permission;
        currentPermissionCopy = needsPermissionCopy;
        currentPermissionDeniedCopy = permissionDeniedCopy;
        permissionGrantedCallback = permissionGranted;

        bool permissionAlreadyGranted = PermissionsManager.IsPermissionGranted(permission);
        // If the permission is already granted, the callback runs at once with true and no dialog
        // is shown.
        if (permissionAlreadyGranted)
        {
            if(permissionGrantedCallback != null)
            {
                permissionGrantedCallback(currentPermission, true);
            }
            return;
        }

        Debug.Log("About to show pre-permission message");

        // The copy is split at its first newline, so "Camera needed\nWe scan codes" gives the
        // dialog texts "Camera needed" and "We scan codes".
        var message = currentPermissionCopy.copy;
        var messageArr = new string[] {
            message.Substring(0, message.IndexOf('\n')),
            message.Substring(message.IndexOf('\n') + 1)
        };

        currentMessage = AndroidMessage.Create(messageArr[0], messageArr[1]);
        currentMessage.ActionComplete += MessageReturned;
    }

    static AndroidMessage currentMessage;

    static void MessageReturned(AndroidDialogResult result)
    {
        // The dialog result is ignored, so any way of closing the dialog leads on to the system
        // request.
        currentMessage.ActionComplete -= MessageReturned;
        // The handler is subscribed before the request is made, so the completion event is not
        // missed.
        PermissionsManager.ActionPermissionsRequestCompleted += PermissionRequestComplete;
        PermissionsManager.Instance.RequestPermissions(new AN_ManifestPermission[] { currentPermission });
    }

    static void PermissionRequestComplete(AN_GrantPermissionsResult result)
    {
        PermissionsManager.ActionPermissionsRequestCompleted -= PermissionRequestComplete;

		Debug.Log("permissions returned");

        foreach (var res in result.RequestedPermissionsState)
        {
            Debug.LogError("Permission: " + res.Key.GetFullName());

            // Only the entry for the stored permission decides the outcome. Other entries are only
            // logged.
            if (res.Key == currentPermission)
            {
                if (res.Value == AN_PermissionState.PERMISSION_GRANTED)
                {
                    PermissionSuccess();
                }
                else
                {
                    PermissionError();
                }
                return;
            }
        }

        // This is reached when the result has no entry for the stored permission, and that case is
        // treated as a denial.
        Debug.LogError("Permission not returned");
        PermissionError();
    }

    static void PermissionSuccess()
    {
        Debug.Log("Permission granted " + currentPermission.GetFullName());
        if (permissionGrantedCallback != null)
        {
            // The grant state is queried again here rather than passing a fixed true.
            permissionGrantedCallback(currentPermission, PermissionsManager.IsPermissionGranted(currentPermission));
        }
    }

    static void PermissionError()
    {
		Debug.LogError("Permission denied " + currentPermission.GetFullName());

        var message = currentPermissionDeniedCopy.copy;
        var messageArr = new string[] {
            message.Substring(0, message.IndexOf('\n')),
            message.Substring(message.IndexOf('\n') + 1)
        };

        var alert = AndroidMessage.Create(messageArr[0], messageArr[1]);
        // The callback runs with false only after the denial dialog completes.
        alert.ActionComplete += (result) => {
            if (permissionGrantedCallback != null)
            {
                permissionGrantedCallback(currentPermission, false);
            }
        };
    }
}
