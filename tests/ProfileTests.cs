/*
 * Checks update manifests built from mod API JSON, the game profile registry and the per-profile
 * rule tables. ModApi is one mod listing shared by the manifest and file-selection tests.
 * TryBuildManifest takes that JSON, a version line and an optional feed JSON, and either fills a
 * manifest or returns false with a reason. The profile tests look profiles up by id, boot id,
 * short name and free text. The policy tests call static rules with fixed inputs and compare the
 * results.
 */
using System.Text;

namespace MIRETO.Tests;

/// <summary>Update feed, game profiles, module identities and per-profile patch gates.</summary>
public sealed class ProfileTests
{
    private const string ModApi = """
        {"_sProfileUrl": "https://gamebanana.com/mods/1",
         "_aFiles": [
           {"_idRow": 1, "_sFile": "BSMSO_2.0_b190.zip", "_sDownloadUrl": "https://gamebanana.com/dl/190", "_nFilesize": 900, "_tsDateAdded": 10, "_sMd5Checksum": " ABC "},
           {"_idRow": 2, "_sFile": "BSMSO_2.0_b192.zip", "_sDownloadUrl": "https://gamebanana.com/dl/192", "_nFilesize": 1000, "_tsDateAdded": 20},
           {"_idRow": 3, "_sFile": "BSMSO_2.0_b193.zip", "_sDownloadUrl": "https://gamebanana.com/dl/193", "_bIsArchived": true},
           {"_idRow": 4, "_sFile": "BSMSO_1.1_b300.zip", "_sDownloadUrl": "https://gamebanana.com/dl/300"},
           {"_idRow": 5, "_sFile": "latest-build.json", "_sDownloadUrl": "https://gamebanana.com/dl/feed"}
         ]}
        """;

    [Fact]
    public void ManifestFromTheModApiAlonePicksTheNewestBuildOfTheLine()
    {
        Assert.True(GameBananaModUpdateSource.TryBuildManifest(ModApi, "2.0", out var manifest, out _));

        Assert.Equal(192, manifest!.ModBuildId);
        Assert.Equal("https://gamebanana.com/dl/192", manifest.DownloadUrl);
        // The package version joins the line and the build id, so 2.0 and 192 give 2.0.192.
        Assert.Equal("2.0.192", manifest.PackageVersion);
        Assert.Equal(1000, manifest.SizeBytes);
        Assert.Equal("https://gamebanana.com/mods/1", manifest.ReleaseNotesUrl);
    }

    [Fact]
    public void FeedBuildTakesTheMatchingZip()
    {
        // The feed names build 190, and its downloadUrl is the mod page rather than a zip.
        const string feed = """{"modBuildId": 190, "versionLabel": "2.0", "downloadUrl": "https://gamebanana.com/mods/1"}""";

        Assert.True(GameBananaModUpdateSource.TryBuildManifest(ModApi, "2.0", out var manifest, out _, feed));

        Assert.Equal(190, manifest!.ModBuildId);
        // The listing's zip for build 190 replaces the page URL given by the feed.
        Assert.Equal("https://gamebanana.com/dl/190", manifest.DownloadUrl);
        // The MD5 comes back trimmed and lower-cased from " ABC ".
        Assert.Equal("abc", manifest.Md5);
        Assert.Equal(900, manifest.SizeBytes);
        // Only an MD5 is present, and CanApplyInApp is false. The parse test below shows it true
        // once a sha256 is given.
        Assert.False(manifest.CanApplyInApp);
    }

    [Fact]
    public void MismatchingPageBuildIsReportedWithoutADownload()
    {
        // Build 195 has no zip in the listing. A manifest still comes back, with no download and a
        // message naming 195 and the newest zip's build, 192.
        Assert.True(GameBananaModUpdateSource.TryBuildManifest(ModApi, "2.0", out var manifest, out _, """{"modBuildId": 195}"""));

        Assert.Null(manifest!.DownloadUrl);
        Assert.Contains("build 195", manifest.Message);
        Assert.Contains("build 192", manifest.Message);
    }

