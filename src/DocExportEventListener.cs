/*
 * Runs a headless library documentation export when the docexport command-line option is given.
 * Once all system instances exist, it subscribes one handler to both the UI-ready and
 * console-ready events. The handler then parses the option, checks that the path is a library,
 * opens it read-only as the primary project, runs a build command, writes the JSON produced by
 * JsonDocExporter and closes the project. Without a UI frame, each outcome ends the process with
 * one of the exit codes from Common; with a frame, the handler just returns.
 */
using System;
using PELTELOR.ElreVia.Core;
using System.IO;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProjectInfoObject;
using System.Diagnostics;
using PELTELOR.ElreVia.Engine;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using Newtonsoft.Json;

namespace PELTELOR.ElreVia.DocExport
{
    /// <summary>
    /// Runs the documentation export requested on the command line
    /// </summary>
    [TypeGuid("{87C9F828-C20F-42FB-B8E9-319588A5BC89}")]
    [SystemInterface("PELTELOR.ElreVia.DocExport.LibDocExport")]
    public class DocExportEventListener : ISystemInstanceRequiresInitialization
    {
        /// <summary>
        /// Installs event handlers for the UI ready and console ready events.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            APEnvironment.Engine.UIReady += OnApplicationReady;
            APEnvironment.Engine.ConsoleReady += OnApplicationReady;
        }

