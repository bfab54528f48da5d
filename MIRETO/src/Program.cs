/*
 * Looks for a launcher executable in either of two subfolders beside this program and starts it,
 * or shows a message and exits if neither exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        string root;
        // The working directory is the fallback if reading the base directory throws.
        try
        {
            root = AppDomain.CurrentDomain.BaseDirectory;
        }
        catch
        {
            root = Environment.CurrentDirectory;
        }

        // These paths are tried in order, so the first folder wins if both hold the executable.
        string[] candidates =
        {
            Path.Combine(root, "MIRETO.Launcher", "MIRETO.Launcher.exe"),
            Path.Combine(root, "launcher", "MIRETO.Launcher.exe"),
        };

        string target = null;
        foreach (var c in candidates)
        {
            if (File.Exists(c))
            {
                target = c;
                break;
            }
        }

        if (target == null)
        {
            MessageBox.Show(
                "Could not find MIRETO.Launcher\\MIRETO.Launcher.exe.\n\n" +
                "Extract the whole zip folder, then double-click this file again.",
                "MIRETO",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        var psi = new ProcessStartInfo
        {
            FileName = target,
            WorkingDirectory = Path.GetDirectoryName(target) ?? root,
            UseShellExecute = true,
        };
        // This program does not wait for the launcher.
        Process.Start(psi);
    }
}
