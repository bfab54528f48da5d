namespace MIRETO.Tests;

/// <summary>Paths of the checkout and of the built starter, found from the test assembly.</summary>
internal static class TestPaths
{
    public static string RepoRoot { get; } = FindRoot();

    /// <summary>The starter's output folder for the configuration these tests were built in.</summary>
    public static string StarterOutput =>
        Path.Combine(RepoRoot, "MIRETO", "bin", Configuration, "net48");

    private static string Configuration =>
        Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)))!;

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MIRETO.slnx")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("checkout root not found");
    }
}
