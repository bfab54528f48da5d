/*
 * Reads and rewrites a big-endian binary table of named areas, each holding a list of episodes
 * that pair a display name with an archive file name. Parse walks the file once, checks every size
 * field against where reading actually stopped, and keeps each area's raw bytes so they can be
 * written back untouched. EnsureCustomAreas builds on Parse: it pads the area list with empty
 * tables, overwrites the chosen indices with freshly built one-episode tables, and hands the list
 * to Rebuild. Rebuild copies the original root and stage headers and recomputes both outer size
 * fields. Every size field counts its own four bytes, so each builder writes a zero placeholder
 * first and patches it through FinishSized.
 */
using System.Buffers.Binary;
using System.Text;

namespace SMSO.Net.CustomStages
{
    /// <summary>Replace or extend stage episode tables inside game <c>StageArc</c> table.</summary>
    public static class StageArcBin
    {
        /// <summary>
        /// AreaBlobs holds each area's complete bytes, size prefix included, in the same order as
        /// Areas, so Rebuild can write them back unchanged.
        /// </summary>
        public readonly record struct ParsedStageArc(int AreaCount, IReadOnlyList<AreaTable> Areas, IReadOnlyList<byte[]> AreaBlobs);

        public readonly record struct AreaTable(string Name, IReadOnlyList<AreaEpisode> Episodes);

        public readonly record struct AreaEpisode(string DisplayName, string ArchiveNameWithArc);

        /// <summary>
        /// PaddedEmptyTables counts every pad slot added, including slots later overwritten by a
        /// custom area. CustomAreasWritten counts custom keys at or beyond the previous area count,
        /// and CustomAreasReplaced counts those below it.
        /// </summary>
        public readonly record struct StageArcMergeStats(
            int PreviousAreaCount,
            int NewAreaCount,
            int PaddedEmptyTables,
            int CustomAreasWritten,
            int CustomAreasReplaced);

        public const string TableTypeName = "ScenarioArchiveNameTable";
        public const string EpisodeTypeName = "ScenarioArchiveName";
        public const string PadTableName = "UNUSED";
        public const string DefaultFallbackArchive = "airport0.arc";

        /// <summary>
        /// Hash of the ASCII bytes: each byte is added to three times the running value, and only
        /// the low 16 bits are kept. For "ab": 97, then 98 + 97*3 = 389. WriteNameRef writes it
        /// before each type and name string, and Parse skips these values without checking them.
        /// </summary>
        public static ushort CalcKeyCode(string value)
        {
            uint h = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(value))
                h = b + h * 3;

            return (ushort)h;
        }

