/*
 * Checks the Eclipse character and Mario pack rules through their public calls. Pack lookups map
 * model ids and display names onto the four character slots, and pack roles round-trip through
 * their wire text. Cosmetic skins are refused one fault at a time, and the moveset, FLUDD, HUD and
 * spray-byte policies are held to fixed inputs and worked numbers.
 */
using SMSO.Net.MarioPack;

namespace MIRETO.Tests;

/// <summary>Eclipse characters and Mario packs, moveset and FLUDD rules.</summary>
public sealed class CharacterTests
{
    [Fact]
    public void PacksMapToCharacterSlots()
    {
        // A known model id padded with spaces still resolves, so the id is trimmed before it is
        // matched.
        Assert.Equal((byte)EclipseCharacterId.Luigi, EclipseCharacterIds.ResolveCharacterIdForPack(" CADF67C6 "));
        // An unknown model id falls back to the display name, and a lower-case name still matches.
        Assert.Equal((byte)EclipseCharacterId.ShadowMario, EclipseCharacterIds.ResolveCharacterIdForPack("unknown", "shadow mario"));
        // A null id with a name that matches no slot gives Mario, slot 0.
        Assert.Equal((byte)EclipseCharacterId.Mario, EclipseCharacterIds.ResolveCharacterIdForPack(null, "Shadow Luigi"));
        // When both are known, the model id wins over a display name that names another character.
        Assert.Equal((byte)EclipseCharacterId.Piantissimo, EclipseCharacterIds.ResolveCharacterIdForPack("76e735f4", "Luigi"));
        Assert.False(EclipseCharacterIds.TryMapConflictingPackToCharacterId("  ", out _));
        // Slot 7 lies outside the four enum slots (0..3) and still gets the name "Mario".
        Assert.Equal("Mario", EclipseCharacterIds.GetDisplayName(7));
        Assert.Equal("/data/shadow_mario.szs", EclipseCharacterIds.GetDiscSzsPath(EclipseCharacterId.ShadowMario));
        var combo = EclipseCharacterIds.ListComboEntries();
        // The combo entries follow DisplayNames in order and target slots 0 to 3 in turn.
        Assert.Equal(EclipseCharacterIds.DisplayNames, combo.Select(e => e.ToString()));
        Assert.Equal([0, 1, 2, 3], combo.Select(e => (int)e.EclipseTargetCharacterId));
        // A blank display name makes ToString fall back to the Id.
        Assert.Equal("id", new ModelLibraryEntry { Id = "id", DisplayName = " " }.ToString());
    }

    [Fact]
    public void PackRolesRoundTripOnTheWire()
    {
        foreach (var role in Enum.GetValues<EclipsePackRole>())
            Assert.Equal(role, EclipsePackPolicy.FromWire(EclipsePackPolicy.ToWire(role)));
        // FromWire trims its text and takes the snake_case name, and the number "2" maps to
        // Cosmetic, the enum's value 2.
        Assert.Equal(EclipsePackRole.NativeConflict, EclipsePackPolicy.FromWire(" native_conflict "));
        Assert.Equal(EclipsePackRole.Cosmetic, EclipsePackPolicy.FromWire("2"));
        // Unknown text gives Unsupported, the zero role.
        Assert.Equal(EclipsePackRole.Unsupported, EclipsePackPolicy.FromWire("bogus"));
        // DefaultRole gives NativeConflict from a known model id alone or from a padded,
        // lower-case display name alone, and Unsupported when neither is known.
        Assert.Equal(EclipsePackRole.NativeConflict, EclipsePackPolicy.DefaultRole("9598BD9D", ""));
        Assert.Equal(EclipsePackRole.NativeConflict, EclipsePackPolicy.DefaultRole("", " piantissimo "));
        Assert.Equal(EclipsePackRole.Unsupported, EclipsePackPolicy.DefaultRole("1234", "Wario"));
    }

