/*
 * Checks the stageArc.bin reader and merger, custom stage ids and gates, the random level picker's
 * pool and cooldown, hip-drop smash rules, stage and music routing, warp list rows and JSON data
 * rows. StageArc, Sized and NameRef build archives byte by byte, so the merge tests compare parsed
 * results against known input. Courses is one fixed catalog shared by the picker tests, and course
 * 3 is built without Warpable set.
 */
using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using SMSO.Net.CustomStages;

namespace MIRETO.Tests;

/// <summary>Custom stages, random levels, hip-drop smash, routing and data rows.</summary>
public sealed class StageTests
{
    /// <summary>
    /// Writes a big-endian 16-bit value. The cast keeps only the low 16 bits.
    /// </summary>
    private static byte[] U16(int v) { var b = new byte[2]; BinaryPrimitives.WriteUInt16BigEndian(b, (ushort)v); return b; }

    /// <summary>
    /// A name reference: key code, length and ASCII text, first for the type, then for the name.
    /// </summary>
    private static byte[] NameRef(string type, string name) =>
        [.. U16(StageArcBin.CalcKeyCode(type)), .. U16(type.Length), .. Encoding.ASCII.GetBytes(type),
         .. U16(StageArcBin.CalcKeyCode(name)), .. U16(name.Length), .. Encoding.ASCII.GetBytes(name)];

    /// <summary>
    /// Prefixes a 4-byte big-endian size that counts those 4 bytes as well as the body, so a
    /// 10-byte body gives size 14.
    /// </summary>
    private static byte[] Sized(byte[] body)
    {
        byte[] chunk = [0, 0, 0, 0, .. body];
        BinaryPrimitives.WriteUInt32BigEndian(chunk, (uint)chunk.Length);
        return chunk;
    }

    /// <summary>A stageArc.bin as the game lays it out: root, one stage, its area tables.</summary>
    private static byte[] StageArc(params byte[][] areas) =>
        Sized([.. NameRef("GroupObj", "root"), 0, 0, 0, 1,
               .. Sized([.. NameRef("GroupObj", "stage"), 0, 0, 0, (byte)areas.Length, .. areas.SelectMany(a => a)])]);

    [Fact]
    public void CustomAreasMergeIntoTheStageTable()
    {
        // Two areas: airport with one episode and an empty dolpic table.
        var source = StageArc(
            StageArcBin.BuildSingleEpisodeTable("airport", "Airstrip", "airport0.arc"),
            StageArcBin.BuildEmptyTable("dolpic"));

        // Asks for a custom area at index 3 with an empty episode name and a .szs archive, with
        // padUntilExclusive 2.
        var merged = StageArcBin.EnsureCustomAreas(source,
            new Dictionary<byte, StageArcBin.AreaEpisode> { [3] = new("", StageArcBin.ToArchiveNameWithArc("kitchen.szs")) },
            padUntilExclusive: 2, out var stats);

        // The gap at index 2 holds the pad table. The new area is named BSMSO Tag Stage 0, its
        // episode defaults to Episode 1, and its archive becomes kitchen.arc.
        var parsed = StageArcBin.Parse(merged);
        Assert.Equal(new StageArcBin.StageArcMergeStats(2, 4, 2, 1, 0), stats);
        Assert.Equal(["airport", "dolpic", StageArcBin.PadTableName, "BSMSO Tag Stage 0"], parsed.Areas.Select(a => a.Name));
        Assert.Equal(new StageArcBin.AreaEpisode("Airstrip", "airport0.arc"), parsed.Areas[0].Episodes.Single());
        Assert.Equal(new StageArcBin.AreaEpisode("Episode 1", "kitchen.arc"), parsed.Areas[3].Episodes.Single());
        // The untouched first area is byte for byte the same as in the source.
        Assert.Equal(parsed.AreaBlobs[0], StageArcBin.Parse(source).AreaBlobs[0]);

        // Merging into the result again at index 1 keeps four areas and leaves the blobs from
        // index 2 on unchanged.
        var remerged = StageArcBin.Parse(StageArcBin.EnsureCustomAreas(merged,
            new Dictionary<byte, StageArcBin.AreaEpisode> { [1] = new("Tag", "kitchen.arc") }, padUntilExclusive: 0, out stats));
        Assert.Equal(new StageArcBin.StageArcMergeStats(4, 4, 0, 0, 1), stats);
        Assert.Equal(parsed.AreaBlobs.Skip(2), remerged.AreaBlobs.Skip(2));
    }

