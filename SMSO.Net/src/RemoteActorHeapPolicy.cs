namespace SMSO.Net;

/// <summary>
/// MEM1 / expanded-heap math (pure, testable).
/// </summary>
public static class RemoteActorHeapPolicy {
    public const uint ExpandedHeapAddress = 0x81810000;
    /// <summary>arena_hi clamp for retail builds.</summary>
    public const uint RetailArenaHiClamp = 0x81800000;
    public const uint MinMem1ForExpandedHeap = 0x02800000;

    /// <summary>Logged Randomizer user_ram_end (not retail SMS.dol).</summary>
    public const uint RandomizerLoggedUserRamEnd = 0x82FFA7C0;
    public const uint RetailObservedUserRamEnd = 0x817FE4C0;
    public const uint Mem1Size64 = 0x04000000;
    public const uint Mem1Size48 = 0x03000000;
    /// <summary>64 MiB with -mem1-size 0x4000000 in Randomizer meta.ini.</summary>
    public const uint RandomizerMem1Size = 0x04000000;
    /// <summary>CachedEnd of 48 MiB MEM1.</summary>
    public const uint Mem1CachedEnd48 = 0x83000000;
    public const uint High64HeapAddress = 0x82800000;
    public const uint High64HeapSize = 0x01800000;
    public const uint High64PackHeapSize = 0x01100000;
    public const uint GameHeapGrowEnd = 0x827FFFE0;
    public const uint PackHeapSizeFallback = 0x00240000;
    public const uint MaxPackBytes = 0x00200000;
    public const uint PackAllocationMargin = 0x100;
    public const uint TypicalCustomModelsPackBytes = 0x001A3C00;

    /// <summary>Linked build: no custom-Mario pack slot (logged oversized alloc / slot-hijack risk).</summary>
    public const bool RandomizerBlocksCustomMarioPacks = false;

    /// <summary>Linked build: nested load_archive from sync onLoadScene deadlocks.</summary>
    public const bool RandomizerBlocksSyncSmsLoadArchive = true;

    /// <summary>64 MiB MEM1: arena_hi left by Randomizer.</summary>
    public const uint Randomizer64AteArenaHi = 0x83FFA7C0;

    /// <summary>
    /// Embedded mailbox address for stock SMS: root MEM1 tail below the expanded heap.
    /// </summary>
    public const uint MailboxAnchorAddress = 0x817FC000;
    public const uint MailboxGuardEnd = ExpandedHeapAddress;

    /// <summary>Embedded mailbox on 48 MiB MEM1.</summary>
    public const uint MailboxAnchorAddress48 = 0x82FFFC00;

    /// <summary>Embedded mailbox on full 64 MiB MEM1.</summary>
    public const uint MailboxAnchorAddress64 = 0x83FFFC00;

    public const uint MailboxHeapTailSlack = 0x8000;

    /// <summary>
    /// Accepts when userRamEnd is unknown (0), when the anchor lies at or above it, or when the
    /// anchor sits at most 0x8000 below it. Retail 0x817FE4C0 leaves a gap of 0x24C0, so it is
    /// accepted.
    /// </summary>
    public static bool MailboxAnchorSafeAt(uint addr, uint userRamEnd) {
        if (userRamEnd == 0)
            return true;
        if (addr >= userRamEnd)
            return true;
        return (userRamEnd - addr) <= MailboxHeapTailSlack;
    }

    /// <summary>
    /// Tries the stock anchor, then the 48 MiB and 64 MiB anchors when MEM1 is large enough. It
    /// falls back to the stock anchor even when that anchor is rejected. With userRamEnd 0x82FFA7C0
    /// and 48 MiB, the stock anchor is far below the end, so 0x82FFFC00 is chosen.
    /// </summary>
    public static uint ChooseMailboxAnchorAddress(uint memorySize, uint userRamEnd) {
        if (MailboxAnchorSafeAt(MailboxAnchorAddress, userRamEnd))
            return MailboxAnchorAddress;
        if (memorySize >= Mem1Size48 && MailboxAnchorSafeAt(MailboxAnchorAddress48, userRamEnd))
            return MailboxAnchorAddress48;
        if (memorySize >= Mem1Size64 && MailboxAnchorSafeAt(MailboxAnchorAddress64, userRamEnd))
            return MailboxAnchorAddress64;
        return MailboxAnchorAddress;
    }

    /// <summary>Heap overlay must not overlap the embedded mailbox bank.</summary>
    public static bool HeapRangeOverlapsMailbox(uint start, uint size) {
        if (size == 0)
            return false;
        // A wrapped end means the range ran past the address space, and that counts as an overlap.
        uint end = start + size;
        if (end < start)
            return true;
        // The bank is the half-open span 0x817FC000–0x81810000.
        return start < ExpandedHeapAddress && end > MailboxAnchorAddress;
    }