    /// <summary>
    /// Valid cosmetic skin aimed at slot 1 by default; each case below breaks one field with a with
    /// expression.
    /// </summary>
    private static EclipseCosmeticPolicy.CosmeticSkinContract Skin(byte target = 1) =>
        new() { ModelId = "m", DisplayName = "Skin", EclipseRole = EclipsePackRole.Cosmetic, TargetCharacterId = target };

    [Fact]
    public void CosmeticsAreRefusedAtTheFirstFault()
    {
        // A valid skin for the matching character passes and leaves the reason null.
        Assert.True(EclipseCosmeticPolicy.TryValidate(Skin(), 1, out var why));
        Assert.Null(why);
        Assert.False(EclipseCosmeticPolicy.TryValidate(Skin() with { EclipseRole = EclipsePackRole.NativeConflict }, 1, out why));
        Assert.Equal("Skin eclipseRole must be cosmetic.", why);
        // Target 4 is past the last slot, 3, so it is out of range.
        Assert.False(EclipseCosmeticPolicy.TryValidate(Skin(4), 4, out why));
        Assert.Equal("Skin target CharacterID is out of range.", why);
        // With local character 2 against target 1, the mismatch is reported ahead of ReplacesBck,
        // so the character check runs first.
        Assert.False(EclipseCosmeticPolicy.TryValidate(Skin() with { ReplacesBck = true }, 2, out why));
        Assert.Equal(EclipseCosmeticPolicy.CharacterMismatchReason, why);
        // Once characters match, ReplacesBck is refused even when ReplacesMovesetPrm is also set.
        Assert.False(EclipseCosmeticPolicy.TryValidate(Skin() with { ReplacesBck = true, ReplacesMovesetPrm = true }, 1, out why));
        Assert.Equal(EclipseCosmeticPolicy.ForbidBckReason, why);
        Assert.False(EclipseCosmeticPolicy.TryValidate(Skin() with { InjectsBodyAngleFree = true }, 1, out why));
        Assert.Equal(EclipseCosmeticPolicy.ForbidBodyAngleFreeReason, why);
        // Applying at stage init fails with "not implemented" text even for a skin that validates.
        Assert.False(EclipseCosmeticPolicy.TryApplyCosmeticAtStageInit(Skin(), 1, out why));
        Assert.Contains("not implemented", why);
    }

    [Fact]
    public void MovesetAndFluddFollowCharacterAndSession()
    {
        // Luigi in Arcade gives Mario with both flags set and Luigi with both cleared. With both
        // flags set, Paintbrush stays Paintbrush in Speedrun, so the mode decides as well.
        Assert.Equal(EclipseCharacterIds.Mario, EclipseMovesetPolicy.SmeLiveCharacterId(true, true, GameMode.Arcade, EclipseCharacterIds.Luigi));
        Assert.Equal(EclipseCharacterIds.Luigi, EclipseMovesetPolicy.SmeLiveCharacterId(false, false, GameMode.Arcade, EclipseCharacterIds.Luigi));
        Assert.Equal(EclipseCharacterIds.Mario, EclipseMovesetPolicy.SmeLiveCharacterId(true, false, GameMode.Vanilla, EclipseCharacterIds.Paintbrush));
        Assert.Equal(EclipseCharacterIds.Paintbrush, EclipseMovesetPolicy.SmeLiveCharacterId(true, true, GameMode.Speedrun, EclipseCharacterIds.Paintbrush));
        // Id 9 in HideSeek gives Mario, and the server clamp holds for HideSeek.
        Assert.Equal(EclipseCharacterIds.Mario, EclipseMovesetPolicy.SmeLiveCharacterId(true, true, GameMode.HideSeek, 9));
        Assert.True(EclipseMovesetPolicy.ServerClampsLocalCharacterIdToMario(GameMode.HideSeek, true));
        // Even with the clamp set, the result is the second argument, 3, not the first.
        Assert.Equal(3, EclipseMovesetPolicy.ResolveLocalMailboxCharacterId(1, 3, serverClampsToMario: true));

        // Luigi and Paintbrush forbid FLUDD when the flag is set, and Piantissimo does not. With
        // the flag cleared, Luigi is allowed.
        Assert.True(FluddPolicy.CharacterForbids(EclipseCharacterIds.Luigi, true));
        Assert.True(FluddPolicy.CharacterForbids(EclipseCharacterIds.Paintbrush, true));
        Assert.False(FluddPolicy.CharacterForbids((byte)EclipseCharacterId.Piantissimo, true));
        Assert.False(FluddPolicy.CharacterForbids(EclipseCharacterIds.Luigi, false));
        // The lobby refuses FLUDD even when both other flags are set.
        Assert.False(FluddPolicy.LocalAllowed(true, true, CustomStageIds.Lobby));
        // Corona Mountain, area 10, needs the rocket pinned with both flags cleared.
        Assert.True(FluddPolicy.MustPinCoronaRocketNow((byte)StageArea.CoronaMountain, false, false));
        Assert.True(FluddPolicy.HideSeekHiderForcesHoverOnly(true, true, localIsSeeker: false));
        Assert.True(FluddPolicy.RelatchSavedPresence(true, true, false, true));
        Assert.False(FluddPolicy.MustChangeNozzleToRocket(false, false, true, false));
    }

