// Stand-in for the host IDE: its projects. It opens the stand-in's own project file format (XML,
// .library or .project, see shared/DESIGN.md), finds the referenced libraries beside a project and
// serves the objects, the project structure and the library manager to the DocExport plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelManager;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// An open project.
    /// </summary>
    public class HostProject : IProject
    {
        internal static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

        private readonly ProjectManager _manager;
        private readonly ProjectAttributes[] _attributes;

        internal HostProject(ProjectManager manager, int nHandle, string stPath, ProjectAttributes[] attributes)
        {
            _manager = manager;
            Handle = nHandle;
            Path = stPath;
            _attributes = attributes;
        }

        public int Handle { get; }

        /// <summary>
        /// "" for the primary project; a library's display name.
        /// </summary>
        public string Id { get; internal set; } = string.Empty;

        public string Path { get; }

        public bool Primary
        {
            get { return HasAttribute(ProjectAttributes.Primary); }
        }

        /// <summary>
        /// Every object, in the order of the project file.
        /// </summary>
        public List<HostObject> Objects { get; } = new List<HostObject>();

        /// <summary>
        /// The objects at the top of the project tree.
        /// </summary>
        public List<HostObject> RootObjects { get; } = new List<HostObject>();

        public HostProjectInfoObject Info { get; internal set; }

        public HostLibManObject LibMan { get; internal set; }

        public bool HasAttribute(ProjectAttributes attribute)
        {
            return _attributes.Contains(attribute);
        }

        public HostObject FindObject(Guid objectGuid)
        {
            return Objects.FirstOrDefault(o => o.ObjectGuid == objectGuid);
        }

        public void Close()
        {
            _manager.Close(this);
        }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// The open projects. A primary project brings the libraries it references, found among the
    /// .library files in its folder, as non-primary projects that provide the language model.
    /// </summary>
    public class ProjectManager : IProjects4
    {
        private readonly List<HostProject> _projects = new List<HostProject>();
        private readonly HashSet<string> _locks = new HashSet<string>();
        private int _nNextHandle;

        public IProject PrimaryProject
        {
            get { return _projects.FirstOrDefault(p => p.Primary); }
        }

        public IProject[] Projects
        {
            get { return _projects.ToArray(); }
        }

        public HostProject[] OpenProjects
        {
            get { return _projects.ToArray(); }
        }

        public IProject GetProjectByHandle(int nHandle)
        {
            return _projects.FirstOrDefault(p => p.Handle == nHandle);
        }

        public HostProject GetOpenProject(int nHandle)
        {
            return _projects.FirstOrDefault(p => p.Handle == nHandle) ?? throw new InvalidProjectHandleException(nHandle);
        }

        public IProject OpenProject(string stPath, params ProjectAttributes[] attributes)
        {
            return OpenProject(stPath, true, attributes);
        }

        public IProject OpenProject(string stPath, bool bUpdateLibraries, params ProjectAttributes[] attributes)
        {
            stPath = System.IO.Path.GetFullPath(stPath);
            string stLock = stPath + ".lock";
            if (File.Exists(stLock) && !_locks.Contains(stLock))
                throw new ProjectConcurrentlyInUseException(stPath);
            XDocument document = XDocument.Load(stPath);
            if (attributes.Contains(ProjectAttributes.Primary) && PrimaryProject != null)
                PrimaryProject.Close();
            HostProject project = Load(document, stPath, attributes);
            if (!attributes.Contains(ProjectAttributes.ReadOnly))
            {
                File.WriteAllText(stLock, System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                _locks.Add(stLock);
            }
            return project;
        }

        internal void Close(HostProject project)
        {
            if (!_projects.Remove(project))
                return;
            string stLock = project.Path + ".lock";
            if (_locks.Remove(stLock))
                File.Delete(stLock);
            if (project.Primary)
            {
                foreach (HostProject library in _projects.Where(p => !p.Primary).ToArray())
                    Close(library);
            }
        }

        private HostProject Load(XDocument document, string stPath, ProjectAttributes[] attributes)
        {
            var project = new HostProject(this, _nNextHandle++, stPath, attributes);
            var reader = new ProjectFileReader(project);
            reader.Read(document.Root);
            _projects.Add(project);
            foreach (HostLibManItem item in project.LibMan.Items)
                item.Library = FindOrOpenLibrary(item.LibraryName, System.IO.Path.GetDirectoryName(stPath));
            return project;
        }

        private HostProject FindOrOpenLibrary(string stDisplayName, string stFolder)
        {
            HostProject project = _projects.FirstOrDefault(p => !p.Primary && string.Equals(p.Id, stDisplayName, StringComparison.OrdinalIgnoreCase));
            if (project != null)
                return project;
            string stFile = FindLibraryFile(stDisplayName, stFolder, out XDocument document);
            if (stFile == null)
                return null;
            project = Load(document, stFile, new[] { ProjectAttributes.ProvidesLanguageModel, ProjectAttributes.ReadOnly });
            project.Id = project.Info.DisplayName;
            return project;
        }

        /// <summary>
        /// The .library file in the folder whose information gives the display name, or null.
        /// </summary>
        internal static string FindLibraryFile(string stDisplayName, string stFolder, out XDocument document)
        {
            foreach (string stFile in Directory.GetFiles(stFolder, "*.library").OrderBy(f => f, StringComparer.Ordinal))
            {
                document = XDocument.Load(stFile);
                var info = new HostProjectInfoObject(null);
                ProjectFileReader.ReadInfo(document.Root.Element("Info"), info);
                if (string.Equals(info.DisplayName, stDisplayName, StringComparison.OrdinalIgnoreCase))
                    return stFile;
            }
            document = null;
            return null;
        }
    }

    /// <summary>
    /// Reads a project file into a project's objects.
    /// </summary>
    internal class ProjectFileReader
    {
        private static readonly string[] TREE_ELEMENTS = { "Folder", "POU", "DUT", "GVL", "Interface", "Method", "Property", "Get", "Set",
            "Action", "Transition", "ExternalFile", "Empty", "Device", "PlcLogic", "Application" };

        private readonly HostProject _project;
        private int _nIndex;

        internal ProjectFileReader(HostProject project)
        {
            _project = project;
        }

        internal void Read(XElement root)
        {
            if (root == null || root.Name != "Project")
                throw new InvalidDataException(_project.Path + " is no project file.");
            var infoMeta = new HostObject(_project, "Info", HostProject.GUID_PROJECTINFOOBJECT, "Project Information", null);
            _project.Info = new HostProjectInfoObject(infoMeta);
            infoMeta.Object = _project.Info;
            ReadInfo(root.Element("Info"), _project.Info);
            _project.Objects.Add(infoMeta);

            var libManMeta = new HostObject(_project, "Libraries", NewGuid(null), "Library Manager", null);
            _project.LibMan = new HostLibManObject(libManMeta);
            libManMeta.Object = _project.LibMan;
            ReadLibraries(root.Element("Libraries"), _project.LibMan);
            _project.Objects.Add(libManMeta);

            foreach (XElement element in root.Elements().Where(e => TREE_ELEMENTS.Contains(e.Name.LocalName)))
                _project.RootObjects.Add(ReadObject(element, null));
        }

        private Guid NewGuid(string stGuid)
        {
            if (!string.IsNullOrEmpty(stGuid))
                return new Guid(stGuid);
            // Without a Guid attribute the object gets one made from the file and its position, so
            // it is the same each time the file is opened.
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(System.IO.Path.GetFileName(_project.Path) + "#" + _nIndex++)));
        }

        internal static void ReadInfo(XElement infoElement, HostProjectInfoObject info)
        {
            if (infoElement == null)
                return;
            var categories = new List<HostLibraryCategory>();
            var selected = new List<Guid>();
            foreach (XElement element in infoElement.Elements())
            {
                string stKey = (string)element.Attribute("Key");
                switch (element.Name.LocalName)
                {
                    case "String": info.Values[stKey] = element.Value; break;
                    case "Bool": info.Values[stKey] = bool.Parse(element.Value); break;
                    case "Int": info.Values[stKey] = int.Parse(element.Value); break;
                    case "Date": info.Values[stKey] = DateTime.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "Version": info.Values[stKey] = new HostVersion(element.Value); break;
                    case "Category":
                        var category = new HostLibraryCategory(new Guid((string)element.Attribute("Id")), (string)element.Attribute("Name"),
                            element.Attribute("Parent") != null ? new Guid((string)element.Attribute("Parent")) : Guid.Empty);
                        categories.Add(category);
                        if ((bool?)element.Attribute("Selected") == true)
                            selected.Add(category.Id);
                        break;
                    default: throw new InvalidDataException("Unknown information element <" + element.Name + ">.");
                }
            }
            if (categories.Count > 0)
            {
                info.Values["LibraryCategories"] = categories.Cast<ProjectInfoObject.ILibraryCategory>().ToArray();
                info.Values["LibraryCategoryIds"] = selected.ToArray();
            }
        }

        private static void ReadLibraries(XElement librariesElement, HostLibManObject libMan)
        {
            if (librariesElement == null)
                return;
            foreach (XElement element in librariesElement.Elements())
            {
                string stName = (string)element.Attribute("Name");
                string stNamespace = (string)element.Attribute("Namespace");
                HostLibManItem item;
                if (element.Name == "Placeholder")
                {
                    string stResolution = (string)element.Attribute("DefaultResolution");
                    item = new HostPlaceholderLibManItem(stName, stNamespace ?? stName.TrimStart('#'), stResolution,
                        element.Attribute("ResolverGuid") != null ? new Guid((string)element.Attribute("ResolverGuid")) : Guid.Empty);
                }
                else if (element.Name == "Library")
                {
                    new HostLibraryLoader().ParseDisplayName(stName, out string stTitle, out _, out _);
                    item = new HostLibManItem(stName, stNamespace ?? stTitle);
                }
                else
                {
                    throw new InvalidDataException("Unknown library element <" + element.Name + ">.");
                }
                item.QualifiedOnly = (bool?)element.Attribute("QualifiedOnly") ?? false;
                item.Optional = (bool?)element.Attribute("Optional") ?? false;
                item.SystemLibrary = (bool?)element.Attribute("SystemLibrary") ?? false;
                item.LinkAllContent = (bool?)element.Attribute("LinkAllContent") ?? false;
                item.HideWhenReferencedAsDependency = (bool?)element.Attribute("HideWhenReferencedAsDependency") ?? false;
                item.PublishSymbolsInContainer = (bool?)element.Attribute("PublishSymbolsInContainer") ?? false;
                foreach (XElement parameter in element.Elements("Parameter"))
                {
                    var scanner = new Scanner((string)parameter.Attribute("Value"), false, false, false, false);
                    item.Parameters[(string)parameter.Attribute("Name")] = new Parser(scanner).ParseExpression();
                }
                libMan.Items.Add(item);
            }
        }

        private HostObject ReadObject(XElement element, HostObject parent)
        {
            string stKind = element.Name.LocalName;
            string stName = (string)element.Attribute("Name") ?? stKind;
            var meta = new HostObject(_project, stKind, NewGuid((string)element.Attribute("Guid")), stName, parent);
            _project.Objects.Add(meta);
            meta.Declaration = element.Element("Declaration")?.Value;
            meta.Implementation = element.Element("Implementation")?.Value;
            meta.Documentation = (string)element.Attribute("Doc");
            meta.ExcludeFromBuild = (bool?)element.Attribute("ExcludeFromBuild") ?? false;
            meta.External = (bool?)element.Attribute("External") ?? false;
            meta.EnableSystemCall = (bool?)element.Attribute("EnableSystemCall") ?? false;
            meta.CompilerDefines = (string)element.Attribute("CompilerDefines");
            meta.LinkAlways = (bool?)element.Attribute("LinkAlways") ?? false;
            meta.ExcludeFromBuildLocal = (bool?)element.Attribute("ExcludeFromBuildLocal") ?? false;
            meta.ExportDenied = (bool?)element.Attribute("ExportDenied") ?? false;
            if (stKind == "ExternalFile")
            {
                bool bEmbedded = (bool?)element.Attribute("Embedded") ?? false;
                meta.Object = new HostExternalFileObject(meta, (string)element.Attribute("Path"), bEmbedded,
                    bEmbedded ? Convert.FromBase64String(element.Value.Trim()) : null);
            }
            else if (stKind == "Empty")
            {
                meta.Object = new HostEmptyObject(meta, new Guid((string)element.Attribute("OriginalType")));
            }
            else
            {
                bool bUnderInterface = parent != null && (parent.Kind == "Interface" || parent.Parent?.Kind == "Interface");
                meta.Object = HostObjectBase.Create(meta, bUnderInterface);
            }
            foreach (XElement child in element.Elements().Where(e => TREE_ELEMENTS.Contains(e.Name.LocalName)))
                ReadObject(child, meta);
            return meta;
        }
    }

    /// <summary>
    /// The host's object manager over the open projects.
    /// </summary>
    public class HostObjectManager : IObjectManager11
    {
        private readonly ProjectManager _projects;

        public HostObjectManager(ProjectManager projects)
        {
            _projects = projects;
        }

        public Guid[] GetAllObjects(int nProjectHandle)
        {
            return _projects.GetOpenProject(nProjectHandle).Objects.Select(o => o.ObjectGuid).ToArray();
        }

        public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
        {
            return _projects.GetOpenProject(nProjectHandle).FindObject(objectGuid);
        }

        public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
        {
            return _projects.GetOpenProject(nProjectHandle).FindObject(objectGuid);
        }

        public bool ExistsObject(int nProjectHandle, Guid objectGuid)
        {
            return _projects.GetOpenProject(nProjectHandle).FindObject(objectGuid) != null;
        }

        public bool ExistsProject(int nProjectHandle)
        {
            return _projects.GetProjectByHandle(nProjectHandle) != null;
        }

        public void FinishLoadProject(int nProjectHandle)
        {
            _projects.GetOpenProject(nProjectHandle);
        }

        public IProjectStructure GetProjectStructure(int nProjectHandle)
        {
            return new HostProjectStructure(_projects.GetOpenProject(nProjectHandle));
        }

        /// <summary>
        /// Asks whether an object may be exported; the host vetoes objects marked ExportDenied.
        /// </summary>
        public void RaiseObjectExporting(object sender, ObjectCancelEventArgs e)
        {
            HostObject obj = _projects.GetOpenProject(e.ProjectHandle).FindObject(e.ObjectGuid);
            if (obj != null && obj.ExportDenied)
                e.Exception = new UnauthorizedAccessException("The export of " + obj.Name + " is denied.");
        }
    }

    public class HostProjectStructure : IProjectStructure
    {
        private readonly HostProject _project;

        public HostProjectStructure(HostProject project)
        {
            _project = project;
        }

        public int ProjectHandle
        {
            get { return _project.Handle; }
        }

        public IPSNode[] GetNodes()
        {
            return _project.RootObjects.Select(o => (IPSNode)new HostPSNode(o)).ToArray();
        }

        /// <summary>
        /// Every node of the tree, each before its children.
        /// </summary>
        public IPSNode[] GetAllNodes()
        {
            var nodes = new List<IPSNode>();
            var pending = new Stack<IPSNode>(GetNodes().Reverse());
            while (pending.Count > 0)
            {
                IPSNode node = pending.Pop();
                nodes.Add(node);
                foreach (IPSNode child in node.GetNodes().Reverse())
                    pending.Push(child);
            }
            return nodes.ToArray();
        }
    }

    /// <summary>
    /// A node of the project structure: one object of the tree.
    /// </summary>
    public class HostPSNode : IPSNode
    {
        private readonly HostObject _object;

        public HostPSNode(HostObject obj)
        {
            _object = obj;
        }

        public int ProjectHandle
        {
            get { return _object.ProjectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _object.ObjectGuid; }
        }

        public Type ObjectType
        {
            get { return _object.ObjectType; }
        }

        public bool IsFolder
        {
            get { return _object.Kind == "Folder"; }
        }

        public IPSNode ParentNode
        {
            get { return _object.Parent != null ? new HostPSNode(_object.Parent) : null; }
        }

        public string GetName(bool bWithExtension)
        {
            return _object.Name;
        }

        public IPSNode[] GetNodes()
        {
            return _object.Children.Select(c => (IPSNode)new HostPSNode(c)).ToArray();
        }

        public IObject GetObject(bool bToModify)
        {
            return _object.Object;
        }

        public override bool Equals(object obj)
        {
            return obj is HostPSNode other && other._object == _object;
        }

        public override int GetHashCode()
        {
            return _object.GetHashCode();
        }
    }

    /// <summary>
    /// The library repository: the folder of the primary project.
    /// </summary>
    public class HostManagedLibraryManager : IManagedLibraryManager, IManagedLibraryRepository
    {
        private readonly ProjectManager _projects;

        public HostManagedLibraryManager(ProjectManager projects)
        {
            _projects = projects;
        }

        public string RootFolder
        {
            get { return _projects.PrimaryProject != null ? Path.GetDirectoryName(_projects.PrimaryProject.Path) : null; }
        }

        public IManagedLibrary FindLibrary(string stDisplayName, out IManagedLibraryRepository repository)
        {
            repository = null;
            HostProject open = _projects.OpenProjects.FirstOrDefault(p => !p.Primary && string.Equals(p.Id, stDisplayName, StringComparison.OrdinalIgnoreCase));
            HostProjectInfoObject info = open?.Info;
            if (info == null && RootFolder != null && ProjectManager.FindLibraryFile(stDisplayName, RootFolder, out var document) != null)
            {
                info = new HostProjectInfoObject(null);
                ProjectFileReader.ReadInfo(document.Root.Element("Info"), info);
            }
            if (info == null)
                return null;
            repository = this;
            return new HostManagedLibrary(info);
        }
    }

    public class HostLibraryLoader : ILibraryLoader3
    {
        private static readonly Regex DISPLAY_NAME = new Regex(@"^(?<title>.*?),\s*(?<version>[^,(]*?)\s*\((?<company>.*)\)$");

        /// <summary>
        /// Splits "Title, Version (Company)"; a name of another form is all title.
        /// </summary>
        public void ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stCompany)
        {
            Match match = DISPLAY_NAME.Match(stDisplayName.Trim());
            if (!match.Success)
            {
                stTitle = stDisplayName.Trim();
                stVersion = null;
                stCompany = null;
                return;
            }
            stTitle = match.Groups["title"].Value;
            stVersion = match.Groups["version"].Value;
            stCompany = match.Groups["company"].Value;
        }
    }

    public class HostCompiledLibraryCreator : ICompiledLibraryCreator
    {
        public bool IsLibraryPath(string stPath)
        {
            return string.Equals(Path.GetExtension(stPath), ".library", StringComparison.OrdinalIgnoreCase);
        }
    }
}