        /// <summary>
        /// Layout: total size, root name pair, child count (must be 1), stage size, stage name
        /// pair, area count, then the areas. Each area is a size, a name pair, an episode count and
        /// its episodes. Each episode is a size, a name pair, a 16-bit length and an ASCII archive
        /// name. A read past the end surfaces as the exception thrown by span slicing or
        /// BinaryPrimitives, not as InvalidDataException.
        /// </summary>
        public static ParsedStageArc Parse(ReadOnlySpan<byte> data)
        {
            if (data.Length < 8)
                throw new InvalidDataException("stageArc.bin too small.");

            uint declared = BinaryPrimitives.ReadUInt32BigEndian(data);
            if (declared != data.Length)
                throw new InvalidDataException($"stageArc.bin size field {declared} != length {data.Length}.");

            int pos = 4;
            SkipNameRefHeader(data, ref pos);
            uint childCount = ReadU32(data, ref pos);
            if (childCount != 1)
                throw new InvalidDataException($"Expected 1 root child, got {childCount}.");

            int stageSize = (int)ReadU32(data, ref pos);
            // The stage size counts from the start of its own size field, four bytes before pos.
            int stageEnd = pos - 4 + stageSize;
 
            SkipNameRefHeader(data, ref pos);
            int areaCount = (int)ReadU32(data, ref pos);

            var areas = new List<AreaTable>(areaCount);
            var areaBlobs = new List<byte[]>(areaCount);

            for (int ai = 0; ai < areaCount; ai++)
            {
                int areaStart = pos;
                int areaSize = (int)ReadU32(data, ref pos);
                int areaEnd = areaStart + areaSize;
                // The blob is taken before any field is decoded, so it keeps the size prefix and
                // the area's bytes exactly as stored.
                areaBlobs.Add(data.Slice(areaStart, areaSize).ToArray());

                string areaName = ReadNameRefNameLeavingPos(data, ref pos);
                // ScenarioArchiveNameTable for this area
                int epCount = (int)ReadU32(data, ref pos);

                var episodes = new List<AreaEpisode>(epCount);
                for (int ei = 0; ei < epCount; ei++)
                {
                    int scenStart = pos;
                    int scenSize = (int)ReadU32(data, ref pos);
                    int scenEnd = scenStart + scenSize;

                    string displayName = ReadNameRefNameLeavingPos(data, ref pos);
                    ushort slen = ReadU16(data, ref pos);
                    string archive = Encoding.ASCII.GetString(data.Slice(pos, slen));
                    pos += slen;
                    // Each episode must end exactly where its size field says, so extra or missing
                    // bytes inside an episode stop parsing.
                    if (pos != scenEnd)
                        throw new InvalidDataException($"Episode {ai}/{ei} size mismatch.");

                    episodes.Add(new AreaEpisode(displayName, archive));
                }

                if (pos != areaEnd)
                    throw new InvalidDataException($"Area {ai} size mismatch.");

                areas.Add(new AreaTable(areaName, episodes));
            }

            // Both checks are needed: the stage must end where its size says, and nothing may
            // follow it in the file.
            if (pos != stageEnd)
                throw new InvalidDataException("stageArc stage payload size mismatch.");
            if (pos != data.Length)
                throw new InvalidDataException("stageArc trailing bytes.");

            return new ParsedStageArc(areaCount, areas, areaBlobs);
        }

        /// <summary>
        /// Ensures <paramref name="customAreas"/> keys exist inside area[] (padding, then optional append past array end).
        /// </summary>
        public static byte[] EnsureCustomAreas(
            ReadOnlySpan<byte> source,
            IReadOnlyDictionary<byte, AreaEpisode> customAreas,
            byte padUntilExclusive,
            out StageArcMergeStats stats)
        {
            // An empty dictionary is rejected before parsing, since Min and Max would throw on no
            // keys.
            if (customAreas.Count == 0)
                throw new ArgumentException("No custom areas to merge.", nameof(customAreas));

            byte minKey = customAreas.Keys.Min();
            byte maxKey = customAreas.Keys.Max();
            // The area array must reach both the padding limit and the highest key. Example: with
            // 30 existing areas, keys 40 and 41 and padUntilExclusive 35, desired is 42. Areas 30
            // to 41 are padded (12 pads), then 40 and 41 are overwritten, giving two appended and
            // none replaced.
            int desiredAreaCount = Math.Max(padUntilExclusive, maxKey + 1);

            ParsedStageArc parsed = Parse(source);
            var blobs = new List<byte[]>(desiredAreaCount);
            // Every existing area is kept, so the result holds at least desiredAreaCount areas.
            for (int i = 0; i < parsed.AreaCount; i++)
                blobs.Add(parsed.AreaBlobs[i]);

            byte[] pad = BuildEmptyTable(PadTableName);
            int padded = 0;
            while (blobs.Count < desiredAreaCount)
            {
                // Each pad slot gets its own copy of the empty table.
                blobs.Add(pad.ToArray());
                padded++;
            }

            int writtenAppend = 0, replaced = 0;
            foreach (var (idx, ep) in customAreas.OrderBy(kv => kv.Key))
            {
                // Table names are numbered from the smallest key, so key 40 with minimum 40
                // becomes "BSMSO Tag Stage 0".
                string tableName = $"BSMSO Tag Stage {idx - minKey}";
                byte[] blob = BuildSingleEpisodeTable(
                    tableName,
                    string.IsNullOrWhiteSpace(ep.DisplayName) ? "Episode 1" : ep.DisplayName,
                    ep.ArchiveNameWithArc);
                // Counted against the original area count, so a key that lands on a freshly padded
                // slot counts as appended.
                if (idx < parsed.AreaCount)
                    replaced++;
                else
                    writtenAppend++;

                // Every key is below desiredAreaCount, so this index always exists in blobs.
                blobs[idx] = blob;
            }

            stats = new StageArcMergeStats(parsed.AreaCount, blobs.Count, padded, writtenAppend, replaced);
            // Rebuild re-reads the root and stage headers from source instead of reusing parsed,
            // then writes the new area list after them.
            return Rebuild(source, blobs);
        }

