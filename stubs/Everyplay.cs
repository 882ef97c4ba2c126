// Stand-in for the Everyplay replay-recording SDK: nothing is captured or uploaded. It keeps whether
// it is recording, whether a last recording exists and the metadata set for it, and prints each call.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Everyplay
{
    private static bool recording;
    private static bool recorded;
    private static readonly Dictionary<string, object> metadata = new Dictionary<string, object>();

    private static void Say(string call) => Debug.Log("Everyplay: " + call);

    public static void Initialize() => Say("Initialize");

    public static void SetLowMemoryDevice(bool state) => Say("SetLowMemoryDevice " + state);

    public static void SetDisableSingleCoreDevices(bool state) => Say("SetDisableSingleCoreDevices " + state);

    public static bool IsRecordingSupported()
    {
        Say("IsRecordingSupported");
        return true;
    }

    public static bool IsRecording() => recording;

    public static void StartRecording()
    {
        Say("StartRecording");
        recording = true;
        metadata.Clear();
    }

    public static void StopRecording()
    {
        Say("StopRecording");
        recorded |= recording;
        recording = false;
    }

    public static void SetMetadata(string key, object val)
    {
        Say("SetMetadata " + key + "=" + val);
        metadata[key] = val;
    }

    public static void PlayLastRecording() => Say(recorded ? "PlayLastRecording" : "PlayLastRecording: no recording yet");

    public static void Show() => Say("Show");

    public static void ShowSharingModal() =>
        Say("ShowSharingModal " + (recorded ? string.Join(", ", metadata.Select(p => p.Key + "=" + p.Value)) : "no recording yet"));
}
