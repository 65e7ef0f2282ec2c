/*
 * Provides the interactive library documentation export command, grouped under the library manager
 * category and addressed in batch form as "libman exportlibdoc". It is shown only in the main
 * menu, for a primary project whose file has a .library extension, or for any project when
 * ExportProjectObjectsAsWell allows it. Running it asks for a target file and then writes the JSON
 * text from JsonDocExporter there while a non-abortable progress operation is shown.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Engine;
using System.IO;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using Newtonsoft.Json;

namespace PELTELOR.ElreVia.DocExport
{
    /// <summary>
    /// Command for exporting library content for documentation purposes
    /// </summary>
    [TypeGuid("{568FD0A6-6C90-470E-A086-31140C3462E5}")]
    [AssociatedOnlineHelpTopic( "LibDevSummary.chm::/docScripting.html" )]
    public class LibDocExportCommand : IStandardCommand
    {
        #region IStandardCommand Members

        private static readonly string[] BATCH_COMMAND = new string[] { "libman", "exportlibdoc" };

        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        private static readonly Guid GUID_LIBRARYMANAGERCOMMANDCATEGORY = new Guid("{AD0B4C59-2BDC-4c59-AF24-0347972CC4E8}");
        public Guid Category {
            get
            {
                return GUID_LIBRARYMANAGERCOMMANDCATEGORY;
            }
        }

        public string Name {
            get
            {
                return Resources.LibDocExport_Name;
            }
        }

        public string Description {
            get
            {
                return Resources.LibDocExport_Description;
            }
        }

        public string ToolTipText {
            get
            {
                return Name;
            }
        }

        public Icon SmallIcon {
            get
            {
                return null;
            }
        }

        public Icon LargeIcon {
            get
            {
                return SmallIcon;
            }
        }

        /// <summary>
        /// Enabled only needs a primary project; IsVisible adds the context-menu and file-type
        /// checks.
        /// </summary>
        public bool Enabled {
            get
            {
                IProject project = APEnvironment.Engine.Projects.PrimaryProject;
                if (project == null)
                    return false;
                return true;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // The extension is lower-cased before the comparison, so ".LIBRARY" also counts.
            return !bContextMenu && APEnvironment.Engine.Projects.PrimaryProject != null &&
                    APEnvironment.Engine.Projects.PrimaryProject.Path != null && 
                    Path.GetExtension(APEnvironment.Engine.Projects.PrimaryProject.Path) != null &&
                   (Path.GetExtension(APEnvironment.Engine.Projects.PrimaryProject.Path).ToLowerInvariant() == ".library" || Common.ExportProjectObjectsAsWell());
        }
        #endregion

        #region IBatchableCommand Members

        public string[] BatchCommand {
            get
            {
                return BATCH_COMMAND;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            // The command takes no arguments; any that are given are rejected together with their
            // count.
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

            IProject project = APEnvironment.Engine.Projects.PrimaryProject;
            if (project == null)
                throw new InvalidOperationException(Resources.Error_Internal_NoPrimaryProject);

            // Although the command can be reached in batch form, it asks for the target file
            // through a save dialog, and cancelling ends it without an export. The suggested name
            // is the project file name with .json, for example "Lib.library" becomes "Lib.json".
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = Resources.SaveFileDialogTitle;
                saveFileDialog.DefaultExt = "json";
                saveFileDialog.Filter = Resources.SaveFileDialogFilter;
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(APEnvironment.Engine.Projects.PrimaryProject.Path) + ".json";
                if (saveFileDialog.ShowDialog(APEnvironment.FrameForm) != DialogResult.OK)
                    return;

                // The lengthy operation starts only after the dialog closes and is finished in
                // finally, even when the export fails.
                IProgressCallback savedCallback = APEnvironment.Engine.StartLengthyOperation();
                savedCallback.Abortable = false;
                savedCallback.NextTask(Resources.DocExporting, -1, string.Empty);
                try
                {
                    // The exporter receives the chosen file's directory; the text it returns is
                    // written to the chosen file.
                    string outputDir = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    var jsonDocExporter = new JsonDocExporter();
                    string stDoc = jsonDocExporter.Export(project.Handle, outputDir, Formatting.Indented);
                    using (var fileStream = AuthFile.OpenWrite(saveFileDialog.FileName))
                    {
                        using (var sw = new StreamWriter(fileStream))
                        {
                            sw.Write(stDoc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown through the message service and not rethrown, so a batch
                    // caller does not receive them as an exception.
                    APEnvironment.MessageService.Error(ex.Message, "JSON documentation export error", ex);
                }
                finally
                {
                    savedCallback.Finish();
                }
            }
        }

        #endregion
    }
}
