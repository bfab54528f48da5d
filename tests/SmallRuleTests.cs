/*
 * Checks memory address and mailbox timing rules, then a set of small rules: CRC-32, NPC type ids,
 * kick cooldowns, mode UI updates and model identity. Every call is a static pure method, so the
 * inputs are fixed and times are built from one UTC instant.
 */
using System.Text;

namespace MIRETO.Tests;

/// <summary>Memory and mailbox rules, and the small rules.</summary>
public sealed class SmallRuleTests
{
    [Fact]
    public void MailboxAnchorAndHeapsFitTheMemory()
    {
        // The anchor moves to MailboxAnchorAddress48 when the 48 size is paired with the
        // randomizer's user RAM end. The retail end, or a 0x01800000 size, keeps the default
        // anchor.
        Assert.Equal(RemoteActorHeapPolicy.MailboxAnchorAddress, RemoteActorHeapPolicy.ChooseMailboxAnchorAddress(RemoteActorHeapPolicy.Mem1Size48, RemoteActorHeapPolicy.RetailObservedUserRamEnd));
        Assert.Equal(RemoteActorHeapPolicy.MailboxAnchorAddress48, RemoteActorHeapPolicy.ChooseMailboxAnchorAddress(RemoteActorHeapPolicy.Mem1Size48, RemoteActorHeapPolicy.RandomizerLoggedUserRamEnd));
        Assert.Equal(RemoteActorHeapPolicy.MailboxAnchorAddress, RemoteActorHeapPolicy.ChooseMailboxAnchorAddress(0x01800000, RemoteActorHeapPolicy.RandomizerLoggedUserRamEnd));
        // 0xFFFFFF00 plus 0x200 passes the 32-bit limit and counts as an overlap.
        Assert.True(RemoteActorHeapPolicy.HeapRangeOverlapsMailbox(0xFFFFFF00, 0x200));
        Assert.False(RemoteActorHeapPolicy.HeapRangeOverlapsMailbox(RemoteActorHeapPolicy.ExpandedHeapAddress, 0x1000));
        // With Mem1Size48, 0x82FFFFFF is valid and 0x83000000 is outside.
        Assert.True(RemoteActorHeapPolicy.IsValidLiveHeapAddress(0x82FFFFFF, RemoteActorHeapPolicy.Mem1Size48));
        Assert.False(RemoteActorHeapPolicy.IsValidLiveHeapAddress(0x83000000, RemoteActorHeapPolicy.Mem1Size48));
        Assert.True(RemoteActorHeapPolicy.ShouldOverlayHigh64Window(RemoteActorHeapPolicy.Mem1Size64, RemoteActorHeapPolicy.RetailObservedUserRamEnd));
        Assert.False(RemoteActorHeapPolicy.ShouldOverlayHigh64Window(RemoteActorHeapPolicy.Mem1Size64, RemoteActorHeapPolicy.RandomizerLoggedUserRamEnd));
        Assert.True(RemoteActorHeapPolicy.ShouldBorrowStageHeapFromRoot(false, 0, 0x00BFFFFF));
        Assert.False(RemoteActorHeapPolicy.ArchiveAdmissionFits(0x1A3D00, 0x1A3CFF, RemoteActorHeapPolicy.TypicalCustomModelsPackBytes));

        // A last attempt at MinValue retries. Otherwise the gap must reach 250 ms, and 249 ms is
        // too soon.
        Assert.True(MailboxLinkPolicy.ShouldRetryBackgroundScan(DateTime.MinValue, DateTime.UtcNow, false));
        var t0 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        Assert.False(MailboxLinkPolicy.ShouldRetryBackgroundScan(t0, t0.AddMilliseconds(249), false));
        Assert.True(MailboxLinkPolicy.ShouldRetryBackgroundScan(t0, t0.AddMilliseconds(250), false));
        // The offset is the address minus the base, 0x10 = 16. The same pair fails when the last
        // argument is 27 instead of 28.
        Assert.True(MailboxLinkPolicy.TryDedicatedGuestOffset(0x80000000, 0x80000010, 28, out var offset) && offset == 16);
        Assert.False(MailboxLinkPolicy.TryDedicatedGuestOffset(0x80000000, 0x80000010, 27, out _));
        // 5799 is a hot-path read and 5800 is not.
        Assert.True(MailboxReadPolicy.IsHotPathRead(5799) && !MailboxReadPolicy.IsHotPathRead(5800));
        // A rewrite is needed when the two counters differ, 1 and 2, and not when both are 1.
        Assert.True(DolphinRuntimeLossPolicy.MustRewriteAfterPendingFlushRace(true, true, 1, 2));
        Assert.False(DolphinRuntimeLossPolicy.MustRewriteAfterPendingFlushRace(true, true, 1, 1));
    }

