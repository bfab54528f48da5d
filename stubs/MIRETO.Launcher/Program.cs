// Stand-in for MIRETO.Launcher.exe (another program, not in this repository): it only reports that it was started and where.
using System;
using System.IO;

internal static class Program
{
    private static void Main()
    {
        string folder = Environment.CurrentDirectory;
        string line = "MIRETO.Launcher stand-in started in " + folder;
        Console.WriteLine(line);
        File.WriteAllText(Path.Combine(folder, "started.txt"), line + Environment.NewLine);
    }
}
