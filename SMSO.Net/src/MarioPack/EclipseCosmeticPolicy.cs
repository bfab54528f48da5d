/*
 * Checks whether a cosmetic skin, described by a role, a target character byte and three asset
 * flags, may apply to the active Eclipse character, and returns a fixed reason string when it may
 * not. TryValidate runs its checks in a set order and stops at the first failure, so that check
 * alone decides the reason. TryApplyCosmeticAtStageInit calls TryValidate first and passes its
 * reason on unchanged.
 */
using System.Numerics;
using SMSO.Net.Protocol;



namespace SMSO.Net.MarioPack;





public static class EclipseCosmeticPolicy
{
	public const string ForbidBckReason = "Eclipse cosmetics cannot replace BCK animations (SME owns moveset).";
	public const string ForbidBodyAngleFreeReason = "Eclipse cosmetics cannot inject BodyAngleFree.prm (SME owns body params).";
	public const string ForbidMovesetPrmReason = "Eclipse cosmetics cannot replace Moveset PRM (SME owns moveset).";
	public const string CharacterMismatchReason = "Cosmetic skin CharacterID does not match the active Eclipse character.";

public sealed record CosmeticSkinContract
{
	public required string ModelId { get; init; } = "";


	public required string DisplayName { get; init; } = "";


	public required EclipsePackRole EclipseRole { get; init; } = EclipsePackRole.Cosmetic;


	public required byte TargetCharacterId { get; init; }


	public bool ReplacesBck { get; init; }


	public bool InjectsBodyAngleFree { get; init; }


	public bool ReplacesMovesetPrm { get; init; }

}

public static bool TryValidate(CosmeticSkinContract skin, byte activeCharacterId, out string rejectReason)
	{
		rejectReason = null;
		// The role check comes first, so a skin with a non-cosmetic role reports only the role
		// reason, even if its other fields would also fail.
		if (skin.EclipseRole != EclipsePackRole.Cosmetic)
		{
			rejectReason = "Skin eclipseRole must be cosmetic.";
			return false;

		}
		// The range check runs before the match check, so an undefined target ID reports
		// out-of-range rather than a character mismatch.
		if (!EclipseCharacterIds.IsDefined(skin.TargetCharacterId))
		{
			rejectReason = "Skin target CharacterID is out of range.";
			return false;

		}
		if (skin.TargetCharacterId != activeCharacterId)
		{
			rejectReason = CharacterMismatchReason;
			return false;

		}
		// The asset flags are checked last, and any one of them rejects the skin. When several are
		// set, BCK wins, then BodyAngleFree, then the moveset PRM.
		if (skin.ReplacesBck)
		{
			rejectReason = ForbidBckReason;
			return false;

		}
		if (skin.InjectsBodyAngleFree)
		{
			rejectReason = ForbidBodyAngleFreeReason;
			return false;

		}
		if (skin.ReplacesMovesetPrm)
		{
			rejectReason = ForbidMovesetPrmReason;
			return false;

		}
		return true;

	}

public static bool TryApplyCosmeticAtStageInit(CosmeticSkinContract skin, byte activeCharacterId, out string rejectReason)
	{
		if (!TryValidate(skin, activeCharacterId, out rejectReason))
		{
			return false;

		}
		rejectReason = "Eclipse cosmetic merge is not implemented yet (policy OK; no CustomModels remount).";
		return false;
	}
}