    [Fact]
    public void StageArcRefusesBadInput()
    {
        var source = StageArc(StageArcBin.BuildEmptyTable("a"));
        // Parse rejects a cut to 6 bytes, one extra byte after the root chunk, and 4 stray bytes
        // inside the stage chunk.
        Assert.Throws<InvalidDataException>(() => StageArcBin.Parse(source.AsSpan(0, 6)));
        Assert.Throws<InvalidDataException>(() => StageArcBin.Parse([.. source, 0]));
        var trailing = StageArc([.. StageArcBin.BuildEmptyTable("a"), 0, 0, 0, 0]);
        Assert.Throws<InvalidDataException>(() => StageArcBin.Parse(trailing));
        // BuildSingleEpisodeTable refuses a .szs archive name, and EnsureCustomAreas refuses an
        // empty area map.
        Assert.Throws<ArgumentException>(() => StageArcBin.BuildSingleEpisodeTable("t", "e", "kitchen.szs"));
        Assert.Throws<ArgumentException>(() => StageArcBin.EnsureCustomAreas(source, new Dictionary<byte, StageArcBin.AreaEpisode>(), 0, out _));
        // The key code of "ab" is 389. The stem is trimmed and loses a trailing .arc but keeps
        // .szs.
        Assert.Equal(389, StageArcBin.CalcKeyCode("ab"));
        Assert.Equal("x.szs", StageArcBin.NormalizeArchiveStem(" x.szs.arc "));
    }

    [Fact]
    public void CustomStageIdsAndGates()
    {
        // The shipped tag stages equal the ids 0 to 255 that IsTagStage accepts, in ascending
        // order.
        Assert.Equal(CustomStageIds.EnumerateShippedTagStages(), Enumerable.Range(0, 256).Select(i => (byte)i).Where(CustomStageIds.IsTagStage));
        // Courses 97 and 13 are not blocked, and 95 gets a message naming it.
        Assert.Null(CustomStageIds.UnshippedWarpBlock(97));
        Assert.Null(CustomStageIds.UnshippedWarpBlock(13));
        Assert.Contains("course 95", CustomStageIds.UnshippedWarpBlock(95));
        // Backslashes, a leading separator, capital letters and a trailing slash still count as
        // the retail layout. The two scene/map paths alone do not.
        Assert.True(CustomStageLoadPolicy.ArchiveHasRetailMapLayout([@"\Scene\Map\scene.bin", "map/map.col", "scene/map/map/map.bmd/"]));
        Assert.False(CustomStageLoadPolicy.ArchiveHasRetailMapLayout(["scene/map/scene.bin", "scene/map/map.col"]));
        Assert.True(CustomStageInstallPolicy.InstallOnWorkspace(true));
    }

    /// <summary>
    /// Builds a warpable course with one entry per episode id.
    /// </summary>
    private static CourseEntry Course(byte id, params byte[] episodes) =>
        new() { CourseId = id, Warpable = true, Episodes = episodes.Select(e => new EpisodeEntry { EpisodeId = e }).ToList() };

    private static readonly List<CourseEntry> Courses =
        [Course(1, 7), Course(5, 7), Course(6, 6), Course(13, 7), Course(61, 4), Course(65, 0), Course(93, 7), Course(2, 1),
         new CourseEntry { CourseId = 3, Episodes = [new EpisodeEntry { EpisodeId = 7 }] }];