    /// <summary>
    /// Each row makes TryBuildManifest fail at a different step, and the reason says which. The
    /// steps are empty input, bad JSON, _aFiles not an array, no download URL, no build id in the
    /// file name, and only a zip from another line.
    /// </summary>
    [Theory]
    [InlineData("", "Empty")]
    [InlineData("{", "Invalid")]
    [InlineData("{\"_aFiles\": 3}", "no _aFiles")]
    [InlineData("{\"_aFiles\": [{\"_sFile\": \"a.zip\"}]}", "no downloadable")]
    [InlineData("{\"_aFiles\": [{\"_sFile\": \"BSMSO_2.0.zip\", \"_sDownloadUrl\": \"https://x/a.zip\"}]}", "no build id")]
    [InlineData("{\"_aFiles\": [{\"_sFile\": \"BSMSO_1.1_b300.zip\", \"_sDownloadUrl\": \"https://x/a.zip\"}]}", "No GameBanana zip")]
    public void ManifestRefusalsSayWhy(string json, string detail)
    {
        Assert.False(GameBananaModUpdateSource.TryBuildManifest(json, "2.0", out var manifest, out var why));
        Assert.Null(manifest);
        Assert.Contains(detail, why);
    }

    [Fact]
    public void ManifestParseIsTrueOnlyForAJsonObject()
    {
        // Only a JSON object parses. Blank text, truncated JSON, null and an array all fail.
        Assert.True(LauncherUpdateManifest.TryParse("""{"modBuildId": 7, "sha256": "00"}""", out var m));
        Assert.Equal(7, m!.ModBuildId);
        Assert.True(m.CanApplyInApp);
        Assert.False(LauncherUpdateManifest.TryParse(" ", out _));
        Assert.False(LauncherUpdateManifest.TryParse("{\"modBuildId\": ", out _));
        Assert.False(LauncherUpdateManifest.TryParse("null", out _));
        Assert.False(LauncherUpdateManifest.TryParse("[1]", out _));
    }

    [Theory]
    [InlineData("697699", 697699)]
    [InlineData("https://gamebanana.com/mods/42", 42)]
    [InlineData("https://gamebanana.com/apiv11/Mod/43?x=1", 43)]
    [InlineData("https://example.com/mods/44", 0)]
    [InlineData("-5", 0)]
    public void ModIdsComeFromIdsAndModUrls(string text, int id)
    {
        // Success is expected exactly when id is nonzero, and modId is compared only then. A bare
        // number or a mod-page or API URL on the mod site gives the id. Another host or a negative
        // number fails.
        Assert.Equal(id != 0, GameBananaModUpdateSource.TryExtractModId(text, out var modId));
        Assert.Equal(id, id != 0 ? modId : 0);
    }

    [Fact]
    public void ZipSelectionAndPageUrls()
    {
        var files = GameBananaModUpdateSource.ParseFiles(ModApi);
        // ParseFiles returns four of the five listing rows, and the feed JSON is among them.
        Assert.Equal(4, files.Count);
        Assert.Equal("latest-build.json", GameBananaModUpdateSource.FindFeedFile(files)!.Value.FileName);
        Assert.Equal("BSMSO_1.1_b300.zip", GameBananaModUpdateSource.SelectBestZip(files, null)!.Value.FileName);
        Assert.Null(GameBananaModUpdateSource.SelectBestZip(files, "3.0"));
        Assert.Null(GameBananaModUpdateSource.SelectZipMatchingBuildId(files, "2.0", 300));
        Assert.True(GameBananaModUpdateSource.IsDirectPackageDownloadUrl("https://x.org/a.zip?x=1"));
        Assert.False(GameBananaModUpdateSource.IsDirectPackageDownloadUrl("ftp://x.org/a.zip"));
        Assert.True(GameBananaModUpdateSource.IsGameBananaModPageUrl("https://gamebanana.com/mods/5"));
        Assert.False(GameBananaModUpdateSource.IsGameBananaModPageUrl("https://gamebanana.com/dl/5"));
        // A name with build b12 beside version 2.0.49 is refused. A name without a build takes 195
        // from the last part of its version.
        Assert.False(GameBananaModUpdateSource.TryResolveModBuildId(new(0, "BSMSO_b12.zip", "", 0, 0, "2.0.49", null), out _));
        Assert.True(GameBananaModUpdateSource.TryResolveModBuildId(new(0, "BSMSO.zip", "", 0, 0, "2.0.195", null), out var b) && b == 195);
    }

