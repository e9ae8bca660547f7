/*
 * Each test makes its own folder, runs Setup.exe with install or uninstall and that folder as
 * targetdir, then checks the files or the LocalMachine root store. InRootStore both checks for the
 * certificate and removes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

// Install and Uninstall as the setup calls them, through the example Setup.exe in a process of its own,
// so that Uninstall cleans the folder of the InActions.dll it is given and never this one.
public class InActionsTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string Dll = typeof(DeleteFilesCustomAction).Assembly.Location;

    static string NewFolder(string name)
    {
        // The random middle component keeps every test in a folder of its own. On Unix the
        // backslash in a name such as "a\b" is an ordinary character, so that name is a single
        // folder.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), name);
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(Bin, "GalvaDorCA.cer"), Path.Combine(folder, "GalvaDorCA.cer"));
        return folder;
    }

    static void Setup(params string[] args)
    {
        // Each argument is wrapped in quotes so that a path with spaces stays one argument, e.g.
        // "…/Setup.exe" "install" "/tmp/x/InActions.dll".
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Setup.exe") + "\" \"" + string.Join("\" \"", args) + "\"");
        start.UseShellExecute = false;
        using (Process setup = Process.Start(start))
        {
            setup.WaitForExit();
            // An exception thrown inside the action ends Setup.exe with a non-zero code, which
            // fails the test here.
            Assert.Equal(0, setup.ExitCode);
        }
    }

    /// <summary>
    /// Matches on thumbprint and returns whether the certificate was present before any removal.
    /// With remove true it deletes every match, so the store needs write access.
    /// </summary>
    static bool InRootStore(X509Certificate2 cert, bool remove)
    {
        var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        var found = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false);
        if (remove) store.RemoveRange(found);
        store.Close();
        return found.Count > 0;
    }

    [Fact]
    public void InstallWritesTheHostManifest()
    {
        string folder = NewFolder(@"a\b");
        // The trailing "//" matches how the setup passes targetdir.
        Setup("install", Dll, "targetdir=" + folder + "//");

        byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "ru.galvador.spcom.json"));
        // The manifest has to begin with the UTF-8 byte order mark, so decoding skips those three
        // bytes.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        string json = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
        Assert.Contains("\"name\": \"ru.galvador.spcom\",", json);
        // GetDirectoryName strips "a\b" as one name. The verbatim "\\" is the JSON escape of that
        // single backslash, and the trailing "//" must not appear in the path.
        Assert.Contains("\"path\": \"" + Path.GetDirectoryName(folder) + @"/a\\b/SPNMHost.exe"",", json);
        Assert.Contains("\"chrome-extension://EXTENSION_ID_PLACEHOLDER/\"", json);
    }

    [Fact]
    public void InstallWithCertflag1ImportsTheCertificate()
    {
        string folder = NewFolder("ca");
        var cert = new X509Certificate2(Path.Combine(folder, "GalvaDorCA.cer"));
        try
        {
            Setup("install", Dll, "targetdir=" + folder + "//", "certflag=1");
            Assert.True(InRootStore(cert, false));
        }
        finally
        {
            // Runs even when the assert fails, so the machine store is left as it was found.
            InRootStore(cert, true);
        }
    }

    [Fact]
    public void InstallWithoutCertflag1ImportsNothing()
    {
        string folder = NewFolder("ca");
        var cert = new X509Certificate2(Path.Combine(folder, "GalvaDorCA.cer"));
        Setup("install", Dll, "targetdir=" + folder + "//");
        // Only the exact value "1" imports. remove is true so that a wrongly imported certificate
        // is still cleaned up.
        Setup("install", Dll, "targetdir=" + folder + "//", "certflag=true");
        Assert.False(InRootStore(cert, true));
    }

    [Fact]
    public void UninstallDeletesAllButTheAssembly()
    {
        string folder = NewFolder("app");
        string dll = Path.Combine(folder, "InActions.dll");
        // Setup loads this copy, so Uninstall cleans this folder and not the test bin.
        File.Copy(Dll, dll);
        Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));
        File.WriteAllText(Path.Combine(folder, "sub", "file.txt"), "x");

        Setup("uninstall", dll);
        // Only the assembly survives: the certificate, the nested folders and their files are all
        // gone.
        Assert.Equal(new[] { dll }, Directory.GetFileSystemEntries(folder));
    }
}