    [Fact]
    public void HideSeekPoolKeepsPinnedWarpsAndResetsTheCooldown()
    {
        var pins = HideSeekRandomLevelPicker.CreateSessionEpisodeOverrides(includeEclipsePins: true);
        var used = new HashSet<byte>();

        // With the session pins the pool is 1, 6, 13 and 61. With only the 61 to 4 pin it is 1 and
        // 61, and tagStagesOnly leaves 93.
        Assert.Equal([1, 6, 13, 61], HideSeekRandomLevelPicker.BuildPool(Courses, used, pins).Select(c => c.CourseId));
        Assert.Equal([1, 61], HideSeekRandomLevelPicker.BuildPool(Courses, used, new Dictionary<byte, byte> { [61] = 4 }).Select(c => c.CourseId));
        Assert.Equal([93], HideSeekRandomLevelPicker.BuildPool(Courses, used, pins, tagStagesOnly: true).Select(c => c.CourseId));

        // Picking 1, 6 and 13 at their target episodes leaves 61. Picking 61 as well empties the
        // pool, so the used set is cleared and four courses are offered again.
        foreach (var c in new[] { Courses[0], Courses[2], Courses[3] })
            HideSeekRandomLevelPicker.RememberPick(used, c.CourseId, HideSeekRandomLevelPicker.TargetEpisode(c, pins), pins);
        Assert.Equal([61], HideSeekRandomLevelPicker.BuildPool(Courses, used, pins).Select(c => c.CourseId));
        HideSeekRandomLevelPicker.RememberPick(used, 61, 4, pins);
        Assert.Equal(4, HideSeekRandomLevelPicker.BuildPool(Courses, used, pins).Count);
        Assert.Empty(used);
    }

    [Fact]
    public void CooldownKeysAndTargetEpisodes()
    {
        var pins = HideSeekRandomLevelPicker.CreateStandardEpisodeOverrides();
        // With the standard pins, course 6 episode 6 keys as 6, and without pins as 7. Course 2
        // episode 7 keys as 2.
        Assert.Equal(6, HideSeekRandomLevelPicker.CooldownKey(6, 6, pins));
        Assert.Equal(7, HideSeekRandomLevelPicker.CooldownKey(6, 6));
        Assert.Equal(2, HideSeekRandomLevelPicker.CooldownKey(2, 7, pins));
        // Course 62 given only as an id targets 0. As a course with episodes 4 and 9 it targets 4,
        // and course 20 targets 7.
        Assert.Equal(0, HideSeekRandomLevelPicker.TargetEpisode(62, pins));
        Assert.Equal(4, HideSeekRandomLevelPicker.TargetEpisode(Course(62, 4, 9), pins));
        Assert.Equal(7, HideSeekRandomLevelPicker.TargetEpisode(20, pins));
        // Course 9 episode 5 is sent to another course, while episode 4 stays at 9, 4.
        Assert.True(LevelCatalog.TryResolveWarpDestination(9, 5, out var dest, out _) && dest != 9);
        LevelCatalog.ResolveWarpDestination(9, 4, out dest, out var destEp);
        Assert.Equal((9, 4), (dest, destEp));
    }