        private void OnApplicationReady()
        {
            // Unsubscribing from both events first means the export runs only once, even when the
            // other event fires later.
            APEnvironment.Engine.UIReady -= OnApplicationReady;
            APEnvironment.Engine.ConsoleReady -= OnApplicationReady;

            string stCmdOption = APEnvironment.Engine.CommandLineManager.GetOption(DocExportCommandLineOption.CMDLINE_NAME);

            // Without the option, the application starts normally.
            if (string.IsNullOrEmpty(stCmdOption))
                return;
            else
            {
                string stPath = string.Empty;
                string stOutputFile = string.Empty;
                // The option has the form "path|output". Example: "Lib.library|" splits into
                // "Lib.library" and "", so the output becomes "Lib.json"; "Lib.library|doc.json"
                // keeps "doc.json". An option without a bar is only the path.
                string[] parameters = stCmdOption.Split('|');
                if (parameters.Length > 1)
                {
                    stPath = parameters[0];
                    stOutputFile = parameters[1];
                    if (string.IsNullOrEmpty(stOutputFile))
                        // use the default one
                        stOutputFile = Path.ChangeExtension(stPath, ".json");
                }
                else
                {
                    stPath = parameters[0];
                    stOutputFile = Path.ChangeExtension(stPath, ".json");
                }

                // Only library paths are accepted; with a UI frame, the error is reported and the
                // application keeps running.
                if (!Common.IsLibrary(stPath))
                {
                    Common.Error("DocExport: Inappropriate project type. A library is expected.", "Inappropriate project type");
                    if (APEnvironment.Engine.Frame == null)
                    {
                        APEnvironment.Engine.Shutdown();
                        System.Environment.Exit(Common.EXIT_CODE_INAPPROPRIATE_TYPE);
                    }
                    return;
                }

                // When a version compatibility manager exists, its flags are set to suppress
                // information for the project load below.
                if (APEnvironment.VersionCompatibilityMgrOrNull != null)
                    APEnvironment.VersionCompatibilityMgrOrNull.SetVersionUpdateFlags(VersionUpdateFlags.SuppressInformation);

                int nExitCode = Common.EXIT_CODE_OK;
                Stopwatch timer = new Stopwatch();
                IProject project = null;
                try
                {
                    timer.Start();
                    Console.Write("DocExport: Loading project " + stPath + "...");
                    // IProjects4 offers an overload with an extra boolean argument; both calls
                    // open the file as the primary, read-only project that provides a language
                    // model.
                    var projects = APEnvironment.Engine.Projects as IProjects4;
                    if (projects != null)
                        project = projects.OpenProject(stPath, false, ProjectAttributes.Primary,
                                                                     ProjectAttributes.ProvidesLanguageModel,
                                                                     ProjectAttributes.ReadOnly);
                    else
                        project = APEnvironment.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary,
                                                                            ProjectAttributes.ProvidesLanguageModel,
                                                                            ProjectAttributes.ReadOnly);

                    int nPrimaryProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                    // Loading is completed on the primary project's handle, which the open above
                    // has just given to this project.
                    APEnvironment.ObjectMgr.FinishLoadProject(nPrimaryProjectHandle);
                }
                catch (ProjectConcurrentlyInUseException)
                {
                    // A project in use elsewhere maps to exit code 2; any other failure while
                    // opening maps to 1.
                    nExitCode = Common.EXIT_CODE_CONCURRENT_USE;
                    Common.Error("Project concurrently in use.", "ProjectInUse");
                }
                catch (Exception ex)
                {
                    nExitCode = Common.EXIT_CODE_ERROR;
                    Common.Error("Could not open the project ", "", stPath, ex);
                }
                finally
                {
                    timer.Stop();
                }
                if (nExitCode != Common.EXIT_CODE_OK)
                {
                    if (APEnvironment.Engine.Frame == null)
                    {
                        APEnvironment.Engine.Shutdown();
                        System.Environment.Exit(nExitCode);
                    }
                    return; //error
                }
                var timePrjLoad = timer.Elapsed;
                // Prints whole seconds and hundredths: 1 min 5.437 s gives 65 and 43, shown as
                // "65.43".
                Console.WriteLine("Project loaded in {0:00}.{1:00} sec.", timePrjLoad.Hours * 3600 + timePrjLoad.Minutes * 60 + timePrjLoad.Seconds, timePrjLoad.Milliseconds / 10);

                try //build project
                {
                    Console.WriteLine("DocExport: Build... ");
                    timer.Restart();

                    // The build is the command registered under GuidCommandCheckPoolObjects, run
                    // in batch mode with no arguments. When that command is not registered, the
                    // export stops with exit code 4.
                    ICommand compileCommand = APEnvironment.Engine.CommandManager.GetCommand(Common.GuidCommandCheckPoolObjects);
                    if (compileCommand != null)
                    {
                        string[] args = new string[0];
                        compileCommand.ExecuteBatch(args);
                    }
                    else
                    {
                        nExitCode = Common.EXIT_CODE_BUILDERROR;
                        Console.WriteLine("Cannot build application. Aborted.");
                    }
                }
                catch (Exception ex)
                {
                    nExitCode = Common.EXIT_CODE_BUILDERROR;
                    Common.Error("Error during project build ", "", stPath, ex);
                }
                finally
                {
                    timer.Stop();
                }

                if (nExitCode != Common.EXIT_CODE_OK)
                {
                    if (APEnvironment.Engine.Frame == null)
                    {
                        APEnvironment.Engine.Shutdown();
                        System.Environment.Exit(nExitCode);
                    }
                    return; //error
                }
                var tsCompile = timer.Elapsed;
                Console.WriteLine("Compile done in {0:00}.{1:00} sec.", tsCompile.Hours * 3600 + tsCompile.Minutes * 60 + tsCompile.Seconds, tsCompile.Milliseconds / 10);

                if (project != null)
                {
                    try
                    {
                        timer.Restart();

                        // Falls back to the project path with a .json extension when no output
                        // file is known.
                        if (String.IsNullOrEmpty(stOutputFile))
                            stOutputFile = Path.ChangeExtension(project.Path, ".json");
                        // The exporter receives only the output file's directory; the text it
                        // returns is written to the output file below.
                        var outputDir = Path.GetDirectoryName(stOutputFile);
                        Console.Write("DocExport: Processing... ");
                        var jsonDocExporter = new JsonDocExporter();
                        string stDoc = jsonDocExporter.Export(project.Handle, outputDir, Formatting.Indented);
                        // The file is opened through AuthFile and the text is written in one
                        // piece; disposing the writer also closes the stream.
                        using (var fileStream = AuthFile.OpenWrite(stOutputFile))
                        {
                            using (var sw = new StreamWriter(fileStream))
                            {
                                sw.Write(stDoc);
                            }
                        }
                        Console.WriteLine("Done.");
                    }
                    catch (Exception ex)
                    {
                        nExitCode = Common.EXIT_CODE_ERROR;
                        Common.Error("Error during project processing ", "", stPath, ex);
                    }
                    finally
                    {
                        timer.Stop();

                        Console.Write("DocExport: Closing project... ");
                        // Closing the project in finally releases it whether the export succeeded
                        // or failed.
                        project.Close();
                        Console.WriteLine("Done.");
                    }
                    // The timing is printed only after a successful export.
                    if (nExitCode == Common.EXIT_CODE_OK)
                    {
                        var tsRun = timer.Elapsed;
                        Console.WriteLine("Exported in {0:00}.{1:00} sec.",
                                          tsRun.Hours * 3600 + tsRun.Minutes * 60 + tsRun.Seconds,
                                          tsRun.Milliseconds / 10);
                    }
                }
                // A headless run ends the process here with the accumulated exit code, which is 0
                // on success.
                if (APEnvironment.Engine.Frame == null)
                {
                    APEnvironment.Engine.Shutdown();
                    System.Environment.Exit(nExitCode);
                }
            }
        }
    }
}
