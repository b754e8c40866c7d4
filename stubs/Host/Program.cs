// The example that plays the host: it loads the plug-in as the host program does and shows its
// region in a window. It is not the host program.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;

namespace Host
{
    internal static class Program
    {
        /// <summary>
        /// Loads plugins/WriterManager/WriterManager.dll beside the exe, creates the region class
        /// it finds and shows it, with the file named on the command line loaded into it.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Assembly plugin = Assembly.LoadFrom(Path.Combine(folder, "plugins", "WriterManager", "WriterManager.dll"));
            Type regionType = plugin.GetExportedTypes().First(t => typeof(RegionBase).IsAssignableFrom(t) && !t.IsAbstract);
            var region = (RegionBase)Activator.CreateInstance(regionType, new SessionProfile());
            region.Parent = new Worksheet();

            Application.EnableVisualStyles();
            // A fault of the plug-in is reported, and the window stays.
            Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception);
            Application.Run(new HostWindow(region, args.Length > 0 ? Path.GetFullPath(args[0]) : null));
        }
    }
}
