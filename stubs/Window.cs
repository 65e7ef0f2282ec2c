// Stand-in for the host IDE: its main window, with a menu of the commands that the plug-ins
// register. It opens the project named on the command line as the primary project.
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using CM = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.Engine
{
    /// <summary>
    /// The main window; the owner of the dialogs.
    /// </summary>
    public class HostMainForm : Form, IWinFormWrapper
    {
        private readonly HostEngine _engine;
        private readonly ToolStripMenuItem _commandsMenu = new ToolStripMenuItem("&Commands");

        public HostMainForm(HostEngine engine)
        {
            _engine = engine;
            Text = engine.OEMCustomization.ProductName;
            Width = 640;
            Height = 400;
            var menu = new MenuStrip();
            menu.Items.Add(_commandsMenu);
            MainMenuStrip = menu;
            Controls.Add(menu);
            engine.Frame = this;
            CM.Singleton.FrameForm = this;
            Shown += OnShown;
        }

        private void OnShown(object sender, EventArgs e)
        {
            string stPath = _engine.CommandLine.ProjectPath;
            if (stPath != null)
            {
                try
                {
                    IProject project = _engine.Projects.OpenProject(stPath, ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel);
                    Text = _engine.OEMCustomization.ProductName + " - " + project.Path;
                }
                catch (Exception ex)
                {
                    CM.Singleton.GetInstance<IMessageServiceWithKeys>().Error("Could not open the project", "OpenProject", stPath, ex);
                }
            }
            BuildMenu();
            _engine.RaiseReady();
        }

        /// <summary>
        /// Adds the registered commands that are visible outside a context menu.
        /// </summary>
        public void BuildMenu()
        {
            _commandsMenu.DropDownItems.Clear();
            foreach (IStandardCommand command in CM.Singleton.GetInstances<IStandardCommand>().Where(c => c.IsVisible(false)))
            {
                var item = new ToolStripMenuItem(command.Name) { ToolTipText = command.ToolTipText, Enabled = command.Enabled, Tag = command };
                item.Click += (s, a) => command.ExecuteBatch(command.CreateBatchArguments());
                _commandsMenu.DropDownItems.Add(item);
                command.AddedToUI();
            }
        }

        /// <summary>
        /// The menu items of the commands.
        /// </summary>
        public ToolStripItemCollection CommandItems
        {
            get { return _commandsMenu.DropDownItems; }
        }
    }
}