    [Fact]
    public void RemoteHipDropBreaksOnlyWhatItMay()
    {
        // A wood box breaks under a normal pound. The super block needs a super pound, and the
        // kill flag alone is not enough. The bathtub grip and the blue coin do not break even with
        // both. A brick breaks with the kill flag, and a wood box named sand_block does not break.
        Assert.True(RemoteHipDropSmashPolicy.IsSmashable(RemoteHipDropSmashPolicy.WoodBoxId, 0, superPound: false));
        Assert.False(RemoteHipDropSmashPolicy.IsSmashable(RemoteHipDropSmashPolicy.SuperHipDropBlockId, RemoteHipDropSmashPolicy.MapObjHipDropKillFlag, false));
        Assert.True(RemoteHipDropSmashPolicy.IsSmashable(RemoteHipDropSmashPolicy.SuperHipDropBlockId, 0, superPound: true));
        Assert.False(RemoteHipDropSmashPolicy.IsSmashable(BathtubGripPolicy.BathtubGripId, RemoteHipDropSmashPolicy.MapObjHipDropKillFlag, true));
        Assert.False(RemoteHipDropSmashPolicy.IsSmashable(RemoteHipDropSmashPolicy.CoinBlueId, RemoteHipDropSmashPolicy.MapObjHipDropKillFlag, true));
        Assert.True(RemoteHipDropSmashPolicy.IsSmashable(RemoteHipDropSmashPolicy.BrickBlockId, RemoteHipDropSmashPolicy.MapObjHipDropKillFlag, false));
        Assert.False(RemoteHipDropSmashPolicy.IsSmashable(RemoteHipDropSmashPolicy.WoodBoxId, 0, false, "sand_block"));
        // PoundFall at -65 looks like a super pound. With the windup animation at -80, the descent
        // does not count as a smash.
        Assert.True(RemoteHipDropSmashPolicy.LooksSuperPound(RemoteHipDropSmashPolicy.StatePoundFall, 0, -65f));
        Assert.False(RemoteHipDropSmashPolicy.IsDescendingSmash(RemoteHipDropSmashPolicy.StatePoundFall, RemoteHipDropSmashPolicy.WindupAnimId, -80f));
        Assert.True(RemoteHipDropSmashPolicy.SweptOntoCrate(0, 400, 0, 0, -100, 0, 0, 0, 0, 0, 0));
        Assert.False(RemoteHipDropSmashPolicy.ObjectInPoundFootprint(126, 0, 0, 0, 0, 0, 0, 0));

        // A bathtub-grip tag for slot 5 reads back as that kind and slot, and not as a hip-drop
        // hide object.
        var tag = VisitObjectPolicy.TagBathtubGrip(5);
        Assert.True(VisitObjectPolicy.IsBathtubGrip(tag) && !VisitObjectPolicy.IsHipDropHideObj(tag));
        Assert.Equal(5, VisitObjectPolicy.PublisherSlot(tag));
        Assert.False(VisitObjectPolicy.IsSnapshotHipDrop(VisitObjectPolicy.SnapshotApplyReserved));
    }

    [Fact]
    public void StageMovesAndMusicFollowTheArea()
    {
        // Bianco Hills (shine world 2) area to area is a move; a new world asks for the episode.
        Assert.Equal(EclipseMoveStageRouting.Outcome.MoveStage, EclipseMoveStageRouting.ResolveUnsetEpisode(2, 1, 20, 2, 2, false));
        // A true last argument turns the same move into an episode select. Area Roof moves even
        // across worlds, and -1 as the fifth argument also moves.
        Assert.Equal(EclipseMoveStageRouting.Outcome.EpisodeSelect, EclipseMoveStageRouting.ResolveUnsetEpisode(2, 1, 20, 2, 2, false, true));
        Assert.Equal(EclipseMoveStageRouting.Outcome.EpisodeSelect, EclipseMoveStageRouting.ResolveUnsetEpisode(2, 1, 3, 2, 3, false));
        Assert.Equal(EclipseMoveStageRouting.Outcome.MoveStage, EclipseMoveStageRouting.ResolveUnsetEpisode(2, 1, (byte)StageArea.Roof, 2, 3, false));
        Assert.Equal(EclipseMoveStageRouting.Outcome.MoveStage, EclipseMoveStageRouting.ResolveUnsetEpisode(2, 1, 3, 2, -1, false));

        // Id 19 uses the msbgn path and 1024 does not. Going from 65 to 64 must stop the hotel
        // interior music.
        Assert.True(ExMusicRouting.UsesMsbgn(19));
        Assert.False(ExMusicRouting.UsesMsbgn(1024));
        Assert.True(ExMusicRouting.MustStopHotelInteriorMusicOnLeave(65, 64));
        // The intro skip turns pad flags 0x0011 into 0x0002, while the pause menu turns them into
        // 0x0003.
        Assert.Equal(0x0002, ExMusicRouting.PlayablePadFlagsAfterIntroSkip(0x0011));
        Assert.True(ExMusicRouting.MustCompleteLauncherWarpIntroSkip(true, 0, false, true));
        // A third argument of 255 falls back to the second one, 3. Otherwise the third is used, 5.
        Assert.Equal(5, HotelSoundEpisodePolicy.SoundEpisode(7, 3, 5));
        Assert.Equal(3, HotelSoundEpisodePolicy.SoundEpisode(7, 3, 255));
        Assert.Equal(HotelFloorPolicy.Floor3, HotelFloorPolicy.FloorIndexFromCube(0, [0x82, 0x51, 0x8A, 0x4B, 0]));
        Assert.Equal(HotelFloorPolicy.Floor4, HotelFloorPolicy.ResolveRemoteFloor(-1, 1, true, 2));
        Assert.False(HotelFloorPolicy.ShouldClampCameraBelowAttic(7, 1, true, 100, true, 200));
        // 12 with an unset 0xFF episode loads episode 7, while 3 stays unset.
        Assert.Equal(7, SunsetFestivalMapping.ResolveUnsetLoadEpisode(12, 0xFF));
        Assert.Equal(0xFF, SunsetFestivalMapping.ResolveUnsetLoadEpisode(3, 0xFF));
        Assert.Equal(0x0003, ZMenuPolicy.PlayablePadFlags(0x0011, ZMenuPolicy.StatePauseMenu));
        // 480 with the flag set aborts the stuck menu, and 479 with the flag clear does not.
        Assert.True(ZMenuPolicy.ShouldAbortStuckZMenu(true, 480, true, 8));
        Assert.False(ZMenuPolicy.ShouldAbortStuckZMenu(true, 479, false, 8));
    }

