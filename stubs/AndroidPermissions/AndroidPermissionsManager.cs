// Stand-in for the Android runtime-permissions plug-in (not the plug-in's code): grants and the user's answer to a request are set by the host or a test.
using System;
using System.Collections.Generic;

public enum PermissionAnswer { Grant, Deny, DenyAndDontAskAgain }

public class AndroidPermissionCallback {
    readonly Action<string> onGranted, onDenied, onDeniedAndDontAskAgain;

    public AndroidPermissionCallback(Action<string> onGranted, Action<string> onDenied, Action<string> onDeniedAndDontAskAgain) {
        this.onGranted = onGranted;
        this.onDenied = onDenied;
        this.onDeniedAndDontAskAgain = onDeniedAndDontAskAgain;
    }

    public void OnPermissionGranted(string permission) { if (onGranted != null) onGranted(permission); }
    public void OnPermissionDenied(string permission) { if (onDenied != null) onDenied(permission); }
    public void OnPermissionDeniedAndDontAskAgain(string permission) { if (onDeniedAndDontAskAgain != null) onDeniedAndDontAskAgain(permission); }
}

public static class AndroidPermissionsManager {
    // Stand-in only: permissions already granted, and how the user answers the next requests.
    public static readonly HashSet<string> Granted = new HashSet<string>();
    public static PermissionAnswer Answer = PermissionAnswer.Deny;

    static AndroidPermissionsManager() {
        UnityEngine.EngineHost.Resetting += () => { Granted.Clear(); Answer = PermissionAnswer.Deny; };
    }

    public static bool IsPermissionGranted(string permission) { return Granted.Contains(permission); }

    public static void RequestPermission(string[] permissions, AndroidPermissionCallback callback) {
        foreach (string p in permissions) {
            if (Granted.Contains(p) || Answer == PermissionAnswer.Grant) {
                Granted.Add(p);
                callback.OnPermissionGranted(p);
            } else if (Answer == PermissionAnswer.Deny) {
                callback.OnPermissionDenied(p);
            } else {
                callback.OnPermissionDeniedAndDontAskAgain(p);
            }
        }
    }
}
