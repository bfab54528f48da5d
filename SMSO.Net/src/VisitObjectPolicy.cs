namespace SMSO.Net;

/// <summary>
/// Caps how many ShineAppear / HipDrop-hideObj entries the host publishes per stage, and which fire calls viewers must never take.
/// </summary>
public static class VisitObjectPolicy
{
    /// <summary>
    /// ShouldCapStage stops at count == limit, so a stage holds at most 16 ShineAppear and 24
    /// HipDrop entries.
    /// </summary>
    public const int MaxShineAppearPerStage = 16;
    public const int MaxHipDropPerStage = 24;
    public const int MaxFruitBasketPerStage = 8;
    public const int MaxYoshiFruitPerStage = 8;
    public const int MaxStagesPerSnapshot = 12;

    /// <summary>1 second at 60 fps.</summary>
    public const int AppearSimpleWaitFrames = 60;

    /// <summary>
    /// Placeholder HipDropCollect.Reserved in host snapshot bundles. Never apply these bytes directly.
    /// </summary>
    public const byte SnapshotApplyReserved = 255;

    /// <summary>Low 6 bits: publisher slot (0–63).</summary>
    public const byte PublisherSlotMask = 0x3F;

    /// <summary>HipDropHideObj applied from remote slot.</summary>
    public const byte HipDropHideObjFlag = 0x80;

    /// <summary>HipDropBathtub grip applied on remote host.</summary>
    public const byte BathtubGripFlag = 0x40;

    public const byte AppearKindSimple = 0;
    public const byte AppearKindWithTime = 1;
    public const byte AppearKindWithDemo = 2;

    /// <summary>Viewers always use the simple appear kind, whatever was published.</summary>
    public static byte ViewerAppearKind(byte publishedKind) => AppearKindSimple;

    /// <summary>
    /// These are fixed policy and return false for every caller.
    /// </summary>
    public static bool ViewerMayCallFireGetStar => false;

    public static bool ViewerMayCallFireStartDemoCamera => false;

    public static bool DurableSyncType5ShineSpawned => false;

    public static bool ViewerMayCallThrowObjToFrontFromPoint => false;

    public static bool ViewerMayCallMushroomMakeObjAppeared => false;

    /// <summary>
    /// A hip-drop replay on a change-stage pad or a red coin switch is forbidden.
    /// </summary>
    public static bool IsForbiddenHipDropReplay(bool isChangeStagePad, bool isRedCoinSwitch)
        => isChangeStagePad || isRedCoinSwitch;

    /// <summary>Publisher slot (low 6 bits) of HipDropCollect.Reserved; <see cref="SnapshotApplyReserved"/> passes through.</summary>
    public static byte PublisherSlot(byte reserved) =>
        reserved == SnapshotApplyReserved ? SnapshotApplyReserved : (byte)(reserved & PublisherSlotMask);

    /// <summary>
    /// A slot is expected in 0–63. Slot 5 tags to 0x85 (hide-obj) or 0x45 (grip), and PublisherSlot
    /// of either gives back 5. The placeholder 255 is never tagged.
    /// </summary>
    public static byte TagHipDropHideObj(byte slot) =>
        slot == SnapshotApplyReserved ? SnapshotApplyReserved : (byte)(slot | HipDropHideObjFlag);

    public static byte TagBathtubGrip(byte slot) =>
        slot == SnapshotApplyReserved ? SnapshotApplyReserved : (byte)(slot | BathtubGripFlag);

    /// <summary>
    /// 255 has both flag bits set. Without the explicit check, the placeholder would read as both
    /// kinds.
    /// </summary>
    public static bool IsHipDropHideObj(byte reserved) =>
        reserved != SnapshotApplyReserved && (reserved & HipDropHideObjFlag) != 0;

    public static bool IsBathtubGrip(byte reserved) =>
        reserved != SnapshotApplyReserved && (reserved & BathtubGripFlag) != 0;

    public static bool IsSnapshotHipDrop(byte reserved) =>
        IsHipDropHideObj(reserved) || IsBathtubGrip(reserved);

    public static bool ShouldCapStage(int entryCount, int maxPerStage) => entryCount >= maxPerStage;
}
