using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Engine;
using Xunit;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// The host window under Xvfb: the menu command with its save dialog, the export-denied
    /// question, and a --docexport run that leaves the window open.
    /// </summary>
    public class WindowTests
    {
        private static LibDocExportCommand Command()
        {
            return CM.Singleton.GetInstances<IStandardCommand>().OfType<LibDocExportCommand>().Single();
        }

        /// <summary>
        /// Copies the test projects into a new folder; gives the named copy.
        /// </summary>
        private static string Copy(string stName)
        {
            string stFolder = TestHost.NewFolder();
            foreach (string stFile in Directory.GetFiles(Path.Combine(TestHost.BinFolder, "Data")))
                File.Copy(stFile, Path.Combine(stFolder, Path.GetFileName(stFile)));
            return Path.Combine(stFolder, stName);
        }

        private static Control[] All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c)).ToArray();
        }

        /// <summary>
        /// Runs the window; a timer takes the steps in turn, a step again while it gives false.
        /// After the last step, a failure or 30 s it closes the top form at each tick.
        /// </summary>
        private static void Run(HostEngine engine, params Func<HostMainForm, bool>[] steps)
        {
            int nStep = 0;
            Exception failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(30);
            using (var form = new HostMainForm(engine))
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    if (failure == null && nStep < steps.Length)
                    {
                        try
                        {
                            if (DateTime.Now > deadline)
                                throw new TimeoutException("Timed out at step " + nStep);
                            if (steps[nStep](form))
                                nStep++;
                        }
                        catch (Exception ex)
                        {
                            failure = ex;
                        }
                    }
                    else // a later tick than the last step's: its modal loops have ended
                        Application.OpenForms.Cast<Form>().LastOrDefault()?.Close();
                };
                timer.Start();
                Application.Run(form);
            }
            engine.Shutdown();
            Assert.True(failure == null, failure?.ToString());
        }

        /// <summary>
        /// Clicks the command's menu item once the menu holds it, posted so that the modal loops
        /// that it opens do not run inside the step.
        /// </summary>
        private static bool Click(HostMainForm form)
        {
            ToolStripItem item = form.CommandItems.Cast<ToolStripItem>().SingleOrDefault(i => i.Text == Command().Name);
            return item != null && form.BeginInvoke((MethodInvoker)item.PerformClick) != null;
        }

        /// <summary>
        /// Waits for the button, checks its box's message or file name, and presses it.
        /// </summary>
        private static Func<HostMainForm, bool> Press(string stButton, string stMessage = null, string stProposed = null, string stFile = null)
        {
            return f =>
            {
                Button button = Application.OpenForms.Cast<Form>().SelectMany(All).OfType<Button>().LastOrDefault(b => b.Text == stButton);
                if (button == null)
                    return false;
                Form box = button.FindForm();
                if (stMessage != null) // Mono's message box draws its text, kept in this field
                    Assert.Contains(stMessage, (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                if (stFile != null)
                    All(box).OfType<ComboBox>().Single(c => c.Text == stProposed).Text = stFile;
                button.PerformClick();
                return true;
            };
        }

        [Fact]
        public void MenuWritesTheFileChosenInTheSaveDialogAndCancelWritesNothing()
        {
            string stLibrary = Copy("UtilLib.library");
            string stFolder = Path.GetDirectoryName(stLibrary), stFile = Path.Combine(stFolder, "doc.json");
            Run(TestHost.Start(stLibrary),
                f => File.Exists(stLibrary + ".lock") && Click(f),
                Press("Save", null, "UtilLib.json", stFile),
                f => File.Exists(stFile),
                Click,
                Press("Cancel", null, "UtilLib.json", Path.Combine(stFolder, "no.json")),
                f => Application.OpenForms.Count == 1);
            Assert.Equal("UtilLib.library", (string)JObject.Parse(File.ReadAllText(stFile))["FileHeader"]["libraryFile"]);
            Assert.Equal(new[] { stFile }, Directory.GetFiles(stFolder, "*.json"));
            Assert.False(File.Exists(stLibrary + ".lock"));
        }

        [Fact]
        public void ExecuteBatchTakesNoArgument()
        {
            TestHost.Start("--noUI");
            Assert.Throws<BatchTooManyArgumentsException>(() => Command().ExecuteBatch(new[] { "out.json" }));
        }

        [Fact]
        public void ShownForAProjectOnlyWithDocExportProjectAndNeverInAContextMenu()
        {
            HostEngine engine = TestHost.Start("--noUI");
            engine.Projects.OpenProject(TestHost.Data("Plant.project"), ProjectAttributes.Primary, ProjectAttributes.ReadOnly);
            Assert.False(Command().IsVisible(false));
            engine.OEM.SetValue("LibDoc", "DocExportProject", "true");
            Assert.True(Command().IsVisible(false));
            Assert.False(Command().IsVisible(true));
        }

        [Fact]
        public void NoToTheDeniedQuestionEndsTheExportWithAMessage()
        {
            string stLibrary = Copy("DocLib.library");
            string stOut = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(stLibrary), "out")).FullName;
            Run(TestHost.Start(stLibrary),
                Click,
                Press("Save", null, "DocLib.json", Path.Combine(stOut, "DocLib.json")),
                Press("No", Resources.DocExportAccessDenied),
                Press("OK", new CancelledByUserException().Message));
            Assert.Empty(Directory.GetFileSystemEntries(stOut));
        }

        [Fact]
        public void DocexportOptionExportsInTheWindowAndLeavesItOpen()
        {
            string stLibrary = Copy("BaseLib.library");
            string stFile = Path.Combine(Path.GetDirectoryName(stLibrary), "base.json");
            Run(TestHost.Start("--docexport=" + stLibrary + "|" + stFile),
                f => File.Exists(stFile) && Application.OpenForms.Count == 1 && f.Visible);
            Assert.Equal("BaseLib.library", (string)JObject.Parse(File.ReadAllText(stFile))["FileHeader"]["libraryFile"]);
        }
    }
}
