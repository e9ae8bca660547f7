using System.Collections;
using System.Configuration.Install;
using System.Reflection;

namespace Setup
{
    /// <summary>
    /// Plays the Windows setup's part for the custom action, and no more:
    ///   Setup.exe install &lt;folder&gt;/InActions.dll targetdir=&lt;folder&gt;// certflag=1
    ///   Setup.exe uninstall &lt;folder&gt;/InActions.dll
    /// InActions.dll is loaded from the given path, so Uninstall cleans that folder.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Installer action = (Installer)Assembly.LoadFrom(args[1]).CreateInstance("DeleteFilesCustomAction");
            action.Context = new InstallContext();
            for (int i = 2; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new[] { '=' }, 2);
                action.Context.Parameters[pair[0]] = pair[1];
            }
            if (args[0] == "install")
            {
                action.Install(new Hashtable());
            }
            else
            {
                action.Uninstall(null);
            }
        }
    }
}
