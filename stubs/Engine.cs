// Stand-in for the host IDE: its engine (command line, OEM customization, messages, commands with
// the check command) and the host program, which loads the plug-ins beside it and starts them
// with or without its window.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LanguageModelManager;
using PELTELOR.ElreVia.MessageService;
using PELTELOR.ElreVia.ObjectManager;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.Engine
{
    /// <summary>
    /// The command line: --name=value options, --name switches and one bare argument, the
    /// project to open.
    /// </summary>
    public class HostCommandLineManager : ICommandLineManager
    {
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _switches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public HostCommandLineManager(string[] args)
        {
            foreach (string stArg in args)
            {
                if (!stArg.StartsWith("--"))
                {
                    ProjectPath = stArg;
                    continue;
                }
                int nEqual = stArg.IndexOf('=');
                if (nEqual < 0)
                    _switches.Add(stArg.Substring(2));
                else
                    _options[stArg.Substring(2, nEqual - 2)] = stArg.Substring(nEqual + 1);
            }
        }

        /// <summary>
        /// The bare argument, or null.
        /// </summary>
        public string ProjectPath { get; }

        public IEnumerable<KeyValuePair<string, string>> Options
        {
            get { return _options; }
        }

        public bool HasSwitch(string stName)
        {
            return _switches.Contains(stName);
        }

        public string GetOption(string stName)
        {
            _options.TryGetValue(stName, out string stValue);
            return stValue;
        }
    }

    /// <summary>
    /// OEM values: the appSettings of Host.exe.config, key "section/key" (or "key"), and values
    /// that a test sets.
    /// </summary>
    public class HostOEMCustomization : IOEMCustomization
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HostOEMCustomization()
        {
            var settings = ConfigurationManager.OpenExeConfiguration(typeof(HostOEMCustomization).Assembly.Location).AppSettings.Settings;
            foreach (string stKey in settings.AllKeys)
                _values[stKey] = settings[stKey].Value;
        }

        private static string Key(string stSection, string stKey)
        {
            return string.IsNullOrEmpty(stSection) ? stKey : stSection + "/" + stKey;
        }

        public void SetValue(string stSection, string stKey, string stValue)
        {
            _values[Key(stSection, stKey)] = stValue;
        }

        public string ProductName
        {
            get { return HasValue(null, "ProductName") ? GetStringValue(null, "ProductName") : typeof(HostEngine).Assembly.GetName().Name; }
        }

        public bool HasValue(string stSection, string stKey)
        {
            return _values.ContainsKey(Key(stSection, stKey));
        }

        public object GetValue(string stSection, string stKey)
        {
            return GetStringValue(stSection, stKey);
        }

        public string GetStringValue(string stSection, string stKey)
        {
            _values.TryGetValue(Key(stSection, stKey), out string stValue);
            return stValue;
        }

        public bool GetBoolValue(string stSection, string stKey)
        {
            return bool.Parse(GetStringValue(stSection, stKey));
        }
    }

    /// <summary>
    /// The host's commands: the check command and the components that are commands.
    /// </summary>
    public class HostCommandManager : ICommandManager
    {
        public static readonly Guid GUID_CHECKCOMMAND = new Guid("{b2948d00-e68d-4a5e-a0f2-fa9b53753969}");

        private readonly CheckCommand _checkCommand;

        public HostCommandManager(ILanguageModelManager17 languageModel)
        {
            _checkCommand = new CheckCommand(languageModel);
        }

        public ICommand GetCommand(Guid commandGuid)
        {
            if (commandGuid == GUID_CHECKCOMMAND)
                return _checkCommand;
            return CM.Singleton.GetInstances<ICommand>().FirstOrDefault(c => c.GetType().GetCustomAttribute<TypeGuidAttribute>()?.Guid == commandGuid);
        }

        /// <summary>
        /// Compiles the projects that provide the language model; throws naming the first error.
        /// </summary>
        private class CheckCommand : ICommand
        {
            private readonly ILanguageModelManager17 _languageModel;

            public CheckCommand(ILanguageModelManager17 languageModel)
            {
                _languageModel = languageModel;
            }

            public string[] BatchCommand
            {
                get { return new[] { "build", "check" }; }
            }

            public void ExecuteBatch(string[] arguments)
            {
                if (!_languageModel.Compile(Guid.Empty))
                    throw new InvalidOperationException("Build failed: " + ((HostLanguageModelManager)_languageModel).FirstError);
            }
        }
    }

    public class HostEditorManager : IEditorManager
    {
        /// <summary>
        /// The stand-in has no editors.
        /// </summary>
        public IEditor[] GetEditors()
        {
            return new IEditor[0];
        }
    }

    public class HostProgressCallback : IProgressCallback
    {
        public bool Abortable { get; set; }

        public void NextTask(string stTask, int nTaskLength, string stDetail)
        {
            Console.WriteLine(stTask);
        }

        public void Finish()
        {
        }
    }

    /// <summary>
    /// The engine: the host's services, registered in the component model.
    /// </summary>
    public class HostEngine : IEngine9
    {
        public HostEngine(string[] args)
        {
            CommandLine = new HostCommandLineManager(args);
            ProjectManager = new ProjectManager();
            LanguageModel = new HostLanguageModelManager(ProjectManager);
            CommandManager = new HostCommandManager(LanguageModel);
            OEM = new HostOEMCustomization();
            CM model = CM.Singleton;
            model.Clear();
            model.Register(this);
            model.Register(ProjectManager);
            model.Register(LanguageModel);
            model.Register(new HostObjectManager(ProjectManager));
            model.Register(new HostManagedLibraryManager(ProjectManager));
            model.Register(new HostLibraryLoader());
            model.Register(new HostCompiledLibraryCreator());
            model.Register(new HostMessageService(this));
        }

        public HostCommandLineManager CommandLine { get; }

        public ProjectManager ProjectManager { get; }

        public HostLanguageModelManager LanguageModel { get; }

        public HostOEMCustomization OEM { get; }

        public IOEMCustomization OEMCustomization
        {
            get { return OEM; }
        }

        public IProjects Projects
        {
            get { return ProjectManager; }
        }

        public ICommandLineManager CommandLineManager
        {
            get { return CommandLine; }
        }

        public ICommandManager CommandManager { get; }

        public IEditorManager EditorManager { get; } = new HostEditorManager();

        public IWinFormWrapper Frame { get; set; }

        public event Action UIReady;

        public event Action ConsoleReady;

        /// <summary>
        /// Loads the plug-ins beside the host, checks the command-line options that they add and
        /// starts the system instances.
        /// </summary>
        public void LoadComponents()
        {
            IList<ISystemInstanceRequiresInitialization> systemInstances = ComponentManager.Singleton.LoadComponents();
            foreach (KeyValuePair<string, string> option in CommandLine.Options)
            {
                foreach (ICommandLineOptionDescription description in CM.Singleton.GetInstances<ICommandLineOptionDescription>())
                {
                    if (string.Equals(description.CmdName, option.Key, StringComparison.OrdinalIgnoreCase))
                        description.Check(option.Value);
                }
            }
            foreach (ISystemInstanceRequiresInitialization systemInstance in systemInstances)
                systemInstance.OnAllSystemInstancesAvailable();
        }

        public void RaiseReady()
        {
            if (Frame != null)
                UIReady?.Invoke();
            else
                ConsoleReady?.Invoke();
        }

        public void Shutdown()
        {
            foreach (IProject project in ProjectManager.Projects)
                project.Close();
        }

        public IProgressCallback StartLengthyOperation()
        {
            return new HostProgressCallback();
        }

        /// <summary>
        /// Runs the method on the thread of the window, or at once without a window.
        /// </summary>
        public object InvokeInPrimaryThread(Delegate method, object[] arguments, bool bAsync)
        {
            Control frame = Frame as Control;
            if (frame != null && frame.InvokeRequired)
                return frame.Invoke(method, arguments);
            try
            {
                return method.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }

    /// <summary>
    /// The host program.
    /// </summary>
    public static class HostProgram
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var engine = new HostEngine(args);
            engine.LoadComponents();
            if (engine.CommandLine.HasSwitch("noUI"))
            {
                engine.RaiseReady();
                engine.Shutdown();
                return 0;
            }
            Application.EnableVisualStyles();
            using (var frame = new HostMainForm(engine))
                Application.Run(frame);
            engine.Shutdown();
            return 0;
        }
    }
}