    [Fact]
    public void FluddPackHudScaleAndSprayByte()
    {
        // One policy's result feeds the next: the entry decision for pack 2 and the load rebuild
        // window lead to submitting the pack after the body.
        Assert.True(FluddPackEntryPolicy.ShouldSubmitPackAfterBody(FluddPackEntryPolicy.ShouldEntry(2, false), true,
            FluddPackEntryPolicy.IsLoadRebuildWindow(false, FluddPackEntryPolicy.CustomPackNotBodyReady(true, false), false, bodyAlreadyDrawing: true)));
        Assert.True(FluddPackEntryPolicy.ShouldDeferPackEntry(FluddPackEntryPolicy.ShouldEntry(1, false), true, false));
        Assert.True(FluddHudLoadPolicy.ShouldDeferTankAppear(false, false, FluddHudLoadPolicy.BckReproduceDemoCameraMode));
        Assert.False(FluddHudLoadPolicy.ShouldRemountTankAfterIntroSkip(
            FluddHudLoadPolicy.ShouldRemountBootHudAfterIntroSkip(true, true, false, optionMap: true), true, false, false, false));
        // A NaN scale falls back to 1, and a finite value such as 2 is used as given.
        Assert.Equal(1f, FluddAttachScalePolicy.ScaleForSlot(0, 0, float.NaN));
        Assert.Equal(2f, FluddAttachScalePolicy.ScaleForSlot(0, 0, 2f));

        // Half pressure encodes as 64, and pressure 1.5 clamps at the 7-bit top, 127.
        Assert.Equal(64, FluddSprayWaterCodec.Encode(0.5f, 0, 2100));
        Assert.Equal(127, FluddSprayWaterCodec.Encode(1.5f, 0, 2100));
        // Pressure 2 switches the byte into tank mode. A tank of 1000 then decodes as 1008 and the
        // pressure decodes as 1.
        var tank = FluddSprayWaterCodec.Encode(2f, 1000, FluddSprayWaterCodec.DefaultAmountMax);
        Assert.True(FluddSprayWaterCodec.IsTankMode(tank));
        Assert.Equal(1008, FluddSprayWaterCodec.DecodeTankFrom7(tank, FluddSprayWaterCodec.DefaultAmountMax));
        Assert.Equal(1f, FluddSprayWaterCodec.DecodePressure(tank));
        // A tank of 1 out of 2100 still encodes as 1, not 0.
        Assert.Equal(1, FluddSprayWaterCodec.EncodeTank7(1, 2100));
        // Through the 255-step form, 1000 of 2100 comes back as 1004, an error of 4 against the
        // 7-bit form's 8.
        Assert.Equal(1004, FluddSprayWaterCodec.DecodeTank255(FluddSprayWaterCodec.EncodeTank255(1000, 2100), 2100));
    }
}
