/*
 * Picks which enumerated audio device to reopen from a saved id and display name, preferring an id
 * match over a name match, and builds a fallback label when neither matches. IndexOf relies on
 * IdsMatch, which compares the trailing GUID taken by EndpointGuid, so ids written by different
 * audio backends can still match.
 */
using System;
using System.Collections.Generic;

namespace SMSO.Net;

/// <summary>Pure voice device matching — testable without WASAPI or game RAM.</summary>
public static class ProximityVoiceDevicePick {
    public static int IndexOf(IReadOnlyList<(string Id, string Name)> devices, string? savedId, string? savedName) {
        if (devices == null || devices.Count == 0)
            return -1;

        var id = savedId?.Trim() ?? "";
        var wantName = savedName?.Trim() ?? "";
        // With nothing saved, the first device is the default; -1 means a saved choice exists but
        // is absent.
        if (id.Length == 0 && wantName.Length == 0)
            return 0;

        if (id.Length > 0) {
            for (int i = 0; i < devices.Count; i++) {
                if (IdsMatch(devices[i].Id, id))
                    return i;
            }
        }

        if (wantName.Length > 0) {
            for (int i = 0; i < devices.Count; i++) {
                if (string.Equals(devices[i].Name, wantName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
        }

        return -1;
    }

    /// <summary>Match PortAudio endpoint ids or bare GUID suffixes (WinMM / WASAPI).</summary>
    public static bool IdsMatch(string? a, string? b) {
        var left = a?.Trim() ?? "";
        var right = b?.Trim() ?? "";
        if (left.Length == 0 && right.Length == 0)
            return true;
        if (left.Length == 0 || right.Length == 0)
            return false;
        if (left.Equals(right, StringComparison.OrdinalIgnoreCase))
            return true;

        // Example: "{0.0.0.00000000}.{abc}" and "abc" both reduce to "abc" and match.
        var guidA = EndpointGuid(left);
        var guidB = EndpointGuid(right);
        // The length check keeps ids that both reduce to an empty tail, such as "{}" and "x.{}",
        // from matching.
        return guidA.Length > 0 && guidA.Equals(guidB, StringComparison.OrdinalIgnoreCase);
    }

    internal static string EndpointGuid(string id) {
        var dot = id.LastIndexOf('.');
        // With a trailing dot or no dot at all, the whole id becomes the tail.
        var tail = dot >= 0 && dot + 1 < id.Length ? id[(dot + 1)..] : id;
        return tail.Trim().Trim('{', '}');
    }

    /// <summary>User-facing label when saved id missing from enumerated list.</summary>
    public static string LabelForMissingDevice(string? savedName) {
        var name = savedName?.Trim() ?? "";
        // Raw endpoint ids, recognised by braces plus a dot, are never shown as the label.
        if (name.Length == 0 || LooksLikeEndpointId(name))
            return "Last used device";
        return name;
    }

    public static bool LooksLikeEndpointId(string? value) {
        if (string.IsNullOrEmpty(value))
            return false;
        return value.Contains('{') && value.Contains('}') && value.Contains('.');
    }
}