namespace PELTELOR.ElreVia.MessageService
{
    /// <summary>
    /// Messages: errors go to stderr, and into a message box where the host has its window;
    /// prompts take their default without a window and ask in a message box with one.
    /// </summary>
    public class HostMessageService : IMessageServiceWithKeys
    {
        private readonly Engine.HostEngine _engine;

        public HostMessageService(Engine.HostEngine engine)
        {
            _engine = engine;
        }

        public void Error(string stMessage, string stMessageKey, params object[] arguments)
        {
            string stText = string.Join(" ", new object[] { stMessage }.Concat(arguments.Where(a => !(a is Exception))));
            Exception exception = arguments.OfType<Exception>().FirstOrDefault();
            if (exception != null && !stText.Contains(exception.Message))
                stText += Environment.NewLine + exception.Message;
            Console.Error.WriteLine(stText);
            if (_engine.Frame != null)
                MessageBox.Show(_engine.Frame, stText, _engine.OEMCustomization.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] arguments)
        {
            if (_engine.Frame == null)
                return defaultResult;
            MessageBoxButtons buttons = choice == PromptChoice.YesNo ? MessageBoxButtons.YesNo
                : choice == PromptChoice.YesNoCancel ? MessageBoxButtons.YesNoCancel
                : choice == PromptChoice.OKCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
            switch (MessageBox.Show(_engine.Frame, string.Format(stMessage, arguments), _engine.OEMCustomization.ProductName, buttons, MessageBoxIcon.Question))
            {
                case DialogResult.Yes: return PromptResult.Yes;
                case DialogResult.No: return PromptResult.No;
                case DialogResult.Cancel: return PromptResult.Cancel;
                default: return PromptResult.OK;
            }
        }
    }
}