    [Fact]
    public void ProfilesAreFoundByIdBootIdShortNameAndText()
    {
        // Manhunt has no registered profile, while GetByIdOrDefault sends an unknown numeric id to
        // Vanilla.
        Assert.Same(GameCompatRegistry.MarioSunset, GameCompatRegistry.TryGetById(GameProfileId.MarioSunset));
        Assert.Null(GameCompatRegistry.TryGetById(GameProfileId.Manhunt));
        Assert.Same(GameCompatRegistry.Vanilla, GameCompatRegistry.GetByIdOrDefault(999));
        // GMSE90 resolves to Vanilla, while lower-case gmse01 returns null.
        Assert.Same(GameCompatRegistry.Vanilla, GameCompatRegistry.FindByBootGameId("GMSE90"));
        Assert.Same(GameCompatRegistry.MarioEclipse, GameCompatRegistry.FindByBootGameId(EclipseIdentity.BootGameId));
        Assert.Null(GameCompatRegistry.FindByBootGameId("gmse01"));
        // Short names are trimmed before matching. TryParse ignores case, takes a numeric id as
        // text, and accepts sunset for MarioSunset. It returns null for EclipseManhunt, 99 and
        // null.
        Assert.Same(GameCompatRegistry.MarioTropicalFreeze, GameCompatRegistry.FindByShortName(" TropicalFreeze "));
        Assert.Same(GameCompatRegistry.SmsRandomizer, GameCompatRegistry.TryParse("smsrandomizer"));
        Assert.Same(GameCompatRegistry.MarioEclipse, GameCompatRegistry.TryParse(" 1 "));
        Assert.Same(GameCompatRegistry.MarioSunset, GameCompatRegistry.TryParse("sunset"));
        Assert.Null(GameCompatRegistry.TryParse("EclipseManhunt"));
        Assert.Null(GameCompatRegistry.TryParse("99"));
        Assert.Null(GameCompatRegistry.TryParse(null));
        // Every boot id leads back to its own profile.
        Assert.All(GameCompatRegistry.All, p => Assert.All(p.BootGameIds, id => Assert.Same(p, GameCompatRegistry.FindByBootGameId(id))));
        Assert.Equal("Modules/SunsetModule.kxe", GameCompatRegistry.MarioSunset.VersionProbeModuleFile);
        Assert.Equal(["TropicalFreeze.kxe"], GameCompatRegistry.MarioTropicalFreeze.IdentityModModules);
    }

    [Fact]
    public void BridgeMaskFollowsTheSyncSwitches()
    {
        // Vanilla turns on all six collectible bridge flags.
        Assert.Equal(BridgeFlags.SyncShine | BridgeFlags.SyncBlueCoin | BridgeFlags.SyncEvent | BridgeFlags.SyncStory
            | BridgeFlags.SyncMission | BridgeFlags.SyncSecret, GameCompatRegistry.Vanilla.CollectibleBridgeFlagMask);
        // Shine and blue coin sync are off here. Plaza hub alone gives SyncEvent and SyncStory,
        // both switches off give an empty mask, and the hub-only profile does not allow
        // collectible sync.
        var hubOnly = Profile(story: false, hub: true);
        Assert.Equal(BridgeFlags.SyncEvent | BridgeFlags.SyncStory, hubOnly.CollectibleBridgeFlagMask);
        Assert.Equal(BridgeFlags.None, Profile(story: false, hub: false).CollectibleBridgeFlagMask);
        Assert.False(hubOnly.AllowsCollectibleSync);
    }

    /// <summary>
    /// A profile with every list empty and most switches off, so that only the story and plaza hub
    /// switches vary between calls.
    /// </summary>
    private static GameCompatProfile Profile(bool story, bool hub) => new()
    {
        Id = GameProfileId.VanillaSms, DisplayName = "", ShortName = "", BootGameIds = [], BseRegisteredModuleName = null,
        IdentityModModules = [], BlockingModModules = [], OptionalModModules = [], RequiredRuntimeFiles = [],
        VersionProbeModuleFile = null, VersionProbeModuleName = null, PatchGameIdentityOnLaunch = false,
        AllowFlagSync = true, AllowShineSync = false, AllowBlueCoinSync = false, AllowStoryFlagSync = story,
        AllowPlazaHubFlagSync = hub, AllowObjectSync = false, AllowProgressSync = true, CollectibleSyncOffReason = null,
        ValidateWarpsAgainstCatalog = false, NormalizeEpisodesAgainstVanillaTables = false, MaxShineCount = 0, LevelCatalogFileName = "",
    };

