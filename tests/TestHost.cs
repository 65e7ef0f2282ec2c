using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Engine;
using Xunit;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// Starts the stand-in host in the test process, as Host.exe does, and runs it as a process.
    /// </summary>
    internal static class TestHost
    {
        internal static readonly string BinFolder = Path.GetDirectoryName(typeof(TestHost).Assembly.Location);

        internal static string Data(string stFile)
        {
            return Path.Combine(BinFolder, "Data", stFile);
        }

        /// <summary>
        /// A new host with the plug-ins loaded, as Host.exe starts with the given arguments.
        /// </summary>
        internal static HostEngine Start(params string[] args)
        {
            var engine = new HostEngine(args);
            engine.LoadComponents();
            return engine;
        }

        /// <summary>
        /// Opens the project and exports it through the IJSONDocExport that the host loaded.
        /// </summary>
        internal static JObject Export(HostEngine engine, string stPath, string stExternals = null)
        {
            IProject project = engine.Projects.OpenProject(stPath, ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel, ProjectAttributes.ReadOnly);
            string stJson = CM.Singleton.GetInstance<IJSONDocExport>().Export(project.Handle, stExternals ?? NewFolder(), Formatting.Indented);
            return JObject.Parse(stJson);
        }

        internal static string NewFolder()
        {
            string stFolder = Path.Combine(Path.GetTempPath(), "DocExportTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            return stFolder;
        }

        /// <summary>
        /// Runs Host.exe under Mono; gives its exit code.
        /// </summary>
        internal static int Run(out string stOutput, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, "Host.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                process.WaitForExit();
                stOutput = output.Result + error.Result;
                return process.ExitCode;
            }
        }
    }
}
