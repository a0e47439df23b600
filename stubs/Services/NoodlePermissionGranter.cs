// Stand-in for the device permission plugin: a requested permission is granted at once and
// reported through PermissionRequestCallback.
using System;
using UnityEngine;

public static class NoodlePermissionGranter
{
    public enum NoodleAndroidPermission
    {
        WRITE_EXTERNAL_STORAGE
    }

    public static event Action<bool> PermissionRequestCallback;

    public static void Reset()
    {
        PermissionRequestCallback = null;
    }

    public static void GrantPermission(NoodleAndroidPermission permission)
    {
        Debug.Log(string.Format("Permission granted: {0}", permission));
        if (PermissionRequestCallback != null)
        {
            PermissionRequestCallback(true);
        }
    }
}