    public static bool IsValidLiveHeapAddress(uint addr, uint memorySize, uint userRamEnd = 0) {
        _ = userRamEnd;
        if (addr < 0x80000000u || memorySize == 0)
            return false;
        // For example, 48 MiB accepts addresses below 0x83000000.
        return addr < 0x80000000u + memorySize;
    }

    public static bool IsValidMapObjPtr(uint addr, uint userRamEnd) {
        // Always checks against the 64 MiB bound, whatever the live MEM1 size is.
        return IsValidLiveHeapAddress(addr, Mem1Size64, userRamEnd);
    }

    /// <summary>64 MiB MEM1 — whether to place the overlay in the high 64 MiB window.</summary>
    public static bool ShouldOverlayHigh64Window(uint memorySize, uint userRamEnd) {
        // Needs 64 MiB and a known userRamEnd no higher than 0x82800000. The logged 0x82FFA7C0
        // therefore returns false.
        if (memorySize < Mem1Size64 || userRamEnd == 0 || userRamEnd > High64HeapAddress)
            return false;
        if (OverlayOverlapsUserRam(ExpandedHeapAddress, userRamEnd))
            return true;
        // Retail 0x817FE4C0 does not overlap 0x81810000, so it reaches this test and passes the
        // clamp.
        return userRamEnd <= RetailArenaHiClamp;
    }

    public static bool ShouldGrowGameHeapIntoUnusedMem1(uint memorySize, uint userRamEnd) {
        return memorySize >= Mem1Size64
            && userRamEnd != 0
            && userRamEnd <= RetailArenaHiClamp;
    }

    /// <summary>
    /// Small overlay heap while Randomizer allocates its unlocked stage heap from root
    /// (expand before overlay, overlay after). Must match bootstrap + Randomizer preflight.
    /// </summary>
    public static bool ShouldKeepExpandedHeapFreeForStageOverlay(uint memorySize, uint userRamEnd, bool overlayStageHeapAdopted)
        => overlayStageHeapAdopted || ShouldGrowGameHeapIntoUnusedMem1(memorySize, userRamEnd);

    public static bool OverlayNeedsRootFindWindowStretch(uint userRamEnd)
        => userRamEnd != 0 && userRamEnd < ExpandedHeapAddress;

    /// <summary>Re-apply the parked stage heap on every stage load.</summary>
    public static bool ShouldReapplyParkedStageHeapEveryLoad => true;

    public static bool ShouldBorrowStageHeapFromRoot(bool overlayAdopted, uint currentHeapFree, uint currentHeapSize) {
        if (overlayAdopted)
            return false;
        // A free count of 0 falls back to the heap size. Anything under 12 MiB triggers a borrow.
        var usable = currentHeapFree > 0 ? currentHeapFree : currentHeapSize;
        return usable < MinStageHeapFree;
    }

    public static bool ShouldAllocExpandedHeapFromRoot(uint memorySize, uint userRamEnd, uint overlayAddr) {
        return memorySize >= MinMem1ForExpandedHeap && OverlayOverlapsUserRam(overlayAddr, userRamEnd);
    }

    public static bool ShouldOverlayExpandedHeap(uint userRamEnd, uint overlayAddr) {
        return !OverlayOverlapsUserRam(overlayAddr, userRamEnd);
    }

    public static bool OverlayOverlapsUserRam(uint overlayAddr, uint userRamEnd) {
        // A zero userRamEnd means unknown and never counts as an overlap.
        return userRamEnd != 0 && overlayAddr < userRamEnd;
    }

    public static bool ArchiveAdmissionFits(uint totalFree, uint largestFree, uint archiveBytes) {
        // Both the largest block and the total must fit the margin. For example, the typical
        // 0x1A3C00 pack needs 0x1A3D00.
        uint need = archiveBytes + PackAllocationMargin;
        return largestFree >= need && totalFree >= need;
    }

    public const uint SunsetLoggedUserRamEnd = 0x83FFDEA0;
    public const uint LoggedHeadBorrowedBodyAddress = 0x817559A0;
    public const uint ExpandedBodyHeapSize = 0x006E0000;
    public const uint EclipseLoggedUserRamEnd = 0x817FC8C0;
    public const uint MinStageHeapFree = 0x00C00000;
    public const uint BorrowedStageHeapSize = 0x01000000;
    public const uint BorrowedStageHeapSizeFallback = 0x00C00000;
}
