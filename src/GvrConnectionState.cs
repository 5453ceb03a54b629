using UnityEngine;

/// <summary>Connection states for Daydream controllers.</summary>
public enum GvrConnectionState {
  /// <summary>
  /// Disconnected is zero, so a default value reads as Disconnected.
  /// </summary>
  Disconnected = 0,
  Scanning = 1,
  Connecting = 2,
  Connected = 3,
  Error = 4
};