    [Fact]
    public void WarpRowsSortAndShortenThroughTheListEntry()
    {
        var eclipse = new WarpCourseListItem(new CourseEntry { DisplayName = "Erto Rock — Cave" }, "Erto Rock");
        var plaza = new WarpCourseListItem(new CourseEntry { DisplayName = "Delfino Plaza" }, "Delfino Plaza");
        var odd = new WarpCourseListItem(new CourseEntry { DisplayName = "Somewhere" }, "unknown");
        IWarpListEntry[] rows = [odd, eclipse, plaza, new WarpWorldListItem("World 1")];

        // Rows sort by SortOrder, then WithinOrder. The array itself keeps its own order, world
        // row included.
        var ordered = rows.OfType<WarpCourseListItem>().OrderBy(r => r.SortOrder).ThenBy(r => r.WithinOrder).Select(r => r.DisplayName);

        Assert.Equal(["Delfino Plaza", "Erto Rock — Cave", "Somewhere"], ordered);
        Assert.Equal(["Somewhere", "Erto Rock — Cave", "Delfino Plaza", "World 1"], rows.Select(r => r.DisplayName));
        // ShortName keeps the text after the dash. With nothing after the dash, ShortenStageName
        // returns its input.
        Assert.Equal("Cave", eclipse.ShortName);
        Assert.Equal((2, 0), (eclipse.WithinOrder, plaza.WithinOrder));
        Assert.Equal("A — ", WarpCourseListItem.ShortenStageName("A — "));
    }

    [Fact]
    public void DataRowsReadFromJson()
    {
        // Web defaults read camelCase property names without regard to case.
        var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var root = JsonSerializer.Deserialize<LevelRoot>(
            """{"courses": [{"courseId": 2, "displayName": "Bianco Hills", "warpable": true, "episodes": [{"episodeId": 1, "displayName": "Road"}]}]}""", web)!;
        var names = JsonSerializer.Deserialize<List<EpisodeNameEntry>>(
            """[{"courseId": 2, "episodeId": 1, "expectedScenario": 4, "title": "T"}, {"courseId": 3}]""", web)!;
        var roster = JsonSerializer.Deserialize<PlayerRosterEntry>("""{"slot": 1, "username": "p", "state": 1}""", web)!;

        Assert.Equal("Road", root.Courses.Single().Episodes.Single().DisplayName);
        // A missing courses array gives an empty list. An entry with only courseId gets format
        // numbered and no expected scenario. State 1 reads as Active and counts as connected.
        Assert.Empty(JsonSerializer.Deserialize<LevelRoot>("{}", web)!.Courses);
        Assert.Equal((byte?)4, names[0].ExpectedScenario);
        Assert.Equal(("numbered", (byte?)null), (names[1].Format, names[1].ExpectedScenario));
        Assert.Equal(DolphinState.Active, roster.State);
        Assert.True(roster.Connected);
    }
}
