/*
 * An installer custom action: on install it writes a native messaging host manifest into the
 * target folder and, on request, adds a certificate to the machine's trusted root store; on
 * uninstall it clears the folder holding its own assembly. Install failures are rethrown as
 * InstallException, while every uninstall failure is ignored.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace InActions
{
    public class InActions
    {
        public InActions()
        {
        }
    }
}

[System.ComponentModel.RunInstaller(true)]
public class DeleteFilesCustomAction : System.Configuration.Install.Installer
{
    public DeleteFilesCustomAction()
    {
        this.InitializeComponent();
    }

    private void InitializeComponent()
    {
    }

    public override void Install(IDictionary savedState)
    {
        base.Install(savedState);
        try
        {
            string nativeHostName = "ru.galvador.spcom";
            string nativeClientName = "SPNMHost.exe";
            string extensionGuid = "EXTENSION_ID_PLACEHOLDER";
            string nativeHostFileName = nativeHostName + ".json";
            string folder = Context.Parameters["targetdir"];
            // Drops the final character, since later paths append names directly; for example a
            // value ending in two backslashes keeps one.
            folder = folder.Remove(folder.Length - 1);
            var manifestPath = folder + nativeHostFileName;
            // Doubles each backslash for the JSON string, so C:\App\ becomes C:\\App\\.
            var folderJson = folder.Replace(@"\", @"\\");

            var lines = new[]
            {
                @"{",
                @"  ""name"": """ + nativeHostName + @""",",
                @"  ""description"": ""Chrome Native Messaging API CPCom Host"",",
                @"  ""path"": """ + folderJson + nativeClientName + @""",",
                @"  ""type"": ""stdio"",",
                @"  ""allowed_origins"": [",
                @"    ""chrome-extension://" + extensionGuid + @"/""",
                @"  ]",
                @"}"
            };

            // Overwrites any existing manifest; Encoding.UTF8 writes a byte order mark.
            File.WriteAllLines(manifestPath, lines, Encoding.UTF8);


            // Runs only for the exact value "1"; a missing parameter reads as null and skips it.
            if (Context.Parameters["certflag"] == "1")
            {
                string certname = "GalvaDorCA.cer";
                X509Certificate2 cert = new X509Certificate2(folder + certname);
                // Writing to the LocalMachine root store needs administrator rights, which shows
                // up as an exception here.
                using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(cert);
                }
            }
        }
        catch (Exception e)
        {
            // Wrapping as InstallException makes the installer fail this step and roll back.
            throw new InstallException(e.Message, e);
        }
    }


    public override void Uninstall(IDictionary savedState)
    {
        base.Uninstall(savedState);
        try
        {
            string installFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (installFolder != null && Directory.Exists(installFolder))
            {
                foreach (string file in Directory.GetFiles(installFolder))
                {
                    // Skips any file whose path contains this assembly's name, so the running
                    // custom action's DLL is left in place.
                    if (!file.Contains(Assembly.GetAssembly(typeof(DeleteFilesCustomAction)).GetName().Name))
                    {
                        SafeDeleteFile(file);
                    }
                }
                foreach (string directory in Directory.GetDirectories(installFolder))
                {
                    SafeDeleteDirectory(directory);
                }
            }
        }
        catch
        {
        }
    }


    /// <summary>
    /// Swallows errors so one locked file doesn't stop the remaining deletions.
    /// </summary>
    private static void SafeDeleteFile(string file)
    {
        try
        {
            File.Delete(file);
        }
        catch
        {
        }
    }

    private static void SafeDeleteDirectory(string directory)
    {
        try
        {
            Directory.Delete(directory, true);
        }
        catch (Exception)
        {
        }
    }
}