        /// <summary>
        /// An area table with the given name and zero episodes, which Parse reads back as an area
        /// with no episodes.
        /// </summary>
        public static byte[] BuildEmptyTable(string name)
        {
            using var ms = new MemoryStream();
            WriteU32(ms, 0);
            WriteNameRef(ms, TableTypeName, name);
            WriteU32(ms, 0);
            return FinishSized(ms);
        }

        public static byte[] BuildSingleEpisodeTable(string tableName, string episodeName, string archiveNameWithArc)
        {
            // Only the suffix is checked, case-insensitively; the stem itself is not validated
            // here.
            if (string.IsNullOrWhiteSpace(archiveNameWithArc) ||
                !archiveNameWithArc.EndsWith(".arc", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Archive must end with .arc (e.g. airport0.arc).", nameof(archiveNameWithArc));

            byte[] ep = BuildEpisode(episodeName, archiveNameWithArc);
            using var ms = new MemoryStream();
            WriteU32(ms, 0);
            WriteNameRef(ms, TableTypeName, tableName);
            WriteU32(ms, 1);
            ms.Write(ep);
            return FinishSized(ms);
        }

        /// <summary>
        /// The layout matches what Parse reads for each episode: size, name pair, 16-bit length,
        /// then the ASCII archive bytes.
        /// </summary>
        public static byte[] BuildEpisode(string episodeName, string archiveNameWithArc)
        {
            using var ms = new MemoryStream();
            WriteU32(ms, 0);
            WriteNameRef(ms, EpisodeTypeName, episodeName);
            byte[] arc = Encoding.ASCII.GetBytes(archiveNameWithArc);
            if (arc.Length > 0xFFFF)
                throw new ArgumentException("Archive name too long.");

            WriteU16(ms, (ushort)arc.Length);
            ms.Write(arc);
            return FinishSized(ms);
        }

        /// <summary>
        /// Trims, then strips one ".szs" and then one ".arc", case-insensitively. So "
        /// airport0.arc.szs " gives "airport0", while "airport0.szs.arc" gives "airport0.szs".
        /// </summary>
        public static string NormalizeArchiveStem(string archiveOrStem)
        {
            string s = archiveOrStem.Trim();
            if (s.EndsWith(".szs", StringComparison.OrdinalIgnoreCase))
                s = s[..^4];
            if (s.EndsWith(".arc", StringComparison.OrdinalIgnoreCase))
                s = s[..^4];
            return s;
        }

        /// <summary>
        /// Any ".szs" or ".arc" suffix is replaced, so "airport0.szs" gives "airport0.arc".
        /// </summary>
        public static string ToArchiveNameWithArc(string archiveOrStem) =>
            NormalizeArchiveStem(archiveOrStem) + ".arc";

        /// <summary>
        /// Walks the source header only to find byte ranges. The copied root part runs from offset
        /// 4 to the stage size field, so it carries the child count with it.
        /// </summary>
        private static byte[] Rebuild(ReadOnlySpan<byte> source, IReadOnlyList<byte[]> areaBlobs)
        {
            int pos = 4;
            SkipNameRefHeader(source, ref pos);
            ReadU32(source, ref pos); // child count (always 1)
            int stageLenOff = pos;
            ReadU32(source, ref pos);
            int stageNameRefStart = pos;
            SkipNameRefHeader(source, ref pos);
            int stageNameRefEnd = pos;

            byte[] rootNameRef = source.Slice(4, stageLenOff - 4).ToArray();
            byte[] stageNameRef = source.Slice(stageNameRefStart, stageNameRefEnd - stageNameRefStart).ToArray();

            using var ms = new MemoryStream();
            WriteU32(ms, 0);
            ms.Write(rootNameRef);
            // Remembered so the stage size can be patched after all blobs are written. It spans
            // from this field to the end of the output, matching how Parse computes stageEnd.
            int stageLenPos = (int)ms.Position;
            WriteU32(ms, 0);
            ms.Write(stageNameRef);
            WriteU32(ms, (uint)areaBlobs.Count);
            foreach (byte[] blob in areaBlobs)
                ms.Write(blob);

            byte[] outBytes = ms.ToArray();
            int stageSize = outBytes.Length - stageLenPos;
            BinaryPrimitives.WriteUInt32BigEndian(outBytes.AsSpan(stageLenPos), (uint)stageSize);
            // The total size is written last, once the final length is known.
            BinaryPrimitives.WriteUInt32BigEndian(outBytes.AsSpan(0), (uint)outBytes.Length);
            return outBytes;
        }

        /// <summary>
        /// Overwrites the zero placeholder every builder writes first, so each blob's size field
        /// covers the whole blob, itself included.
        /// </summary>
        private static byte[] FinishSized(MemoryStream ms)
        {
            byte[] outBytes = ms.ToArray();
            BinaryPrimitives.WriteUInt32BigEndian(outBytes.AsSpan(0), (uint)outBytes.Length);
            return outBytes;
        }

        /// <summary>
        /// Writes the type pair, then the name pair, each as a key code, a 16-bit byte length and
        /// the ASCII bytes.
        /// </summary>
        private static void WriteNameRef(Stream stream, string typeName, string name)
        {
            byte[] tb = Encoding.ASCII.GetBytes(typeName);
            byte[] nb = Encoding.ASCII.GetBytes(name);
            WriteU16(stream, CalcKeyCode(typeName));
            WriteU16(stream, (ushort)tb.Length);
            stream.Write(tb);
            WriteU16(stream, CalcKeyCode(name));
            WriteU16(stream, (ushort)nb.Length);
            stream.Write(nb);
        }

        /// <summary>
        /// Skips the type string's key code, length and bytes, then the name's key code, and
        /// returns only the name, leaving pos just past it.
        /// </summary>
        private static string ReadNameRefNameLeavingPos(ReadOnlySpan<byte> data, ref int pos)
        {
            ReadU16(data, ref pos);
            ushort clen = ReadU16(data, ref pos);
            pos += clen;
            ReadU16(data, ref pos);
            ushort nlen = ReadU16(data, ref pos);
            string name = Encoding.ASCII.GetString(data.Slice(pos, nlen));
            pos += nlen;
            return name;
        }

        /// <summary>
        /// Same walk as the name read, with the name discarded.
        /// </summary>
        private static void SkipNameRefHeader(ReadOnlySpan<byte> data, ref int pos)
        {
            ReadNameRefNameLeavingPos(data, ref pos);
        }

        /// <summary>
        /// Reads big-endian and advances pos by two.
        /// </summary>
        private static ushort ReadU16(ReadOnlySpan<byte> data, ref int pos)
        {
            ushort v = BinaryPrimitives.ReadUInt16BigEndian(data[pos..]);
            pos += 2;
            return v;
        }

        /// <summary>
        /// Reads big-endian and advances pos by four.
        /// </summary>
        private static uint ReadU32(ReadOnlySpan<byte> data, ref int pos)
        {
            uint v = BinaryPrimitives.ReadUInt32BigEndian(data[pos..]);
            pos += 4;
            return v;
        }

        private static void WriteU16(Stream stream, ushort value)
        {
            Span<byte> buf = stackalloc byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(buf, value);
            stream.Write(buf);
        }

        private static void WriteU32(Stream stream, uint value)
        {
            Span<byte> buf = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(buf, value);
            stream.Write(buf);
        }
    }
}
