// Stand-in for the host IDE: the objects of a project (POUs, DUTs, GVLs, interfaces, methods,
// properties, actions, transitions, external files, folders, devices, the project information and
// the library manager), as the DocExport plug-in reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.ExternalFileObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// One object of a project: its place in the tree, its texts and its properties. The element
    /// name of the project file tells its kind.
    /// </summary>
    public class HostObject : IMetaObject, IDocumentationProperty, IBuildProperty3
    {
        internal static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
        internal static readonly Guid GUID_DOCUMENTATIONPROPERTY = new Guid("{613C3058-08E8-47fc-A572-4B88D0C9FFC8}");

        public HostObject(HostProject project, string stKind, Guid objectGuid, string stName, HostObject parent)
        {
            Project = project;
            Kind = stKind;
            ObjectGuid = objectGuid;
            Name = stName;
            Parent = parent;
            parent?.Children.Add(this);
        }

        public HostProject Project { get; }

        /// <summary>
        /// The element name in the project file: POU, DUT, GVL, Interface, Method, Property, Get,
        /// Set, Action, Transition, ExternalFile, Empty, Folder, Device, PlcLogic, Application,
        /// Info or Libraries.
        /// </summary>
        public string Kind { get; }

        public Guid ObjectGuid { get; }

        public string Name { get; }

        public HostObject Parent { get; }

        public List<HostObject> Children { get; } = new List<HostObject>();

        /// <summary>
        /// The ST declaration; null where the object has none.
        /// </summary>
        public string Declaration { get; set; }

        /// <summary>
        /// The ST implementation; null where the object has none.
        /// </summary>
        public string Implementation { get; set; }

        public string Documentation { get; set; }

        public bool ExcludeFromBuild { get; set; }

        public bool External { get; set; }

        public bool EnableSystemCall { get; set; }

        public string CompilerDefines { get; set; }

        public bool LinkAlways { get; set; }

        public bool ExcludeFromBuildLocal { get; set; }

        /// <summary>
        /// The host vetoes the export of this object.
        /// </summary>
        public bool ExportDenied { get; set; }

        public IObject Object { get; internal set; }

        public int ProjectHandle
        {
            get { return Project.Handle; }
        }

        public Guid ParentObjectGuid
        {
            get { return Parent != null ? Parent.ObjectGuid : Guid.Empty; }
        }

        public Type ObjectType
        {
            get { return Object.GetType(); }
        }

        public Guid[] SubObjectGuids
        {
            get { return Children.Select(c => c.ObjectGuid).ToArray(); }
        }

        /// <summary>
        /// The application that the object stands under, or null.
        /// </summary>
        public HostObject Application
        {
            get
            {
                for (HostObject current = Parent; current != null; current = current.Parent)
                {
                    if (current.Kind == "Application")
                        return current;
                }
                return null;
            }
        }

        public object GetProperty(Guid propertyGuid)
        {
            if (propertyGuid == GUID_BUILDPROPERTY)
                return this;
            if (propertyGuid == GUID_DOCUMENTATIONPROPERTY && Kind == "Folder")
                return this;
            return null;
        }

        public override string ToString()
        {
            return Kind + " " + Name;
        }
    }

    /// <summary>
    /// The base of the objects: each kind is a class of its own that implements the interface of
    /// its kind.
    /// </summary>
    public abstract class HostObjectBase : IObject
    {
        protected HostObjectBase(HostObject metaObject)
        {
            Meta = metaObject;
        }

        public HostObject Meta { get; }

        public IMetaObject MetaObject
        {
            get { return Meta; }
        }

        public IVarDeclObject Interface
        {
            get { return new HostTextVarDeclObject(Meta); }
        }

        public IImplementationObject Implementation
        {
            get { return new HostSTImplementationObject(Meta); }
        }

        /// <summary>
        /// Creates the object of the kind that the meta object has.
        /// </summary>
        internal static HostObjectBase Create(HostObject meta, bool bUnderInterface)
        {
            switch (meta.Kind)
            {
                case "Folder": return new HostFolderObject(meta);
                case "POU": return new HostPouObject(meta);
                case "DUT": return new HostDutObject(meta);
                case "GVL": return new HostGvlObject(meta);
                case "Interface": return new HostInterfaceObject(meta);
                case "Method": return bUnderInterface ? (HostObjectBase)new HostInterfaceMethodObject(meta) : new HostPouMethodObject(meta);
                case "Property": return bUnderInterface ? (HostObjectBase)new HostInterfacePropertyObject(meta) : new HostPropertyObject(meta);
                case "Get":
                case "Set": return bUnderInterface ? (HostObjectBase)new HostInterfacePropertyAccessorObject(meta) : new HostPropertyAccessorObject(meta);
                case "Action": return new HostActionObject(meta);
                case "Transition": return new HostTransitionObject(meta);
                case "Device": return new HostDeviceObject(meta);
                case "PlcLogic": return new HostPlcLogicObject(meta);
                case "Application": return new HostApplicationObject(meta);
                default: throw new InvalidDataException("Unknown element <" + meta.Kind + "> in " + meta.Project.Path);
            }
        }
    }

    public class HostTextDocument : ITextDocument
    {
        public HostTextDocument(string stText)
        {
            Text = stText ?? string.Empty;
        }

        public string Text { get; }
    }

    public class HostTextVarDeclObject : HostObjectBase, ITextVarDeclObject
    {
        public HostTextVarDeclObject(HostObject meta)
            : base(meta)
        {
        }

        public ITextDocument TextDocument
        {
            get { return new HostTextDocument(Meta.Declaration); }
        }
    }

    public class HostSTImplementationObject : HostObjectBase, ISTImplementationObject
    {
        public HostSTImplementationObject(HostObject meta)
            : base(meta)
        {
        }

        public ITextDocument TextDocument
        {
            get { return new HostTextDocument(Meta.Implementation); }
        }
    }

    public class HostFolderObject : HostObjectBase, IHasDocumentation
    {
        public HostFolderObject(HostObject meta) : base(meta) { }
    }

    public class HostPouObject : HostObjectBase, IPOUObject
    {
        public HostPouObject(HostObject meta) : base(meta) { }
    }

    public class HostDutObject : HostObjectBase, IDUTObject
    {
        public HostDutObject(HostObject meta) : base(meta) { }
    }

    public class HostGvlObject : HostObjectBase, IGVLObject
    {
        public HostGvlObject(HostObject meta) : base(meta) { }
    }

    public class HostInterfaceObject : HostObjectBase, IInterfaceObject
    {
        public HostInterfaceObject(HostObject meta) : base(meta) { }
    }

    public class HostPouMethodObject : HostObjectBase, IPOUMethodObject
    {
        public HostPouMethodObject(HostObject meta) : base(meta) { }
    }

    public class HostInterfaceMethodObject : HostObjectBase, IInterfaceMethodObject
    {
        public HostInterfaceMethodObject(HostObject meta) : base(meta) { }
    }

    public class HostPropertyObject : HostObjectBase, IPropertyObject
    {
        public HostPropertyObject(HostObject meta) : base(meta) { }
    }

    public class HostInterfacePropertyObject : HostObjectBase, IInterfacePropertyObject
    {
        public HostInterfacePropertyObject(HostObject meta) : base(meta) { }
    }

    public class HostPropertyAccessorObject : HostObjectBase, IPropertyAccessorObject
    {
        public HostPropertyAccessorObject(HostObject meta) : base(meta) { }
    }

    public class HostInterfacePropertyAccessorObject : HostObjectBase, IInterfacePropertyAccessorObject
    {
        public HostInterfacePropertyAccessorObject(HostObject meta) : base(meta) { }
    }

    public class HostActionObject : HostObjectBase, IActionObject
    {
        public HostActionObject(HostObject meta) : base(meta) { }
    }

    public class HostTransitionObject : HostObjectBase, ITransitionObject
    {
        public HostTransitionObject(HostObject meta) : base(meta) { }
    }

    public class HostDeviceObject : HostObjectBase, IDeviceObject
    {
        public HostDeviceObject(HostObject meta) : base(meta) { }
    }

    public class HostPlcLogicObject : HostObjectBase, IPlcLogicObject
    {
        public HostPlcLogicObject(HostObject meta) : base(meta) { }
    }

    public class HostApplicationObject : HostObjectBase, IApplicationObject
    {
        public HostApplicationObject(HostObject meta) : base(meta) { }
    }

    /// <summary>
    /// An object whose type is not available; it keeps the GUID of its original type.
    /// </summary>
    public class HostEmptyObject : HostObjectBase, IEmptyObject
    {
        public HostEmptyObject(HostObject meta, Guid originalType)
            : base(meta)
        {
            OriginalObjectTypeGuid = originalType;
        }

        public Guid OriginalObjectTypeGuid { get; }
    }

    /// <summary>
    /// A file that the project refers to, by a path relative to the project, or holds embedded.
    /// </summary>
    public class HostExternalFileObject : HostObjectBase, IExternalFileObject, IFileReference
    {
        private readonly byte[] _data;

        public HostExternalFileObject(HostObject meta, string stRelativePath, bool bEmbedded, byte[] data)
            : base(meta)
        {
            RelativePath = stRelativePath;
            Embedded = bEmbedded;
            _data = data;
        }

        public IFileReference FileReference
        {
            get { return this; }
        }

        public string RelativePath { get; }

        public bool Embedded { get; }

        public string GetAbsolutePath(bool bMustExist)
        {
            string stPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Meta.Project.Path), RelativePath));
            return !bMustExist || File.Exists(stPath) ? stPath : null;
        }

        public byte[] GetPhysicalData()
        {
            if (Embedded)
                return _data;
            string stPath = GetAbsolutePath(true);
            return stPath != null ? File.ReadAllBytes(stPath) : null;
        }
    }

    public class HostVersion : IVersion
    {
        private readonly Version _version;

        public HostVersion(string stVersion)
        {
            _version = new Version(stVersion);
        }

        public override string ToString()
        {
            return _version.ToString();
        }
    }

    public class HostLibraryCategory : ILibraryCategory
    {
        public HostLibraryCategory(Guid id, string stName, Guid parentId)
        {
            Id = id;
            DefaultName = stName;
            ParentCategoryId = parentId;
        }

        public Guid Id { get; }

        public string DefaultName { get; }

        public Guid ParentCategoryId { get; }
    }

    /// <summary>
    /// The project information: typed values by key.
    /// </summary>
    public class HostProjectInfoObject : HostObjectBase, IProjectInfoObject
    {
        public HostProjectInfoObject(HostObject meta)
            : base(meta)
        {
        }

        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public string[] Keys
        {
            get { return Values.Keys.ToArray(); }
        }

        public bool ContainsValue(string stKey)
        {
            return Values.ContainsKey(stKey);
        }

        public object GetValue(string stKey)
        {
            Values.TryGetValue(stKey, out object value);
            return value;
        }

        /// <summary>
        /// "Title, Version (Company)", the name by which the project is referenced as a library.
        /// </summary>
        public string DisplayName
        {
            get { return string.Format("{0}, {1} ({2})", GetValue("Title"), GetValue("Version"), GetValue("Company")); }
        }
    }

    /// <summary>
    /// A reference of the library manager to a library.
    /// </summary>
    public class HostLibManItem : ILibManItem3, IExtendedLibManItemAttributes5
    {
        public HostLibManItem(string stName, string stNamespace)
        {
            Name = stName;
            Namespace = stNamespace;
        }

        public string Name { get; }

        public string Namespace { get; }

        /// <summary>
        /// The display name of the library that the reference is resolved to.
        /// </summary>
        public virtual string LibraryName
        {
            get { return Name; }
        }

        /// <summary>
        /// The library project that the reference is resolved to, or null.
        /// </summary>
        public HostProject Library { get; set; }

        public Dictionary<string, IExpression> Parameters { get; } = new Dictionary<string, IExpression>();

        public bool HideWhenReferencedAsDependency { get; set; }

        public bool PublishSymbolsInContainer { get; set; }

        public bool SystemLibrary { get; set; }

        public bool LinkAllContent { get; set; }

        public bool QualifiedOnly { get; set; }

        public bool Optional { get; set; }

        public IDictionary<string, IExpression> GetParameterValues()
        {
            return Parameters;
        }
    }

    public class HostPlaceholderLibManItem : HostLibManItem, IPlaceholderLibManItem2
    {
        public HostPlaceholderLibManItem(string stName, string stNamespace, string stDefaultResolution, Guid resolverGuid)
            : base(stName, stNamespace)
        {
            DefaultResolution = stDefaultResolution;
            ResolverGuid = resolverGuid;
        }

        public string DefaultResolution { get; }

        public Guid ResolverGuid { get; }

        public override string LibraryName
        {
            get { return DefaultResolution; }
        }

        public IManagedLibrary EffectiveResolution
        {
            get { return Library != null ? new HostManagedLibrary(Library.Info) : null; }
        }
    }

    /// <summary>
    /// The library manager of a project: its references.
    /// </summary>
    public class HostLibManObject : HostObjectBase, ILibManObject
    {
        public HostLibManObject(HostObject meta)
            : base(meta)
        {
        }

        public List<HostLibManItem> Items { get; } = new List<HostLibManItem>();

        public ILibManItem[] GetAllLibraries(bool bRecursive)
        {
            var items = new List<ILibManItem>(Items);
            if (bRecursive)
            {
                var visited = new HashSet<HostProject> { Meta.Project };
                var pending = new Queue<HostLibManItem>(Items);
                while (pending.Count > 0)
                {
                    HostProject library = pending.Dequeue().Library;
                    if (library == null || !visited.Add(library))
                        continue;
                    foreach (HostLibManItem item in library.LibMan.Items)
                    {
                        items.Add(item);
                        pending.Enqueue(item);
                    }
                }
            }
            return items.ToArray();
        }
    }

    public class HostManagedLibrary : IManagedLibrary
    {
        public HostManagedLibrary(HostProjectInfoObject info)
        {
            Info = info;
        }

        public HostProjectInfoObject Info { get; }

        public string DisplayName
        {
            get { return Info.DisplayName; }
        }

        public IProjectInfoObject ProjectInfo
        {
            get { return Info; }
        }
    }
}