    [Fact]
    public void SmallRules()
    {
        // 0xCBF43926 is the standard CRC-32 check value for "123456789", and empty input gives 0.
        Assert.Equal(0xCBF43926u, Crc32.Compute(Encoding.ASCII.GetBytes("123456789")));
        Assert.Equal(0u, Crc32.Compute([]));

        // NPC types are offsets from ObjectIdBase. Trampling is false at +14 and true at +15, and
        // spray anger holds at +5 but not at +6.
        const uint npc = NpcTypePolicy.ObjectIdBase;
        Assert.False(NpcTypePolicy.CanBeTrampled(npc + 14));
        Assert.True(NpcTypePolicy.CanBeTrampled(npc + 15));
        Assert.True(NpcTypePolicy.SprayCanAnger(npc + 5) && !NpcTypePolicy.SprayCanAnger(npc + 6));
        Assert.False(NpcTypePolicy.BehavesToWater(NpcTypePolicy.Board1));
        Assert.True(NpcTypePolicy.IsPollutionRescueMonte(npc + 10) && !NpcTypePolicy.IsPollutionRescueMonte(npc + 13));

        var kicked = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The cooldown is still active 59 s after the kick. 2000 ticks (0.2 ms) left rounds up to
        // 1 ms, none left gives 0, and a negative length makes it expire at the kick time.
        var expires = KickCooldownPolicy.ExpiresUtc(kicked);
        Assert.True(KickCooldownPolicy.IsActive(kicked.AddSeconds(59), expires));
        Assert.Equal(1, KickCooldownPolicy.RemainingMs(expires.AddTicks(-2000), expires));
        Assert.Equal(0, KickCooldownPolicy.RemainingMs(expires, expires));
        Assert.Equal(kicked, KickCooldownPolicy.ExpiresUtc(kicked, -5));

        // Moving from 5 to 4 is not applied and keeps 5. A change to or from 0 is applied and
        // reports the second value.
        Assert.False(GameModeUiApplyPolicy.ShouldApply(5, 4, out var last) || last != 5);
        Assert.True(GameModeUiApplyPolicy.ShouldApply(5, 0, out last) && last == 0);
        Assert.True(GameModeUiApplyPolicy.ShouldApply(0, 3, out last) && last == 3);

        Assert.True(EnemyMarioModelPolicy.MustLoadFromRetailMarioArchive(true, false, false));
        Assert.False(EnemyMarioModelPolicy.MustLoadFromRetailMarioArchive(true, false, isRemoteTMarioPuppet: true));
        Assert.False(MarioModelIdentityPolicy.RemoteIdShouldCommit(true, false, false, true, 29, 30));
        Assert.True(MarioModelIdentityPolicy.RemoteIdShouldCommit(true, false, false, true, 30, 30));
        Assert.False(MarioModelIdentityPolicy.RemoteIdShouldCommit(false, false, true, true, 30, 30));
        Assert.False(MarioModelIdentityPolicy.MayBindUncommittedFirstBody(false, true, true, 3));
        Assert.True(MarioModelIdentityPolicy.LocalIdShouldUseHeld(true, false));
        Assert.True(LauncherNavigationPolicy.ShouldSelectPlayTabOnDolphinClosed());
    }
}
