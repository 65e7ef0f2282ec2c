/*
 * Runs the host as its own process with --noUI and the --docexport switch, then checks the exit
 * code and the files left behind. Each test first copies the test projects into a fresh folder, so
 * outputs that default to the library's folder land in the copy.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// Host.exe run as a user runs it: --noUI --docexport="library[|output]".
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// A folder with a copy of the test projects, so that the default output lands there.
        /// </summary>
        private static string CopyData()
        {
            string stFolder = TestHost.NewFolder();
            // Only the top-level files of Data are copied, because Directory.GetFiles does not
            // descend into subfolders.
            foreach (string stFile in Directory.GetFiles(Path.Combine(TestHost.BinFolder, "Data")))
                File.Copy(stFile, Path.Combine(stFolder, Path.GetFileName(stFile)));
            return stFolder;
        }

        [Fact]
        public void ExportWritesTheDocumentToTheGivenFileAndToTheDefaultOne()
        {
            string stFolder = CopyData();
            string stLibrary = Path.Combine(stFolder, "DocLib.library");
            string stOutput = Path.Combine(stFolder, "out", "doc.json");
            Directory.CreateDirectory(Path.GetDirectoryName(stOutput));

            // The whole switch is wrapped in quotes so it reaches the host as one argument. The
            // part after the pipe is the output file, placed in the subfolder created just before.
            Assert.Equal(0, TestHost.Run(out string stLog, "--noUI", "\"--docexport=" + stLibrary + "|" + stOutput + "\""));
            Assert.Equal("DocLib.library", (string)JObject.Parse(File.ReadAllText(stOutput))["FileHeader"]["libraryFile"]);
            // External files may go beside the output, either in a Readme subfolder or directly.
            // The log is the failure message, so the host's output shows when neither file exists.
            Assert.True(File.Exists(Path.Combine(stFolder, "out", "Readme", "readme.txt")) || File.Exists(Path.Combine(stFolder, "out", "readme.txt")), stLog);

            // Without an output part, the document is written beside the library and named after
            // it: DocLib.library gives DocLib.json.
            Assert.Equal(0, TestHost.Run(out stLog, "--noUI", "\"--docexport=" + stLibrary + "\""));
            Assert.NotNull(JObject.Parse(File.ReadAllText(Path.Combine(stFolder, "DocLib.json")))["POUs"]["FB_Motor"]);
        }

        [Fact]
        public void ExitCodesTellWhyNothingWasExported()
        {
            string stFolder = CopyData();
            // The expected codes are 3 for a project instead of a library, 1 for a missing file,
            // and 4 for a library that fails to compile, whose log names the failing block.
            Assert.Equal(3, TestHost.Run(out _, "--noUI", "\"--docexport=" + Path.Combine(stFolder, "Plant.project") + "\""));
            Assert.Equal(1, TestHost.Run(out _, "--noUI", "\"--docexport=" + Path.Combine(stFolder, "Missing.library") + "\""));
            Assert.Equal(4, TestHost.Run(out string stLog, "--noUI", "\"--docexport=" + Path.Combine(stFolder, "Broken.library") + "\""));
            Assert.Contains("FB_Broken", stLog);
            // A .lock file beside the library makes the export give code 2, and no default
            // document is written.
            File.WriteAllText(Path.Combine(stFolder, "DocLib.library.lock"), "another host");
            Assert.Equal(2, TestHost.Run(out _, "--noUI", "\"--docexport=" + Path.Combine(stFolder, "DocLib.library") + "\""));
            Assert.False(File.Exists(Path.Combine(stFolder, "DocLib.json")));
        }
    }
}