    [Fact]
    public void IdentitiesTellTheirModulesApart()
    {
        // Name checks accept a full path and the short SMSR form. They reject other modules' names
        // that contain the same words.
        Assert.True(RandomizerIdentity.FileNameLooksLikeRandomizer(@"C:\mods\SMS_Randomizer.kxe"));
        Assert.True(RandomizerIdentity.FileNameLooksLikeRandomizer("SMSR.kxe"));
        Assert.False(RandomizerIdentity.FileNameLooksLikeRandomizer("TropicalFreezeRandomizer.kxe"));
        Assert.True(SunsetIdentity.FileNameLooksLikeSunset("SunsetModule.dll"));
        Assert.False(SunsetIdentity.FileNameLooksLikeSunset("SuperMarioSunset_randomizer.kxe"));
        Assert.False(SunsetIdentity.FileNameLooksLikeSunset("TropicalFreeze.kxe"));
        Assert.True(TropicalFreezeIdentity.FileNameLooksLikeTropicalFreeze("FreezeModule.kxe"));
        Assert.False(TropicalFreezeIdentity.FileNameLooksLikeTropicalFreeze("SunsetModule.kxe"));
        Assert.True(TropicalFreezeIdentity.InternalNameLooksLikeTropicalFreeze("super mario tropical freeze"));

        // Byte scans look for a marker inside raw content. The plain phrase "tropical freeze" is
        // not a match, and an empty array gives false.
        Assert.True(SunsetIdentity.BytesContainIdentityMarker(Encoding.ASCII.GetBytes("\0\x01SunsetFilter\0")));
        Assert.False(TropicalFreezeIdentity.BytesContainIdentityMarker(Encoding.ASCII.GetBytes("tropical freeze")));
        Assert.True(RandomizerIdentity.BytesContainIdentityMarker(Encoding.ASCII.GetBytes("xx sms.randomizer xx")));
        Assert.False(RandomizerIdentity.BytesContainIdentityMarker([]));
    }

    [Fact]
    public void PatchGatesSplitManhuntFamilyAndLiteProfiles()
    {
        // Each gate answers yes or no for a profile id. For example, ManhuntLite gets the hip-drop
        // vtables gate and Manhunt does not.
        Assert.True(DolPatchPolicy.SkipVanillaGmse01Patches(GameProfileId.EclipseManhuntLite));
        Assert.False(DolPatchPolicy.SkipVanillaGmse01Patches(GameProfileId.MarioEclipse));
        Assert.False(DolPatchPolicy.AllowManhuntSprayBlScan(GameProfileId.Manhunt));
        Assert.True(DolPatchPolicy.AllowHipDropObjectVtables(GameProfileId.ManhuntLite));
        Assert.False(DolPatchPolicy.AllowHipDropObjectVtables(GameProfileId.Manhunt));
        Assert.True(DolPatchPolicy.AllowFireStreamingMovieGate(GameProfileId.Manhunt));
        Assert.False(DolPatchPolicy.AllowSmoDiveAndBurstCancel(GameProfileId.ManhuntLite));
        Assert.False(DolPatchPolicy.AllowHangFenceNopGecko(GameProfileId.VanillaSms));

        // A timer of 300 is pinned to 40, and 12 stays 12. A timer of 40 against 40 does not allow
        // shimmying.
        Assert.Equal(40, LedgeHangPolicy.PinnedHangTimer(300));
        Assert.Equal(12, LedgeHangPolicy.PinnedHangTimer(12));
        Assert.False(LedgeHangPolicy.HangTimerAllowsShimmy(40, 40));
        Assert.True(MenuSpeedPolicy.AllowFallbackDolPatches(GameProfileId.EclipseManhunt));
        // At FaderFrameRate the multiplier is 4/3, and a zero rate gives 1.
        Assert.Equal(4f / 3f, MenuSpeedPolicy.FaderMultiplier(MenuSpeedPolicy.FaderFrameRate, 0, false));
        Assert.Equal(1f, MenuSpeedPolicy.FaderMultiplier(0f, 1, false));
        // 40 frames at speed 3 is 13.33, which comes out as 13.
        Assert.Equal(13, MenuSpeedPolicy.ShineSelectFrames(40, 3f));
    }
}
