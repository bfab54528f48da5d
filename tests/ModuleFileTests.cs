/*
 * Checks reading the build stamp and the module version out of module files, and the install
 * manifest's save, load and disc match. Each test writes ASCII bytes to real files in a temporary
 * folder of its own. The test class deletes that folder with everything in it when it is disposed.
 */
using System.Text;

namespace MIRETO.Tests;

/// <summary>Build stamp, module version and the install manifest, on real temporary files.</summary>
public sealed class ModuleFileTests : IDisposable
{
    /// <summary>
    /// xUnit builds a fresh instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("modules-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string WriteFile(string name, string ascii)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(ascii));
        return path;
    }

    [Fact]
    public void BuildStampIsReadFromTheModule()
    {
        // The malformed 12x45 stamp is passed over, and the marker for 42 is read ahead of the
        // later 00099 one.
        var path = WriteFile("a.kxe", "\0junk BSMSO-BUILD:12x45 " + ModuleBinaryIdentity.FormatMarker(42) + "\0BSMSO-BUILD:00099");

        Assert.Equal((ushort)42, ModuleBinaryIdentity.TryReadBuildId(path));
        Assert.Equal("build 42", ModuleBinaryIdentity.DescribeBuildId(path));
        Assert.Equal("build unknown", ModuleBinaryIdentity.DescribeBuildId(WriteFile("b.kxe", "no stamp")));
        // 99999 is past the ushort range and 0001 has only four digits, so neither gives an id.
        Assert.Null(ModuleBinaryIdentity.TryExtractBuildId("BSMSO-BUILD:99999 BSMSO-BUILD:0001"u8));
        // A missing file gives null instead of throwing.
        Assert.Null(ModuleBinaryIdentity.TryReadBuildId(Path.Combine(_dir, "missing.kxe")));
    }

    [Fact]
    public void ModuleVersionPrefersTheVRun()
    {
        // The version is the string after the module name. A later v-prefixed run beats an earlier
        // plain 1.2.3, a plain dotted version is used when no v run exists, and text that is not a
        // version gives null.
        Assert.Equal("V.0.10.0", KxeModuleMetadata.TryReadModuleVersion(WriteFile("a.kxe", "xx\0Module\0V.0.10.0\0"), "Module"));
        Assert.Equal("v2.1", KxeModuleMetadata.TryReadModuleVersion(WriteFile("b.kxe", "Module\0" + "1.2.3\0junk\0v2.1\0"), "Module"));
        Assert.Equal("0.10.0", KxeModuleMetadata.TryReadModuleVersion(WriteFile("c.kxe", "Module\0" + "0.10.0\0"), "Module"));
        Assert.Null(KxeModuleMetadata.TryReadModuleVersion(WriteFile("d.kxe", "Module\0name only\0"), "Module"));
        // Without the module name in the file, no version is read.
        Assert.Null(KxeModuleMetadata.TryReadModuleVersion(WriteFile("e.kxe", "Other\0V.1.0\0"), "Module"));
    }

    [Fact]
    public void InstallManifestRoundTripsAndMatchesTheDisc()
    {
        var disc = WriteFile("game.iso", "0123456789");
        var manifest = new ModuleInstallManifest { ModBuildId = 7, BsmsSha256 = ModuleInstallManifest.ComputeSha256Hex(disc) };
        manifest.CaptureDiscFile(disc);
        // The sub folder does not exist yet, so Write must create it.
        var path = Path.Combine(_dir, "sub", "manifest.json");

        ModuleInstallManifest.Write(path, manifest);

        Assert.True(ModuleInstallManifest.TryRead(path, out var read));
        Assert.Equal(7, read!.ModBuildId);
        Assert.Equal("84d89877f0d4041efb6bf91a16f0248f2fd573e6af05c19f96bedb9f882f7882", read.BsmsSha256);
        // A hash that was never set stays null after the round trip.
        Assert.Null(read.MovesetSha256);
        Assert.True(read.MatchesDiscFile(disc));
        // Appending one byte to the disc breaks the match, and an empty manifest matches no disc.
        File.AppendAllText(disc, "!");
        Assert.False(read.MatchesDiscFile(disc));
        Assert.False(new ModuleInstallManifest().MatchesDiscFile(disc));
    }

    [Theory]
    [InlineData("{\"modBuildId\": 0}")]
    [InlineData("{not json")]
    public void UnusableManifestsReadAsAbsent(string json) =>
        Assert.False(ModuleInstallManifest.TryRead(WriteFile("m.json", json), out _));
}
