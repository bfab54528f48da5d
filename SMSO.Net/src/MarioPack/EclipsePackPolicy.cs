/*
 * Sorts character packs into Eclipse roles and turns roles into text and back. IsNativeConflict
 * compares a normalized model ID and a trimmed display name with fixed lists, ignoring case.
 * DefaultRole maps that result to NativeConflict or Unsupported, so it never returns Cosmetic.
 * ToWire writes camelCase names, and FromWire reads text back into a role, with Unsupported as the
 * fallback.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SMSO.Net.MarioPack;





public static class EclipsePackPolicy
{
	public static readonly string[] ConflictingDisplayNames =
	[
		"Luigi",
		"Piantissimo",
		"Shadow Mario",
		"Shadow Luigi",
	];


	public static readonly string[] ConflictingModelIds =
	[
		"cadf67c6",
		"9f79b83f",
		"9598bd9d",
		"cc27492b",
	];


	public static bool IsNativeConflict(string modelId, string displayName)
	{
		// The ID is normalized through CharacterPack before the compare. A matching ID returns
		// true without looking at the display name.
		string normalized = CharacterPack.NormalizeModelId(modelId);
		foreach (string id in ConflictingModelIds)
		{
			if (string.Equals(normalized, id, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		// A null or blank name can match only by ID.
		if (string.IsNullOrWhiteSpace(displayName))
		{
			return false;
		}
		foreach (string name in ConflictingDisplayNames)
		{
			if (string.Equals(displayName.Trim(), name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}


	public static EclipsePackRole DefaultRole(string modelId, string displayName)
	{
		if (IsNativeConflict(modelId, displayName))
		{
			return EclipsePackRole.NativeConflict;
		}
		return EclipsePackRole.Unsupported;
	}


	public static bool TryParseRole(string value, out EclipsePackRole role)
	{
		role = EclipsePackRole.Unsupported;
		if (string.IsNullOrWhiteSpace(value))
		{
			return false;
		}
		// Enum.TryParse also accepts numeric text such as "2" and comma-separated names, not just
		// member names.
		return Enum.TryParse(value.Trim(), ignoreCase: true, out role);
	}


	public static string ToWire(EclipsePackRole role)
	{
		// Any role other than these two, including undefined numeric values, is written as
		// "unsupported".
		return role switch
		{
			EclipsePackRole.NativeConflict => "nativeConflict",
			EclipsePackRole.Cosmetic => "cosmetic",
			_ => "unsupported",
		};
	}


	public static EclipsePackRole FromWire(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return EclipsePackRole.Unsupported;
		}

		string trimmed = value.Trim();
		// Both the camelCase and the underscore spelling map to NativeConflict. Other text falls
		// through to an enum-name parse.
		if (trimmed.Equals("nativeConflict", StringComparison.OrdinalIgnoreCase) ||
		    trimmed.Equals("native_conflict", StringComparison.OrdinalIgnoreCase))
		{
			return EclipsePackRole.NativeConflict;
		}
		if (trimmed.Equals("cosmetic", StringComparison.OrdinalIgnoreCase))
		{
			return EclipsePackRole.Cosmetic;
		}
		if (TryParseRole(trimmed, out EclipsePackRole parsed))
		{
			return parsed;
		}
		return EclipsePackRole.Unsupported;
	}
}
