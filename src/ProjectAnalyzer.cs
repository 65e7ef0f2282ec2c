/*
 * Walks a project structure and turns its objects into documentation nodes for export. POUs, data
 * types, global variable lists and interfaces are gathered into dictionaries keyed by name,
 * external files are copied below a store root, and a separate folder/object tree is built from
 * the same structure. Compiled signatures come from a small wrapper over the precompile contexts
 * chosen in the constructor. _dictNodes links the two views: CreateNode records object nodes by
 * GUID while the tree is built, and the collectors later overwrite those nodes' names with dotted
 * paths through SetAbsoluteName, so the tree must exist first for renaming to take effect. The
 * mutable fields _stPath and _stDeviceApplicationPath carry the current path prefix during
 * traversal, and declaration text or code is only included when ExportGranted lets the
 * object-exporting event pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ExternalFileObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.DocExport
{
    /// <summary>
    /// Responsible for parsing a project structure and collecting data.
    /// </summary>
    class ProjectAnalyzer
    {
        /// <summary>
        /// Structure being analyzed; every traversal starts from its GetNodes or GetAllNodes, and
        /// its handle is cached in _nProjectHandle by the constructor.
        /// </summary>
        private readonly IProjectStructure _projectStructure;
        /// <summary>
        /// Node that CollectPSNodes attaches new children to. The ProjectStructure getter sets it
        /// to a fresh root, and each recursion level saves and restores it so siblings attach to
        /// the same parent.
        /// </summary>
        private INode _currentParentNode;
        /// <summary>
        /// Object nodes recorded by CreateNode, keyed by object GUID, so that collectors can rename
        /// them later through SetAbsoluteName. Folder, device and application nodes are never
        /// stored here, and a later CreateNode for the same GUID overwrites the entry.
        /// </summary>
        private readonly Dictionary<Guid, INode> _dictNodes;
        private readonly int _nProjectHandle;
        /// <summary>
        /// Current path prefix. ParseTreeAndCollectData sets it to a category constant per object,
        /// while CollectDataReferencingProjectStructure extends it with folder and application
        /// names and restores it when leaving a node.
        /// </summary>
        private string _stPath;
        /// <summary>
        /// Prefix for objects below a device, recomputed for each node in ParseTreeAndCollectData
        /// and empty otherwise. It is prepended both to the stored names of collected objects and
        /// to their dictionary keys.
        /// </summary>
        private string _stDeviceApplicationPath;
        /// <summary>
        /// Directory that external file contents are written to, with invalid path characters
        /// replaced by underscores. When null, CollectExternals writes relative to the current
        /// directory using _stPath alone.
        /// </summary>
        private readonly string _stStoreRootPath;
        /// <summary>
        /// Contexts searched for signatures in a fixed order. It stays null when the constructor
        /// finds no matching library context, and then every signature lookup in this class throws
        /// InvalidOperationException.
        /// </summary>
        private readonly ProjectAnalyzerPrecompileContexts _pccs;
        /// <summary>
        /// Namespace per library, looked up with a lowercased library path in GetAllVariables. It
        /// starts empty and is replaced each time the Libraries getter runs, so variables only get
        /// namespaces after that getter has been read.
        /// </summary>
        private Dictionary<string, string> _namespaces;
        /// <summary>
        /// Null until ParseTreeAndCollectData runs; the POUs getter uses null to mean not yet
        /// collected.
        /// </summary>
        private Dictionary<string, POUNode> _dictPOUs;
        /// <summary>
        /// Filled together with _dictPOUs; null until the first collection pass.
        /// </summary>
        private Dictionary<string, AbstractDataTypeNode> _dataTypes;
        /// <summary>
        /// Filled together with _dictPOUs; null until the first collection pass.
        /// </summary>
        private Dictionary<string, GVLObjectNode> _gvlObjects;
        /// <summary>
        /// Filled together with _dictPOUs; null until the first collection pass.
        /// </summary>
        private Dictionary<string, InterfaceObjectNode> _interfaceObjects;
        /// <summary>
        /// Null until CollectDataReferencingProjectStructure runs, which ExportExternals uses as
        /// its trigger.
        /// </summary>
        private Dictionary<string, ExternalFile> _externalFiles;
        /// <summary>
        /// Exists only while ParseTreeAndCollectData runs and an application frame is present.
        /// ExportGranted counts denials on it and may ask the user whether to abort.
        /// </summary>
        private ExportDeniedChecker _exportDeniedCheck;
        /// <summary>
        /// Set by RaiseExporting when the exporting event hits an invalid project handle;
        /// ExportGranted clears it before each check and reads it afterwards.
        /// </summary>
        private bool _bExceptionDuringAccessCheck;
        /// <summary>
        /// Non-folder nodes whose names get their object GUID appended by GetNormalizedName. It is
        /// filled once in the constructor and never changed.
        /// </summary>
        private readonly List<IPSNode> _nodesToRename;



        #region Constructor
        /// <summary>
        /// Chooses the precompile contexts that signature lookups will search, sanitizes the
        /// external store path and precomputes the nodes needing unique names.
        /// </summary>
        public ProjectAnalyzer(IProjectStructure ps, string stPathToExternals)
        {
            _projectStructure = ps;
            _dictNodes = new Dictionary<Guid, INode>();
	        _nProjectHandle = ps.ProjectHandle;
            _namespaces = new Dictionary<string, string>();
            _stStoreRootPath = stPathToExternals;
            // Each invalid path character is replaced by an underscore so the root can later be
            // passed to Directory and Path calls.
            if (_stStoreRootPath != null)
            {
                foreach (char c in Path.GetInvalidPathChars())
                {
                    _stStoreRootPath = _stStoreRootPath.Replace(c.ToString(), "_");
                }
            }
            IProject project = APEnvironment.Engine.Projects.PrimaryProject;
            // Only the primary project uses the general precompile contexts; any other handle is
            // treated as a library project.
            if (project != null && project.Handle == _nProjectHandle)
            {
                // When project objects are exported as well, the context for Guid.Empty comes
                // first and every other context follows it, so GetSignature returns the first hit
                // in that order.
                if (Common.ExportProjectObjectsAsWell())
                {
                    List<IPreCompileContext> pccs = new List<IPreCompileContext>();
                    pccs.Add(APEnvironment.LanguageModelMgr.GetPrecompileContext(Guid.Empty));
                    foreach (IPreCompileContext pcc in APEnvironment.LanguageModelMgr.PrecompileContexts)
                    {
                        pccs.Add(pcc);
                    }
                    _pccs = new ProjectAnalyzerPrecompileContexts(pccs.ToArray());
                }
                else
                {
                    // Otherwise only the context for Guid.Empty is searched.
                    _pccs = new ProjectAnalyzerPrecompileContexts(new IPreCompileContext[] { APEnvironment.LanguageModelMgr.GetPrecompileContext(Guid.Empty) });
                }
            }
            else
            {
                // For a library, the context whose LibraryPath equals the project Id, compared
                // ignoring case, is used. If none matches, _pccs stays null.
                IPreCompileContext[] libraryContexts = APEnvironment.LanguageModelMgr.LibraryContexts;
                string stProjectName = APEnvironment.Engine.Projects.GetProjectByHandle(_nProjectHandle).Id;
                foreach (IPreCompileContext pcc in libraryContexts)
                {
                    if (string.Compare(pcc.LibraryPath, stProjectName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _pccs = new ProjectAnalyzerPrecompileContexts(new IPreCompileContext[] { pcc });
                        break;
                    }
                }
            }
            // Runs last because it reads the structure through _projectStructure, which is
            // assigned above.
            _nodesToRename = CollectSameNamedObjects();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Collects all documentable objects like POUs, GVLs that have the same name. Such objects must be renamed
        /// to ensure that each object is in its own xml file.
        /// </summary>
        /// <returns>List of project structure nodes that should be renamed</returns>
        internal List<IPSNode> CollectSameNamedObjects()
        {
            // Holds the first non-POU documentable node seen for each name, so a second node with
            // that name can be detected.
            var pouNameDictionary = new LDictionary<string, IPSNode>();
            var allNodes = _projectStructure.GetAllNodes();

            // Names of nodes whose object type is a POU. A non-POU node sharing one of these names
            // is always marked, while the POU itself keeps its plain name.
            List<string> pouNames = allNodes.Where(node => typeof(IPOUObject).IsAssignableFrom(node.ObjectType)).Select(x => x.GetName(false)).ToList();
            var replacements = new List<IPSNode>();
            foreach (IPSNode psNode in allNodes)
            {   
                // Folders and POU nodes are never marked here; folders are handled separately by
                // GetNormalizedName.
                if (!psNode.IsFolder && !typeof(IPOUObject).IsAssignableFrom(psNode.ObjectType))
                {
                    // A node only counts as documentable when some contributor accepts its project
                    // handle and object GUID.
                    foreach (IDocumentationContributor contributor in APEnvironment.DocumentationContributorProviders)
                    {
                        if (contributor.CanContributeForObject(psNode.ProjectHandle, psNode.ObjectGuid))
                        {
                            string nodeName = psNode.GetName(false);
                            // In this branch the contributor loop does not stop, so each further
                            // accepting contributor adds the node again; GetNormalizedName only
                            // tests membership, so repeats do not change the resulting name.
                            if (pouNames.Contains(nodeName))
                            {
                                replacements.Add(psNode);
                            }
                            else
                            {
                                IPSNode otherNodeWithSameName;
                                // A second node with the same name marks both itself and the
                                // stored first node. Example: a GVL "Foo" is stored, then a DUT
                                // "Foo" finds it, and both are added; a third "Foo" would add the
                                // first node again plus itself.
                                if (pouNameDictionary.TryGetValue(nodeName, out otherNodeWithSameName))
                                {
                                    replacements.Add(otherNodeWithSameName);
                                    replacements.Add(psNode);
                                    break;
                                }
                                else
                                {
                                    // Only the first accepting contributor is considered for a
                                    // node without a clash.
                                    pouNameDictionary.Add(nodeName, psNode);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return replacements;
        }

        /// <summary>
        /// Project analyzing:
        /// Creates a dictionary with POUs, a dictionary with data types, a dictionary of GVL objects
        /// and a dictionary of interface objects
        /// </summary>
        public void ParseTreeAndCollectData()
        {
            // Fresh dictionaries make a repeated call start from scratch. The POUs, DataTypes,
            // GVLObjects and InterfaceObjects getters call this method when their dictionary is
            // null, so the first access to any of them fills all four.
            _dictPOUs = new Dictionary<string, POUNode>();
            _dataTypes = new Dictionary<string, AbstractDataTypeNode>();
            _gvlObjects = new Dictionary<string, GVLObjectNode>();
            _interfaceObjects = new Dictionary<string, InterfaceObjectNode>();

            IPSNode[] nodes = _projectStructure.GetAllNodes();
            // The denial checker needs an application frame for its question to the user; without
            // one, ExportGranted never asks and never counts denials.
            if (APEnvironment.Engine.Frame != null)
            {
                _exportDeniedCheck = new ExportDeniedChecker();
            }

            foreach (IPSNode psNode in nodes)
            {
                // Reset for each node so a device prefix from an earlier node does not leak into a
                // later one.
                _stDeviceApplicationPath = string.Empty;
                // Objects under a device are skipped unless project objects are exported as well,
                // in which case their names and keys get the device application prefix.
                if (Common.IsUnderDevices(psNode))
                {
                    if (!Common.ExportProjectObjectsAsWell())
                    {
                        continue;
                    }
                    _stDeviceApplicationPath = Common.GetDeviceApplicationPathFromPsNode(psNode);
                }
                // Objects excluded from the build are not collected, and the abort check below is
                // skipped for them.
                if (!Common.IsExcludedFromBuild(psNode))
                {
                    ISignature signature;
                    // The checks run in order and the first match wins. An empty placeholder whose
                    // original type GUID matches also counts, with its signature looked up by the
                    // placeholder's own GUID.
                    if (IsObjectOfType(psNode, typeof(IPOUObject), Common.GUID_POUOBJECT, out signature))
                    {
                        // The category constant becomes the first path segment, so a POU "Main"
                        // outside any device gets the path Common.POUS + ".Main".
                        _stPath = Common.POUS;
                        CollectPOUs(_dictPOUs, psNode, signature);
                    }
                    else if (IsObjectOfType(psNode, typeof(IDUTObject), Common.GUID_DUTOBJECT, out signature))
                    {
                        _stPath = Common.DATA_TYPES;
                        CollectDataTypes(_dataTypes, psNode, signature);
                    }
                    else if (IsObjectOfType(psNode, typeof(IGVLObject), Common.GUID_GVLOBJECT, out signature))
                    {
                        _stPath = Common.GLOBAL_OBJECTS;
                        CollectGVLObjects(_gvlObjects, psNode, signature);
                    }
                    else if (IsObjectOfType(psNode, typeof(IInterfaceObject), Common.GUID_INTERFACEOBJECT, out signature))
                    {
                        _stPath = Common.INTERFACES;
                        CollectInterfaceObjects(_interfaceObjects, psNode, signature);
                    }
                    // After each object, a denied export lets the user stop the pass; dictionaries
                    // keep whatever was collected up to this point.
                    if (_exportDeniedCheck != null && _exportDeniedCheck.IsExportDenied && _exportDeniedCheck.AskToAbort())
                    {
                        break;
                    }
                }
            }
            // Dropped so ExportGranted calls made outside this pass neither count denials nor ask
            // to abort.
            _exportDeniedCheck = null;

        }

        /// <summary>
        /// Collects the meta information of project structure entries that reference external data
        /// </summary>
        public void CollectDataReferencingProjectStructure()
        {
            // A fresh dictionary plus an empty _stPath make the relative paths of external files
            // start at the structure root.
            _externalFiles = new Dictionary<string, ExternalFile>();
            _stPath = string.Empty;
            if (_stStoreRootPath != null && !Directory.Exists(_stStoreRootPath))
            {
                Directory.CreateDirectory(_stStoreRootPath);
            }
            // Only root nodes are visited here; the per-node overload recurses into children.
            foreach (IPSNode psNode in _projectStructure.GetNodes())
            {
                if (!Common.IsUnderDevices(psNode) || Common.ExportProjectObjectsAsWell())
                {
                    // A device is only entered when its single child is PLC logic, and then only
                    // the application objects below that child are walked; other devices
                    // contribute no external files.
                    if (typeof(IDeviceObject).IsAssignableFrom(psNode.ObjectType))
                    {
                        IPSNode[] subNodes = psNode.GetNodes();
                        if (subNodes != null && subNodes.Count() == 1 && typeof(IPlcLogicObject).IsAssignableFrom(subNodes[0].ObjectType))
                        {
                            foreach (IPSNode subNode in subNodes[0].GetNodes())
                            {
                                if (typeof(IApplicationObject).IsAssignableFrom(subNode.ObjectType))
                                {
                                    CollectDataReferencingProjectStructure(subNode);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other root node is walked recursively, so external files anywhere
                        // below it are collected.
                        CollectDataReferencingProjectStructure(psNode);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Recursively collects external files below a node while building _stPath from folder and
        /// application names; null input is ignored.
        /// </summary>
        public void CollectDataReferencingProjectStructure(IPSNode psNode)
        {
            if (psNode == null)
            {
                return;
            }
            // Saved so that the prefix can be restored after the subtree, leaving siblings with
            // the same starting path.
            string baseStPath = _stPath;
            if (psNode.IsFolder)
            {
                // Folder names are made unique among siblings and made file-name safe. Example:
                // folder "Docs" inside folder "Files" yields a prefix of Path.Combine("Files",
                // "Docs").
                string nodename = GetNormalizedName(psNode);
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    nodename = nodename.Replace(c.ToString(), "_");
                }
                _stPath = Path.Combine(_stPath, nodename);
            }
            else if (typeof(IApplicationObject).IsAssignableFrom(psNode.ObjectType))
            {
                // Applications add their normalized name, without the invalid-character
                // replacement applied to folders.
                _stPath = Path.Combine(_stPath, GetNormalizedName(psNode));
            }
            else
            {
                ISignature file;
                // Only external file objects are stored; their children are still walked below.
                if (IsObjectOfType(psNode, typeof(IExternalFileObject), Common.GUID_EXTERNALFILEOBJECT, out file))
                {
                    CollectExternals(_externalFiles, psNode);
                }
            }
            foreach (IPSNode psSubNode in psNode.GetNodes())
            {
                CollectDataReferencingProjectStructure(psSubNode);
            }
            _stPath = baseStPath;
        }

        #region Collecting methods
        /// <summary>
        /// Builds the documentation tree below _currentParentNode, which the ProjectStructure
        /// getter must have set. It returns true only when a node was created and attached.
        /// </summary>
        public bool CollectPSNodes(IPSNode psNode)
        {
            if (psNode != null)
            {
                // A null result means the object is excluded or not documentable; its subtree is
                // dropped unless it is PLC logic.
                INode node = CreateNode(psNode);
                if (node != null)
                {
                    _currentParentNode.AddNode(node);
                    // The new node becomes the parent while its children are processed and the
                    // previous parent is restored afterwards.
                    INode currentParent = _currentParentNode;
                    _currentParentNode = node;
                    foreach (IPSNode psSubNode in psNode.GetNodes())
                    {
                        CollectPSNodes(psSubNode);
                    }
                    _currentParentNode = currentParent;
                    return true;
                }
                else if (typeof(IPlcLogicObject).IsAssignableFrom(psNode.ObjectType))
                {
                    // PLC logic gets no node of its own, so its children attach directly to the
                    // current parent and that level disappears from the tree.
                    foreach (IPSNode psSubNode in psNode.GetNodes())
                    {
                        CollectPSNodes(psSubNode);
                    }
                }
            }
            return false;
        }
        #endregion


        #region Creation methods

        /// <summary>
        /// Maps a structure node to a tree node. Folders, devices and applications become folder
        /// nodes, documentable objects become object nodes, and anything else yields null.
        /// </summary>
        internal INode CreateNode(IPSNode psNode)
        {
            INode node = null;
            // Excluded objects return before any recording, so they never receive an absolute name
            // later.
            if (Common.IsExcludedFromBuild(psNode))
            {
                return null;
            }
            string normalizedName = GetNormalizedName(psNode);
            if (psNode.IsFolder)
            {
                string docu = string.Empty;
                IObject o = psNode.GetObject(false);
                // Folder documentation is only read from objects that support it, and an empty
                // text counts as none.
                if (o is IHasDocumentation)
                {
                    var docuProp = o.MetaObject.GetProperty(GUID_DOCUMENTATIONPROPERTY) as IDocumentationProperty;
                    if (docuProp != null && !string.IsNullOrEmpty(docuProp.Documentation))
                    {
                        docu = docuProp.Documentation;
                    }
                }
                node = new FolderNode(normalizedName, docu);
            }
            else if (typeof(IDeviceObject).IsAssignableFrom(psNode.ObjectType))
            {
                // Devices become plain folder nodes without documentation.
                node = new FolderNode(normalizedName, string.Empty);
            }
            else if (typeof(IApplicationObject).IsAssignableFrom(psNode.ObjectType))
            {
                // Applications become plain folder nodes without documentation.
                node = new FolderNode(normalizedName, string.Empty);
            }
            else
            {
                // Object nodes are made for the listed object kinds, including empty placeholders,
                // or for anything a documentation contributor accepts.
                if (typeof(IDUTObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IPOUObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IActionObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(ITransitionObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IGVLObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IPOUMethodObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IInterfaceMethodObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IPropertyObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IPropertyAccessorObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IInterfacePropertyObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IInterfaceObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IInterfacePropertyAccessorObject).IsAssignableFrom(psNode.ObjectType) ||
                    typeof(IEmptyObject).IsAssignableFrom(psNode.ObjectType) ||
                    Common.GetDocumentationContributor(psNode) != null)
                {
                    node = new ObjectNode(normalizedName, string.Empty);
                }
                // The GUID is written whether or not a node was created, so SetAbsoluteName can
                // later find every object that reached this branch.
                _dictNodes[psNode.ObjectGuid] = node;
            }
            return node;
        }

        /// <summary>
        /// Appends "_" and the object GUID to make names unique. Folders are renamed when a sibling
        /// shares their name; other nodes only when CollectSameNamedObjects marked them. Example:
        /// two sibling folders "Util" both become "Util_" followed by their own GUID.
        /// </summary>
        private string GetNormalizedName(IPSNode psNode)
        {
            string stBaseName = psNode.GetName(false);
            if (psNode.IsFolder)
            {
                IPSNode parent = psNode.ParentNode;
                // Root folders have no parent, so they are compared with the root nodes of the
                // structure.
                IPSNode[] allNodes = parent != null ? parent.GetNodes() : _projectStructure.GetNodes();
                // The count includes the folder itself, so any match beyond it means a clash.
                if (allNodes.Count(node => node.GetName(false) == stBaseName) > 1)
                {
                    stBaseName = string.Format("{0}_{1}", stBaseName, psNode.ObjectGuid);
                }
            }
            else if (_nodesToRename.Contains(psNode))
            {
                stBaseName = string.Format("{0}_{1}", stBaseName, psNode.ObjectGuid);
            }
            return stBaseName;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each access builds a new tree and resets _currentParentNode, and _dictNodes gains the
        /// object nodes that later collection passes rename.
        /// </summary>
        internal INode ProjectStructure
        {
            get 
            {
                ProjectStructureNode rootNode = new ProjectStructureNode();
                _currentParentNode = rootNode;
                foreach (IPSNode psRootNode in _projectStructure.GetNodes())
                {
                    // Device roots are included only when project objects are exported as well,
                    // matching the rule used by the collecting passes.
                    if (!Common.IsUnderDevices(psRootNode) || Common.ExportProjectObjectsAsWell())
		            {
                        CollectPSNodes(psRootNode);
		            }
                }
                return rootNode;
            }
        }

        /// <summary>
        /// Triggers a full collection on first access, which also fills the other three
        /// dictionaries.
        /// </summary>
        internal Dictionary<string, POUNode> POUs
        {
            get
            {
                if (_dictPOUs == null)
                    ParseTreeAndCollectData();
                return _dictPOUs;
            }
        }
        #endregion

		#region Collecting methods for POUs

        /// <summary>
        /// True when the stub's type matches, or when it is an empty placeholder whose original
        /// type GUID equals the given GUID; placeholders are opened through the object manager to
        /// read that GUID.
        /// </summary>
        private static bool IsObjectOfType(IMetaObjectStub mos, Type typeToCompare, Guid typeGuidToCompare)
        {
            if (typeToCompare.IsAssignableFrom(mos.ObjectType))
            {
                return true;
            }
            else if (typeof(IEmptyObject).IsAssignableFrom(mos.ObjectType))
            {
                IEmptyObject emptyObject = (IEmptyObject)APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
                if (emptyObject != null)
                {
                    if (emptyObject.OriginalObjectTypeGuid.Equals(typeGuidToCompare))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


		/// <summary>
		/// Like the static overload, but also returns the matching signature and throws when no
		/// precompile context was found, even for nodes that would not match. The signature is null
		/// when the type does not match or no context knows the object.
		/// </summary>
		private bool IsObjectOfType(IPSNode psNode, Type typeToCompare, Guid typeGuidToCompare, out ISignature signature)
        {
            if (_pccs == null)
            {
                throw new InvalidOperationException(Resources.Error_Internal_PrecompileContextDoesNotExist);
            }
            signature = null;
			if (typeToCompare.IsAssignableFrom(psNode.ObjectType))
			{
                signature = _pccs.GetSignature(psNode.ObjectGuid);
                return true;
			}
				
			else if (typeof(IEmptyObject).IsAssignableFrom(psNode.ObjectType))
			{
				IEmptyObject emptyObject = (IEmptyObject)APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid).Object;
				if (emptyObject != null)
				{
					if (emptyObject.OriginalObjectTypeGuid.Equals(typeGuidToCompare))
					{
                        // For a placeholder, the signature is looked up by the placeholder
                        // object's own GUID.
                        signature = _pccs.GetSignature(emptyObject.MetaObject.ObjectGuid);
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Gathers everything documented for one POU: signature data, variables, nested actions,
        /// transitions, methods and properties, source text and build flags. The result is stored
        /// under the device prefix plus the POU name.
        /// </summary>
        private void CollectPOUs(Dictionary<string, POUNode> dictObjects, IPSNode psNode, ISignature signature)
        {
            string stObjName = psNode.GetName(false);
            string stReturnType = string.Empty;
            string stObjectType = string.Empty;
            string stDoc = string.Empty;
            string stComment = string.Empty;
            // Dotted path used for the tree node and as prefix for nested objects. Example: with
            // _stPath Common.POUS, an empty device prefix and name "Main", it is Common.POUS +
            // ".Main"; a device prefix sits directly before the name.
            string stSTPath = _stPath + "." + _stDeviceApplicationPath + stObjName;
            IList<Variable> variables = null;
            IDictionary<string, Attribute> attributes = null;
            IList<string> accessModifiers = null;
            ITypeNode extends = null;
            string stIntfDeclaration = null;
            string stCode = null;
            string stObjectDeclaration = null;
            List<string> implements = null;


            Dictionary<string, Action> actions;
            Dictionary<string, Transition> transitions;
            Dictionary<string, Method> methods;
            Dictionary<string, Property> properties;
            IList<ObjectProperty> objectProperties;
            bool bIsFunction = false;
            #region Collect signature information
            // Without a signature, type, documentation and attributes stay empty and variables
            // stay null, but nested objects and source text are still collected.
            if (signature != null)
            {
	            #region Collect basic information
                // Other POU kinds leave the object type empty and are not treated as functions.
                if (signature.POUType == Operator.NameProg)
                {
                    stObjectType = "Program";
                }
                else if (signature.POUType == Operator.NameFb)
                {
                    stObjectType = "FunctionBlock";
                }
                else if (signature.POUType == Operator.NameFct)
                {
                    stObjectType = "Function";
                    bIsFunction = true;
                }
                stDoc = GetDoc(signature);			
                stComment = GetComment(signature);
                attributes = GetAttributes(signature);
	            #endregion

                #region Collect variable data
                accessModifiers = GetAccessModifiers(signature);
	            variables = new LList<Variable>();
                
                foreach (VariableInfo varinfo in GetAllVariables(signature))
	            {
                    bool bReturn = false;
		            IVariable variable = varinfo.Variable;
                    // In a function, the variable named like the POU, compared ignoring case,
                    // carries the result. Its type text becomes the return type and its scope list
                    // starts with "return".
                    if (bIsFunction && string.Equals(variable.Name, stObjName, StringComparison.OrdinalIgnoreCase))
                    {
                        stReturnType = variable.OriginalType.ToString();
                        bReturn = true;
                    }
		            // CreateVariable returns null for internal or implicit variables, which are
		            // left out.
		            Variable simpleVariable = CreateVariable(variable, varinfo, bReturn);
		            if (simpleVariable != null)
		                variables.Add(simpleVariable);
	            }
                #endregion
                
                extends = GetExtends(signature);
                implements = GetImplements(signature);
            }
	        #endregion Collect signature information
	
	        #region Collect information of embedded objects
            // Nested objects are collected even without a signature and get their own dotted paths
            // below stSTPath.
            actions = GetActions(psNode, stSTPath);
            
            transitions = GetTransitions(psNode, stSTPath);
            
            methods = GetMethods(psNode, true, stSTPath);
            if (signature != null)
            {
                // Methods inherited along the base chain are added under names not yet present, so
                // the POU's own methods take precedence.
                GetInheritedMethods(signature as ISignature2, methods);
            }
            
            properties = GetProperties(psNode, true, stSTPath);
            if (signature != null)
            {
                // Inherited properties are added the same way, keeping any the POU already
                // defines.
                GetInheritedProperties(signature as ISignature2, properties);
            }
            #endregion Collect information of embedded objects


            objectProperties = GetObjectProperties(psNode);

            IVarDeclObject interfaceObject = null;
	        IPOUObject pou = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid).Object as IPOUObject;
            if (pou != null)
            {
                // Declaration and implementation text are only read when the exporting event does
                // not deny the object.
                if (ExportGranted(psNode.ObjectGuid))
                {
                    stIntfDeclaration = GetSTDeclaration(pou.Interface);
                    stCode = GetSTImplementation(pou.Implementation);
                }
                interfaceObject = pou.Interface;
                // Functions get a header built from type, modifiers, name and return type; other
                // POUs take the header from their declaration text.
                if (bIsFunction)
                {
                    stObjectDeclaration = GetObjectDeclarationString(interfaceObject, stObjectType, accessModifiers, stObjName, stReturnType);
                }
                else
                {
                    stObjectDeclaration = GetObjectDeclarationString(interfaceObject);
                }

            }

            // Renames the tree node recorded by CreateNode, if any, to the full dotted path.
            SetAbsoluteName(psNode.ObjectGuid, stSTPath);


            POUNode aPOUNode = new POUNode(_stDeviceApplicationPath + stObjName, stObjectType, 
                    stReturnType, stDoc, stComment, attributes, accessModifiers, extends, implements,
                    stObjectDeclaration, variables, stIntfDeclaration, stCode, 
                    actions, transitions, methods, properties, objectProperties);

            // Dictionary.Add throws when the same key was already collected in this pass.
            dictObjects.Add(_stDeviceApplicationPath + stObjName, aPOUNode);

        }
        #endregion

        #region Various methods to collect information

        /// <summary>
        /// Translates flags of the build property into name/value pairs; only set flags are
        /// emitted, and an object without a build property yields an empty list.
        /// </summary>
        private static IList<ObjectProperty> GetObjectProperties(IMetaObject metaObject)
        {
            IList<ObjectProperty> properties = new List<ObjectProperty>();
            var buildProp = metaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;
            if (buildProp != null)
            {
                if (buildProp.External)
                {
                    properties.Add(new ObjectProperty("BuildExternalImplementation", "true"));
                }
                if (buildProp.EnableSystemCall)
                {
                    properties.Add(new ObjectProperty("BuildEnableSystemCall", "true"));
                }
                if (!string.IsNullOrWhiteSpace(buildProp.CompilerDefines))
                {
                    properties.Add(new ObjectProperty("BuildCompilerDefines", buildProp.CompilerDefines));
                }
                // Link-always is read only from the second interface version, and local exclusion
                // only when the object also implements the third.
                if (buildProp is IBuildProperty2)
                {
                    if ((buildProp as IBuildProperty2).LinkAlways)
                    {
                        properties.Add(new ObjectProperty("BuildLinkAlways", "true"));
                    }
                    IBuildProperty3 bp = buildProp as IBuildProperty3;
                    if (bp != null && bp.ExcludeFromBuildLocal)
                    {
                        properties.Add(new ObjectProperty("ExcludeFromBuildLocal", "true"));
                    }
                }
            }
            return properties;
        }

        private static IList<ObjectProperty> GetObjectProperties(IPSNode psNode)
        {
            return GetObjectProperties(psNode.GetObject(false).MetaObject);
        }

        /// <summary>
        /// Builds a one-line object header. With a return type it formats type, modifiers, name and
        /// return type; otherwise it asks the declaration model for the header of the text
        /// declaration, and returns an empty string for non-text declarations.
        /// </summary>
        internal static string GetObjectDeclarationString(IVarDeclObject varDeclObj, string stObjectType = null, IList<string> accessModifiers = null, string stObjectName = null, string stReturnType = null)
		{
			string stHeader = string.Empty;
            ITextVarDeclObject textVarDeclObject = varDeclObj as ITextVarDeclObject;

            // A return type requires stObjectType to be set, since it is upper-cased. Example:
            // type "Function", modifiers Final and Private, name "Calc", return "INT" gives
            // "FUNCTION FINAL PRIVATE Calc : INT".
            if (!string.IsNullOrEmpty(stReturnType))
            {
                string stAccessModifiers = string.Empty;
                if (accessModifiers != null)
                {
                    stAccessModifiers = string.Join(" ", accessModifiers);
                }
                // No modifiers leaves out the modifier part, so the example becomes "FUNCTION Calc
                // : INT".
                if (string.IsNullOrWhiteSpace(stAccessModifiers))
                {
                    return string.Format("{0} {1} : {2}", stObjectType.ToUpperInvariant(), stObjectName, stReturnType);
                }
                return string.Format("{0} {1} {2} : {3}", stObjectType.ToUpperInvariant(), stAccessModifiers.ToUpperInvariant(), stObjectName, stReturnType);
            }

			if (textVarDeclObject != null)
			{
				DeclarationModel aModel = new DeclarationModel();
                stHeader = aModel.GetHeaderText(textVarDeclObject.TextDocument);
			}
			return stHeader;
		}

        /// <summary>
        /// Converts a compiler variable into an export variable. It returns null for names
        /// containing a double underscore anywhere and for implicit variables; callers skip nulls.
        /// </summary>
        internal static Variable CreateVariable(IVariable variable, VariableInfo variableInfo, bool bReturn)
        {
            if (variable.OrgName.Contains("__"))
            {
                return null;
            }
            if (IsImplicit(variable))
            {
                return null;
            }
            // The scope list depends on bReturn, so only a detected function or method result gets
            // the "return" entry.
            return new Variable(variable.OrgName,
                                ProcessType(variable.OriginalType),
                                GetDoc(variable),
                                variable.Comment,
                                GetAttributes(variable),
                                variable.Initial,
                                variable.Address,
                                GetScope(variable, bReturn), variableInfo.InheritedFrom, variableInfo.Namespace);
        }

        /// <summary>
        /// Variables tagged as property, transition or SFC variables are treated as generated by
        /// the compiler.
        /// </summary>
        internal static bool IsImplicit(IVariable variable)
        {
            if (variable.HasAttribute("property") || variable.HasAttribute("transition") || variable.HasAttribute("sfc-variable"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Signatures tagged as property or hide are treated as generated and are skipped when
        /// inherited methods are gathered.
        /// </summary>
        internal static bool IsImplicit(ISignature signature)
        {
            if (signature.HasAttribute("property") || signature.HasAttribute("hide"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a dictionary containing all attributes stored in the passed variable
        /// </summary>
        internal static Dictionary<string, Attribute> GetAttributes(IVariable variable)
        {
			// Comment and doc attributes are excluded because GetDoc and the variable comment
			// already carry that text.
			Dictionary<string, Attribute> dictAttributes = new Dictionary<string, Attribute>();
			foreach (string stAttribute in variable.Attributes)
			{
				string stAttributeContent = variable.GetAttributeValue(stAttribute);
                if (stAttribute != Common.Comment && stAttribute != Common.Doc)
                {
				    Attribute attr = new Attribute(stAttribute, stAttributeContent);
				    dictAttributes.Add(stAttribute, attr);
                }
			}
			return dictAttributes;
        }

        /// <summary>
        /// Returns a dictionary containing all attributes stored in the passed signature
        /// </summary>
        internal static IDictionary<string, Attribute> GetAttributes(ISignature signature)
		{
		    Dictionary<string, Attribute> dictAttributes = new Dictionary<string, Attribute>();
            // A null signature, or one without attributes, yields an empty dictionary; GetActions
            // and GetTransitions rely on this when no signature is found.
            if (signature?.Attributes == null)
            {
                return dictAttributes;
            }
            foreach (string stAttribute in signature.Attributes)
			{
				string stAttributeContent = signature.GetAttributeValue(stAttribute);
                if (stAttribute != Common.Comment && stAttribute != Common.Doc)
                {
				    Attribute attr = new Attribute(stAttribute, stAttributeContent);
				    dictAttributes.Add(stAttribute, attr);
                }
			}
			return dictAttributes;
		}

		/// <summary>
		/// Returns the doc string stored in the passed variable.
		/// </summary>
		internal static string GetDoc(IVariable variable)
		{
			// Empty string when the doc attribute is absent.
			if (variable.HasAttribute(Common.Doc))
			{
				return variable.GetAttributeValue(Common.Doc);
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the doc string stored in the passed signature.
		/// </summary>
		internal static string GetDoc(ISignature signature)
		{
			// Empty string when the doc attribute is absent.
			if (signature.HasAttribute(Common.Doc))
			{
				return signature.GetAttributeValue(Common.Doc);
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the comment string stored in the passed signature.
		/// </summary>
		internal static string GetComment(ISignature signature)
		{
			// Empty string when the comment attribute is absent.
			if (signature.HasAttribute(Common.Comment))
			{
				return signature.GetAttributeValue(Common.Comment);
			}
			return string.Empty;
		}

        /// <summary>
        /// Nested objects such as actions, methods and properties are found through the sub-object
        /// GUIDs of the node's stub.
        /// </summary>
        internal static Guid[] GetEmdeddedObjectGuid(IPSNode psNode)
        {
           return APEnvironment.ObjectMgr.GetMetaObjectStub(psNode.ProjectHandle, psNode.ObjectGuid).SubObjectGuids;
        }

        /// <summary>
        /// Set a node's absolute name, in relation to the project structure
        /// Needed for monitoring
        /// </summary>
        internal bool SetAbsoluteName(Guid guid, string stNewName)
        {
            INode outNode = null;
            if (_dictNodes.TryGetValue(guid, out outNode))
            {
                outNode.Name = stNewName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects actions nested in a POU. Each gets the path stPath + ".Actions." + name; for
        /// "X.Main" and action "A1" that is "X.Main.Actions.A1".
        /// </summary>
        internal Dictionary<string, Action> GetActions(IPSNode psNode, string stPath)
        {
            Guid[] arrGuids = GetEmdeddedObjectGuid(psNode);
            Dictionary<string, Action> actions = new Dictionary<string, Action>();
            string stDir = stPath + ".Actions";
            foreach (Guid guid in arrGuids)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(psNode.ProjectHandle, guid);
                if (IsObjectOfType(mos, typeof(IActionObject), Common.GUID_ACTIONOBJECT))
                {
                    IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, mos.ObjectGuid);
                    IActionObject actionObject = metaObject.Object as IActionObject;
                    // Excluded actions are skipped; the object is read first because the exclusion
                    // check needs the metaobject.
                    if (Common.IsExcludedFromBuild(metaObject))
                    {
                        continue;
                    }
                    string stCode = null;
                    IList<ObjectProperty> objectProperties = GetObjectProperties(metaObject);
                    // Attributes come from the action's own signature; a missing signature yields
                    // an empty dictionary.
                    IDictionary<string, Attribute> actionAttributes = GetAttributes(_pccs.GetSignature(mos.ObjectGuid));

                    SetAbsoluteName(guid, stDir + "." + mos.Name);

                    // Code stays null when the object is not an action or export is denied.
                    if (actionObject != null && ExportGranted(mos.ObjectGuid))
                    {
                        stCode = GetSTImplementation(actionObject.Implementation);
                    }
                    Action action = new Action(mos.Name, actionAttributes, stCode, objectProperties);
                    // Two actions with the same name make Add throw.
                    actions.Add(mos.Name, action);
                }
            }
            return actions;
        }

        /// <summary>
        /// Mirrors GetActions for transitions, using the ".Transitions" path segment.
        /// </summary>
        internal Dictionary<string, Transition> GetTransitions(IPSNode psNode, string stPath)
        {
            Guid[] arrGuids = GetEmdeddedObjectGuid(psNode);
            Dictionary<string, Transition> transitions = new Dictionary<string, Transition>();
            string stDir = stPath + ".Transitions";
            foreach (Guid guid in arrGuids)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(psNode.ProjectHandle, guid);
                if (IsObjectOfType(mos, typeof(ITransitionObject), Common.GUID_TRANSITIONOBJECT))
                {
                    IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, mos.ObjectGuid);
                    ITransitionObject transitionObject = metaObject.Object as ITransitionObject;
                    if (Common.IsExcludedFromBuild(metaObject))
                    {
                        continue;
                    }
                    string stCode = null;
                    IList<ObjectProperty> objectProperties = GetObjectProperties(metaObject);
                    IDictionary<string, Attribute> transitionAttributes = GetAttributes(_pccs.GetSignature(mos.ObjectGuid));

                    SetAbsoluteName(guid, stDir + "." + mos.Name);

                    // Code stays null when the object is not a transition or export is denied.
                    if (transitionObject != null && ExportGranted(mos.ObjectGuid))
                    {
                        stCode = GetSTImplementation(transitionObject.Implementation);
                    }
                    Transition transition = new Transition(mos.Name, transitionAttributes, stCode, objectProperties);
                    transitions.Add(mos.Name, transition);
                }
            }
            return transitions;
        }

        /// <summary>
        /// Collects methods nested in a POU or interface. POU methods always qualify; interface
        /// methods only when bPOUMethod is false. Each gets the path stPath + ".Methods." + name.
        /// </summary>
        internal Dictionary<string, Method> GetMethods(IPSNode psNode, bool bPOUMethod, string stPath)
        {
            if (_pccs == null)
            {
                throw new InvalidOperationException(Resources.Error_Internal_PrecompileContextDoesNotExist);
            }
            Guid[] arrGuids = GetEmdeddedObjectGuid(psNode);
            Dictionary<string, Method> methods = new Dictionary<string, Method>();
            string stDir = stPath + ".Methods";
            foreach (Guid guid in arrGuids)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(psNode.ProjectHandle, guid);
                if (IsObjectOfType(mos, typeof(IPOUMethodObject), Common.GUID_POUMETHODOBJECT) || (!bPOUMethod && IsObjectOfType(mos, typeof(IInterfaceMethodObject), Common.GUID_INTERFACEMETHODOBJECT)))
                {
                    string stObjName = mos.Name;
                    // Excluded methods are skipped before any signature lookup.
                    bool excludedFromBuild = Common.IsExcludedFromBuild(APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, guid));
                    if (excludedFromBuild)
                    {
                        continue;
                    }
                    ISignature signature = _pccs.GetSignature(guid);
                    // No inherited-from name is passed because these methods belong to the node
                    // itself.
                    Method method = CreateMethod(signature, mos, stObjName, null, bPOUMethod);
                    methods.Add(mos.Name, method);
                    SetAbsoluteName(guid, stDir + "." + mos.Name);
                }
            }
            return methods;
        }

        /// <summary>
        /// Builds a method entry from its signature and, when a stub is given, from its object.
        /// Without a stub, as for inherited library methods, only signature data is filled in.
        /// </summary>
        internal Method CreateMethod(ISignature signature, IMetaObjectStub mos, string stObjName, string stInheritedFrom, bool bPOUMethod)
        {
            IList<Variable> variables = null;
            IDictionary<string, Attribute> attributes = null;
            IList<string> accessModifiers = null;
            string stDoc = string.Empty;
            string stComment = string.Empty;
            string stReturnType = string.Empty;
            string stIntfDeclaration = null;
            string stCode = string.Empty;
            string stObjectDeclaration = null;

            #region Collect signature information
            if (signature != null)
            {
                #region Collect basic information
                stDoc = GetDoc(signature);
                stComment = GetComment(signature);
                attributes = GetAttributes(signature);
                #endregion

                #region Collect variable data
                accessModifiers = GetAccessModifiers(signature);
                // Methods are treated like functions here, so a variable named like the method,
                // compared ignoring case, is taken as its result.
                bool bIsFunction = signature.POUType == Operator.NameFct || signature.POUType == Operator.NameMethod;
                variables = new LList<Variable>();

                foreach (VariableInfo varinfo in GetAllVariables(signature))
                {
                    bool bReturn = false;
                    IVariable variable = varinfo.Variable;
                    if (bIsFunction && string.Equals(variable.Name, stObjName, StringComparison.OrdinalIgnoreCase))
                    {
                        stReturnType = variable.OriginalType.ToString();
                        bReturn = true;
                    }
                    Variable simpleVariable = CreateVariable(variable, varinfo, bReturn);
                    if (simpleVariable != null)
                        variables.Add(simpleVariable);
                }
                #endregion

                }
            #endregion Collect signature information

            IList<ObjectProperty> objectProperties = null;
            // A null stub leaves declaration text, header and build flags unset.
            if (mos != null)
            {
                // POU methods contribute declaration and implementation text; interface methods
                // only have a declaration.
                if (bPOUMethod)
                {
                    IPOUMethodObject poumethod = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object as IPOUMethodObject;
                    if (poumethod != null)
                    {
                        if (ExportGranted(mos.ObjectGuid))
                        {
                            stIntfDeclaration = GetSTDeclaration(poumethod.Interface);
                            stCode = GetSTImplementation(poumethod.Implementation);
                        }
                        // The header is built even when export is denied, since it comes from the
                        // interface text and return type.
                        stObjectDeclaration = GetObjectDeclarationString(poumethod.Interface, Method.TypeName, accessModifiers, stObjName, stReturnType);
                        objectProperties = GetObjectProperties(poumethod.MetaObject);
                    }
                }
                else
                {
                    IInterfaceMethodObject intfmethod = APEnvironment.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object as IInterfaceMethodObject;
                    if (intfmethod != null)
                    {
                        if (ExportGranted(mos.ObjectGuid))
                        {
                            stIntfDeclaration = GetSTDeclaration(intfmethod.Interface);
                        }
                        stObjectDeclaration = GetObjectDeclarationString(intfmethod.Interface, Method.TypeName, accessModifiers, stObjName, stReturnType);
                        objectProperties = GetObjectProperties(intfmethod.MetaObject);
                    }
                }
            }
            return new Method(bPOUMethod, stObjName, stReturnType, stDoc, stComment, stObjectDeclaration, attributes, stInheritedFrom, accessModifiers, variables, stIntfDeclaration, stCode, objectProperties);
        }

        /// <summary>
        /// Walks the base chain recursively and adds each base method not yet in the dictionary.
        /// Nearer bases are visited first, so for C extends B extends A, B.M is added and A.M with
        /// the same name is skipped.
        /// </summary>
        internal void GetInheritedMethods(ISignature2 signature, Dictionary<string, Method> methods)
        {
            if (_pccs == null)
            {
                throw new InvalidOperationException(Resources.Error_Internal_PrecompileContextDoesNotExist);
            }

            ISignature2 baseSignature = Common.GetBaseSignature(signature);
            if (baseSignature != null)
            {
                Guid objId = baseSignature.ObjectGuid;
                foreach (ISignature methodSig in _pccs.GetSubSignatures(objId))
                {
                    if (IsImplicit(methodSig))
                    {
                        continue;
                    }
                    // Names already present, from the POU itself or a nearer base, win; non-method
                    // signatures are ignored.
                    if (methods.ContainsKey(methodSig.OrgName) || methodSig.POUType != Operator.NameMethod)
                    {
                        continue;
                    }
                    string stInheritedFrom = baseSignature.OrgName;
                    Method method;
                    // A base defined in this project gets a stub entry carrying only its name and
                    // the base name; a base from a library is described in full from its
                    // signature.
                    if (Common.SignatureDefinedInProject(baseSignature, _nProjectHandle))
                    {
                        method = new Method(false, methodSig.OrgName, null, null, null, null, null, stInheritedFrom, null, null, null, null, null);
                    }
                    else
                    {
                        method = CreateMethod(methodSig, null, methodSig.OrgName, baseSignature.OrgName, false);
                    }
                    methods.Add(methodSig.OrgName, method);
                }
                // Continues with the next base, sharing the same dictionary.
                GetInheritedMethods(baseSignature, methods);
                return;
            }
        }

        /// <summary>
        /// Walks the base chain and adds inherited properties, found through sub-signatures tagged
        /// as property. Existing names are kept, so nearer definitions win.
        /// </summary>
        internal void GetInheritedProperties(ISignature2 signature, Dictionary<string, Property> properties)
        {
            if (_pccs == null)
            {
                throw new InvalidOperationException(Resources.Error_Internal_PrecompileContextDoesNotExist);
            }

            ISignature2 baseSignature = Common.GetBaseSignature(signature);
            if (baseSignature != null)
            {
                Guid objId = baseSignature.ObjectGuid;
                foreach (ISignature propagetter in _pccs.GetSubSignatures(objId))
                {
                    if (!propagetter.HasAttribute("property"))
                    {
                        continue;
                    }
                    string inheritedFrom = baseSignature.OrgName;
                    Property property = null;
                    // For bases in this project, the property name is taken from the parent object
                    // of the tagged signature's object, and the entry only records that it is
                    // inherited.
                    if (Common.SignatureDefinedInProject(baseSignature, _nProjectHandle))
                    {
                        IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(_nProjectHandle, propagetter.ObjectGuid);
                        IMetaObjectStub mosParent = APEnvironment.ObjectMgr.GetMetaObjectStub(_nProjectHandle, mos.ParentObjectGuid);
                        property = new Property(false, mosParent.Name, null, null, null, null, null, inheritedFrom, null, null, null, null);
                        if (!properties.ContainsKey(mosParent.Name))
                        {
                            properties[mosParent.Name] = property;
                        }
                    }
                    else
                    {
                        // For library bases, the library project is found by the base's
                        // LibraryPath and every property object under the base object is
                        // described.
                        int nHandle = Common.GetProjectById(baseSignature.LibraryPath).Handle;
                        IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nHandle, baseSignature.ObjectGuid);
                        ISignature signature2 = _pccs.GetSignature(mos.ObjectGuid);
                        foreach (Guid guid in mos.SubObjectGuids)
                        {
                            IMetaObjectStub mosProperty = APEnvironment.ObjectMgr.GetMetaObjectStub(nHandle, guid);
                            if (IsObjectOfType(mosProperty, typeof(IPropertyObject), Common.GUID_PROPERTYOBJECT))
                            {
                                property = CreateProperty(signature2, mosProperty, propagetter.OrgName, inheritedFrom, false, null);
                                // Accessors are cleared, so inherited library properties are
                                // exported without accessor details.
                                property.Accessors = null;
                                // The tagged-signature loop can reach the same property object
                                // more than once; only the first entry per name is kept.
                                if (!properties.ContainsKey(mosProperty.Name))
                                {
                                    properties[mosProperty.Name] = property;
                                }
                            }
                        }
                    }
                    
                }
                // Continues with the next base, sharing the same dictionary.
                GetInheritedProperties(baseSignature, properties);
                return;
            }
        }

        /// <summary>
        /// Collects property objects nested in a node, reading each property's type and comment
        /// from the node's own signature. Paths are stPath + ".Properties." + name.
        /// </summary>
        internal Dictionary<string, Property> GetProperties(IPSNode psNode, bool bPOUProperty, string stPath)
        {
            if (_pccs == null)
            {
                throw new InvalidOperationException(Resources.Error_Internal_PrecompileContextDoesNotExist);
            }
            Guid[] arrGuids = GetEmdeddedObjectGuid(psNode);
            Dictionary<string, Property> properties = new Dictionary<string, Property>();
            string stDir = stPath + ".Properties";
            // The parent signature is looked up once; CreateProperty finds each property's
            // variable in it by name.
            ISignature signature = _pccs.GetSignature(psNode.ObjectGuid);

            foreach (Guid guid in arrGuids)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(psNode.ProjectHandle, guid);
                if (IsObjectOfType(mos, typeof(IPropertyObject), Common.GUID_PROPERTYOBJECT))
                {
                    string stObjName = mos.Name;
                    bool excludedFromBuild = Common.IsExcludedFromBuild(APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, guid));
                    if (excludedFromBuild)
                    {
                        continue;
                    }

                    Property property = CreateProperty(signature, mos, stObjName, null, bPOUProperty, stDir);
                    properties.Add(mos.Name, property);
                    SetAbsoluteName(guid, stDir + "." + mos.Name);
                }
            }
            return properties;
        }

        /// <summary>
        /// Builds a property entry with its accessors. Type, comment and attributes come from the
        /// variable of the same name in the parent signature; documentation is not filled.
        /// </summary>
        internal Property CreateProperty(ISignature parentSignature, IMetaObjectStub mosPropertyObject, string stObjName, string stInheritedFrom, bool bPOUProperty, string stPath)
        {
            if (_pccs == null)
            {
                throw new InvalidOperationException(Resources.Error_Internal_PrecompileContextDoesNotExist);
            }
            string stObjCom = string.Empty;
            string stObjType = string.Empty;
            string stObjDoc = string.Empty;
            IList<string> accessModifiers = null;
            Dictionary<string, PropertyAccessor> accessors = new Dictionary<string, PropertyAccessor>();
            IDictionary<string, Attribute> attributes = null;
            if (parentSignature != null)
            {
                IVariable variable = parentSignature[mosPropertyObject.Name];
                if (variable != null)
                {
                    stObjCom = variable.Comment;
                    stObjType = variable.Type.ToString();
                    attributes = GetAttributes(variable);
                    // Attributes used by the compiler to generate the property and its accessors
                    // are removed.
                    attributes.Remove("property");
                    attributes.Remove("get");
                    attributes.Remove("set");
                    attributes.Remove("message_guid");
                }
            }
            // Accessor paths hang below the property. Example: stPath "X.FB.Properties" and name
            // "P" give "X.FB.Properties.P", and a Get accessor is then renamed
            // "X.FB.Properties.P.Accessors.Get".
            stPath = stPath + "." + stObjName;
            foreach (Guid guid in mosPropertyObject.SubObjectGuids)
            {
                IMetaObjectStub mosAccessor = APEnvironment.ObjectMgr.GetMetaObjectStub(mosPropertyObject.ProjectHandle, guid);
                ISignature signature = _pccs.GetSignature(guid);
                if (signature != null)
                {
                    // Access modifiers are overwritten by each accessor with a signature, so the
                    // last one processed determines the property's modifiers.
                    accessModifiers = GetAccessModifiers(signature);
                }

                PropertyAccessor accessor = CreatePropertyAccessor(signature, mosAccessor, bPOUProperty, stPath);
                // Accessors are keyed by object name, and a null accessor from
                // CreatePropertyAccessor is stored as well.
                accessors.Add(mosAccessor.Name, accessor);
            }

            string stIntfDeclaration = null;
            string stObjectDeclaration = null;
            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(mosPropertyObject.ProjectHandle, mosPropertyObject.ObjectGuid);
            IPropertyObject prop = metaObject.Object as IPropertyObject;
            if (prop != null)
            {
                // The property type takes the return-type slot of the header; an empty type falls
                // back to the header text of the declaration.
                stObjectDeclaration = GetObjectDeclarationString(prop.Interface, Property.TypeName, accessModifiers, stObjName, stObjType);
                if (ExportGranted(mosPropertyObject.ObjectGuid))
                {
                    stIntfDeclaration = GetSTDeclaration(prop.Interface);
                }
            }
            IList<ObjectProperty> objectProperties = GetObjectProperties(metaObject);

            return new Property(bPOUProperty, mosPropertyObject.Name, stObjType, stObjDoc, stObjCom, attributes, stObjectDeclaration, stInheritedFrom, accessModifiers, accessors, stIntfDeclaration, objectProperties);
        }

        /// <summary>
        /// Builds one accessor entry. It returns null when the object is not the expected accessor
        /// kind, yet still renames its tree node below the property path.
        /// </summary>
        internal PropertyAccessor CreatePropertyAccessor(ISignature signature, IMetaObjectStub mosAccessor, bool bPOUProperty, string stPath)
        {
            PropertyAccessor propAccessor = null;
            string stObjCom = string.Empty;
            string stObjDoc = string.Empty;
            IDictionary<string, Attribute> attributes = null;
            IList<Variable> variables = new LList<Variable>();
            IMetaObjectStub mosParent = APEnvironment.ObjectMgr.GetMetaObjectStub(mosAccessor.ProjectHandle, mosAccessor.ParentObjectGuid);
            string stPathAccessor = stPath + ".Accessors." + mosAccessor.Name;
            if (signature != null)
            {
                attributes = GetAttributes(signature);
                // Attributes that mark generated accessor code are removed.
                attributes.Remove("property");
                attributes.Remove("hide");
                foreach (VariableInfo varInfo in GetAllVariables(signature))
                {
                    Variable variable = CreateVariable(varInfo.Variable, varInfo, false);
                    // The variable named like the property carries the value and is left out, as
                    // are names starting with "__set" or "__get".
                    if (variable == null || variable.Name == mosParent.Name || variable.Name.StartsWith("__set") || variable.Name.StartsWith("__get"))
                    {
                        continue;
                    }
                    variables.Add(variable);
                }
            }
            string stCode = null;
            string stInterfaceDeclaration = null;
            string stImplementation = string.Empty;
            IList<ObjectProperty> objectProperties = null;
            IMetaObject metaObject = null;
            if (bPOUProperty)
            {
                if (IsObjectOfType(mosAccessor, typeof(IPropertyAccessorObject), Common.GUID_PROPERTYACCESSOROBJECT))
                {
                    metaObject = APEnvironment.ObjectMgr.GetObjectToRead(mosAccessor.ProjectHandle, mosAccessor.ObjectGuid);
                    IPropertyAccessorObject accessorObject = metaObject.Object as IPropertyAccessorObject;
                    if (accessorObject != null)
                    {
                        if (ExportGranted(mosAccessor.ObjectGuid))
                        {
                            stInterfaceDeclaration = GetSTDeclaration(accessorObject.Interface);
                            stImplementation = GetSTImplementation(accessorObject.Implementation);
                        }
                        objectProperties = GetObjectProperties(metaObject);
                    }
                    // Code stays null and the body goes into the implementation argument;
                    // declaration and body are only read when export is granted.
                    propAccessor = new PropertyAccessor(true, mosAccessor.Name, stObjDoc, stObjCom, attributes, stCode, variables, stInterfaceDeclaration, stImplementation , objectProperties);
                }
            }
            else
            {
                if (IsObjectOfType(mosAccessor, typeof(IInterfacePropertyAccessorObject), Common.GUID_INTERFACEPROPERTYACCESSOROBJECT))
                {
                    metaObject = APEnvironment.ObjectMgr.GetObjectToRead(mosAccessor.ProjectHandle, mosAccessor.ObjectGuid);
                    IInterfacePropertyAccessorObject interfaceAccessorObject = metaObject.Object as IInterfacePropertyAccessorObject;
                    if (interfaceAccessorObject != null && ExportGranted(mosAccessor.ObjectGuid))
                    {
                        stInterfaceDeclaration = GetSTDeclaration(interfaceAccessorObject.Interface);
                    }
                    objectProperties = GetObjectProperties(metaObject);
                    // Interface accessors carry neither variables nor code, only the declaration
                    // when granted.
                    propAccessor = new PropertyAccessor(false, mosAccessor.Name, stObjDoc, stObjCom, attributes, null, null, stInterfaceDeclaration, stImplementation, objectProperties);
                }
            }
            SetAbsoluteName(mosAccessor.ObjectGuid, stPathAccessor);
            return propAccessor;
        }

        /// <summary>
        /// Decides whether source text of an object may be exported by raising the object-exporting
        /// event on the primary thread. An exception stored in the event arguments denies export
        /// and is counted on the denial checker.
        /// </summary>
        internal bool ExportGranted(Guid objGuid)
        {
            bool bResult = true;
            // Once denials were seen and the user chose to abort, every remaining object is
            // refused without raising the event.
            if (_exportDeniedCheck != null && _exportDeniedCheck.IsExportDenied && _exportDeniedCheck.AskToAbort())
            {
                return false;
            }
            ObjectCancelEventArgs e = new ObjectCancelEventArgs(_nProjectHandle, objGuid, -1);
            _bExceptionDuringAccessCheck = false;
            APEnvironment.Engine.InvokeInPrimaryThread(new RaiseExportingDelegate(RaiseExporting), new object[] { APEnvironment.ObjectMgr, e }, false);
            // An invalid handle together with a project that no longer exists means the library
            // went away during export, which is reported by throwing.
            if (_bExceptionDuringAccessCheck && !APEnvironment.ObjectMgr.ExistsProject(_nProjectHandle))
            {
                throw new LibraryConcurrenltyChangedException();
            }
            if (e.Exception != null)
            {
                bResult = false;
                if (_exportDeniedCheck != null)
                {
                    _exportDeniedCheck.DenialCounter++;
                }
            }
            return bResult;
        }

        private delegate void RaiseExportingDelegate(IObjectManager11 objectManager, ObjectCancelEventArgs args);

        /// <summary>
        /// Runs on the primary thread; only an invalid project handle is caught and recorded, other
        /// exceptions propagate.
        /// </summary>
        private void RaiseExporting(IObjectManager11 objectManager, ObjectCancelEventArgs args)
        {
            try
            {
                objectManager.RaiseObjectExporting(this, args);
            }
            catch (InvalidProjectHandleException)
            {
                _bExceptionDuringAccessCheck = true;
            }
        }

        /// <summary>
        /// Returns the declaration text, or null for declarations that are not text based.
        /// </summary>
        internal static string GetSTDeclaration(IVarDeclObject declObj)
        {
            ITextVarDeclObject textDeclObject = declObj as ITextVarDeclObject;
   
            if (textDeclObject != null)
            {
                return textDeclObject.TextDocument.Text.ToString();
            }
            return null;
        }

        /// <summary>
        /// Returns the implementation text for structured text bodies and null for any other
        /// implementation language.
        /// </summary>
        internal static string GetSTImplementation(IImplementationObject implObj)
        {
            ISTImplementationObject STImpl = implObj as ISTImplementationObject;

            if (STImpl != null)
            {
                return STImpl.TextDocument.Text.ToString();
            }
            return null;
        }

        /// <summary>
        /// Modifiers are listed in the fixed order Final, Internal, Protected, Private; a signature
        /// with none of these flags yields an empty list.
        /// </summary>
        internal static IList<string> GetAccessModifiers(ISignature signature)
        {
            IList<string> accessModifiers = new LList<string>();
            if (signature.GetFlag(SignatureFlag.Final))
            {
                accessModifiers.Add("Final");
            }
            if (signature.GetFlag(SignatureFlag.Internal))
            {
                accessModifiers.Add("Internal");
            }
            if (signature.GetFlag(SignatureFlag.Protected))
            {
                accessModifiers.Add("Protected");
            }
            if (signature.GetFlag(SignatureFlag.Private))
            {
                accessModifiers.Add("Private");
            }
            return accessModifiers;
        }

        /// <summary>
        /// Determines the base type the given signature extends.
        /// </summary>
        /// <param name="signature">signature which likely has a base type</param>
        /// <returns>the type node of the base type, or null if there is none</returns>
        internal static ITypeNode GetExtends(ISignature signature)
        {
            // The base expression text is re-parsed to split an optional qualifier from the type
            // name.
            if (signature is ISignature2 && ((ISignature2)signature).BaseExpression != null)
            {
                string stExtends = ((ISignature2)signature).BaseExpression.ToString();
                IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(stExtends, false, false, false, false);
                IExpression expr = (APEnvironment.LanguageModelMgr.CreateParser(scanner) as IParser2).ParseExpression();

                if (expr is ISystemScopeExpression)
                {
                    // A system-scoped base is reported with the namespace "__SYSTEM".
                    return new TypeSimpleWithNamespace(((ISystemScopeExpression)expr).Base.ToString(), "__SYSTEM", stExtends);
                }
                else if (expr is ICompoAccessExpression)
                {
                    ICompoAccessExpression compoAccessExpression = expr as ICompoAccessExpression;
                    // A qualified base such as Lib.FB_Base is split into name FB_Base and
                    // namespace Lib, keeping the full text as well.
                    return new TypeSimpleWithNamespace(compoAccessExpression.Right.ToString(), compoAccessExpression.Left.ToString(), stExtends);
                }
                return new TypeSimple(stExtends);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the signature lists no interfaces, otherwise one string per interface
        /// expression text.
        /// </summary>
        internal static List<string> GetImplements(ISignature signature)
        {
            List<string> implements = null;
            if (signature is ISignature2 && ((ISignature2)signature).InterfaceExpressions != null)
            {
                implements = new List<string>();
                foreach (IExpression expression in ((ISignature2)signature).InterfaceExpressions)
                {
                    implements.Add(expression.ToString());
                }
            }
            return implements;
        }

        /// <summary>
        /// Maps a declaration-section operator to at most one scope name; other operators give an
        /// empty list.
        /// </summary>
        internal List<string> GetScope(Operator optType)
        {
            List<string> accessModifiers = new List<string>();
            if (optType == Operator.NameArgIn)
            {
                accessModifiers.Add("input");
            }
            else if (optType == Operator.NameArgInout || (int)optType == 186)
            {
                accessModifiers.Add("inOut");
            }
            else if (optType == Operator.NameVar)
            {
                accessModifiers.Add("local");
            }
			else if (HelpAvoidingLotsOfWorkWhenUpgradingSdk.IsOperatorVarGeneric(optType))
			{
				accessModifiers.Add("generic");
			}
            return accessModifiers;
        }

        /// <summary>
        /// Collects every matching variable flag as a scope name in fixed order, with "return"
        /// first for a detected result. Both persistence flags map to one "persistent" entry.
        /// </summary>
        internal static List<string> GetScope(IVariable variable, bool bReturn)
        {
            List<string> accessModifiers = new List<string>();
            if (bReturn)
            {
                accessModifiers.Add("return");
            }
            if (variable.GetFlag(VarFlag.Constant))
            {
                accessModifiers.Add("constant");
            }
            if (variable.GetFlag(VarFlag.External))
            {
                accessModifiers.Add("external");
            }
            if (variable.GetFlag(VarFlag.InOut))
            {
                accessModifiers.Add("inOut");
            }
            if (variable.GetFlag(VarFlag.Input))
            {
                accessModifiers.Add("input");
            }
            if (variable.GetFlag(VarFlag.Local))
            {
                accessModifiers.Add("local");
            }
            if (variable.GetFlag(VarFlag.Output))
            {
                accessModifiers.Add("output");
            }
            if (variable.GetFlag(VarFlag.Persistent) || variable.GetFlag(VarFlag.RealPersistent))
            {
                accessModifiers.Add("persistent");
            }
            if (variable.GetFlag(VarFlag.Retain))
            {
                accessModifiers.Add("retain");
            }
            if (variable.GetFlag(VarFlag.Temp))
            {
                accessModifiers.Add("temp");
            }
            if (variable.GetFlag(VarFlag.Access))
            {
                accessModifiers.Add("access");
            }
            if (variable.GetFlag(VarFlag.Global))
            {
                accessModifiers.Add("global");
            }
            if (variable.GetFlag(VarFlag.Static))
            {
                accessModifiers.Add("static");
            }
			if (HelpAvoidingLotsOfWorkWhenUpgradingSdk.HasVariableFlagGeneric(variable))
			{
				accessModifiers.Add("generic");
			}

            return accessModifiers;
        }

        #endregion

        #region Generating methods for data types

        /// <summary>
        /// Triggers a full collection on first access, which also fills the other three
        /// dictionaries.
        /// </summary>
        internal Dictionary<string, AbstractDataTypeNode> DataTypes
        {
            get
            {
                if (_dataTypes == null)
                    ParseTreeAndCollectData();
                return _dataTypes;
            }
        }

        /// <summary>
        /// Gathers one data type and stores it as a union, enum, alias or struct node, depending on
        /// its signature. Without a signature nothing is stored, but the tree node is still
        /// renamed.
        /// </summary>
        private void CollectDataTypes(Dictionary<string, AbstractDataTypeNode> dataTypes, IPSNode psNode, ISignature signature)
        {
            string stObjName = psNode.GetName(false);
            AbstractDataTypeNode dataTypeNode = null;
            string stDoc = string.Empty;
            ITypeNode extends = null;
            string stComment = string.Empty;
            IDictionary<string, Attribute> attributes = null;
            IList<string> accessModifiers = null;
            string stSTPath = _stPath + "." + _stDeviceApplicationPath + stObjName;
            string stCode = string.Empty;
            string stObjDeclaration = string.Empty;

            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid);
            IDUTObject dut = metaObject.Object as IDUTObject;
            if (dut != null)
            {
                // Declaration text is read only when granted; the header is computed either way.
                if (ExportGranted(metaObject.ObjectGuid))
                {
                    stCode = GetSTDeclaration(dut.Interface);
                }
                stObjDeclaration = GetObjectDeclarationString(dut.Interface);
            }

            #region Collect signature information
            if (signature != null)
            {
                #region Collect basic information
                stDoc = GetDoc(signature);
                stComment = GetComment(signature);
                extends = GetExtends(signature);
                attributes = GetAttributes(signature);
                accessModifiers = GetAccessModifiers(signature);

                #endregion

                // The union flag is checked first and takes precedence over the POU type; member
                // scopes are cleared because data type members have none.
                if (signature.GetFlag(SignatureFlag.Is_Union))
                {
                    IList<Variable> variables = new LList<Variable>();

                    foreach (VariableInfo varinfo in GetAllVariables(signature))
                    {
                        Variable variable = CreateVariable(varinfo.Variable, varinfo, false);
                        if (variable != null)
                        {
                            variable.Scope = null;
                            variables.Add(variable);
                        }
                    }
                    dataTypeNode = new UnionNode(_stDeviceApplicationPath + stObjName, stDoc, stComment, attributes, accessModifiers, extends, stObjDeclaration, stCode, variables);
                }
                else if (signature.POUType == Operator.NameEnum)
                {
                    List<EnumMember> variables = new List<EnumMember>();
                    // Enum members are read from the signature directly, so unlike struct members
                    // none are filtered. A missing initial value becomes an empty string.
                    foreach (IVariable enumMember in signature.All)
                    {
                        string stInitial = enumMember.Initial != null ? enumMember.Initial.ToString() : string.Empty;
                        EnumMember variable = new EnumMember(enumMember.OrgName, stInitial, GetDoc(enumMember), enumMember.Comment, GetAttributes(enumMember));
                        variables.Add(variable);
                    }
                    ITypeNode internalType = null;
                    // The base type is taken from the first member's type when it exposes one, and
                    // stays null for an empty enum.
                    if (signature.All.Length > 0)
                    {
                        if (signature.All[0].Type is IEnumType2)
                        {
                            internalType = new TypeSimple(((IEnumType2)signature.All[0].Type).BaseType.ToString());
                        }
                    }
                    dataTypeNode = new EnumNode(_stDeviceApplicationPath + stObjName, stDoc, stComment, attributes, accessModifiers, extends, internalType, stObjDeclaration, stCode, variables);
                }
                else if (signature.POUType == Operator.NameType)
                {
                    // A type with exactly one unnamed member is an alias for that member's type.
                    if (signature.All != null && signature.All.Length == 1 && string.IsNullOrEmpty(signature.All[0].Name)) // type is a simple alias
                    {
                        dataTypeNode = new AliasNode(_stDeviceApplicationPath + stObjName, stDoc, stComment, attributes, accessModifiers, extends, ProcessType(signature.All[0].Type), stObjDeclaration, stCode);
                    }
                    else
                    {
                        IList<Variable> variables = new LList<Variable>();
                        foreach (VariableInfo varinfo in GetAllVariables(signature))
                        {
                            Variable variable = CreateVariable(varinfo.Variable, varinfo, false);
                            if (variable != null)
                            {
                                // Struct member scopes are cleared because data type members have
                                // none.
                                variable.Scope = null;
                                variables.Add(variable);
                            }
                        }

                        dataTypeNode = new StructNode(_stDeviceApplicationPath + stObjName, stDoc, stComment, attributes, accessModifiers, extends, stObjDeclaration, stCode, variables);
                    }
                }
                // Add throws when a data type with the same prefixed name was already collected.
                dataTypes.Add(_stDeviceApplicationPath + stObjName, dataTypeNode);
            }
            #endregion

            SetAbsoluteName(psNode.ObjectGuid, stSTPath);
        }
        #endregion

        #region Generating methods for GVLs

        /// <summary>
        /// Triggers a full collection on first access, which also fills the other three
        /// dictionaries.
        /// </summary>
        internal Dictionary<string, GVLObjectNode> GVLObjects
        {
            get
            {
                if (_gvlObjects == null)
                    ParseTreeAndCollectData();
                return _gvlObjects;
            }
        }

        /// <summary>
        /// Gathers one global variable list with its variables and properties. Without a signature
        /// nothing is stored and the tree node keeps its name, although properties are still
        /// collected.
        /// </summary>
        private void CollectGVLObjects(Dictionary<string, GVLObjectNode> dictGVLObjects, IPSNode psNode, ISignature signature)
        {
            string stObjName = psNode.GetName(false);
            string stDoc = string.Empty;
            string stComment = string.Empty;
            string stSTPath = _stPath + "." + _stDeviceApplicationPath + stObjName;
            Dictionary<string, Property> properties = GetProperties(psNode, true, stSTPath);

            #region Collect signature information
            if (signature != null)
            {
                #region Collect basic information
                stDoc = GetDoc(signature);
                stComment = GetComment(signature);
                IDictionary<string, Attribute> attributes = GetAttributes(signature);
                IList<string> accessModifiers = GetAccessModifiers(signature);
                // The "parameterlist" attribute marks the list as a parameter list in the export.
                bool bIsParameterList = signature.HasAttribute("parameterlist");
                #endregion

                IList<Variable> variables = new LList<Variable>();
                foreach (VariableInfo varinfo in GetAllVariables(signature))
                {
                    Variable variable = CreateVariable(varinfo.Variable, varinfo, false);
                    if (variable != null)
                    {
                        variables.Add(variable);
                    }
                }
                #endregion

                SetAbsoluteName(psNode.ObjectGuid, stSTPath);
                string stObjDeclaration = null;
                string stIntfDeclaration = null;
                IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid);
                IGVLObject gvl = metaObject.Object as IGVLObject;
                IList<ObjectProperty> objectProperties = null;
                // Both declaration text and build flags depend on the export grant here, so a
                // denied list has no build flags.
                if (gvl != null && ExportGranted(psNode.ObjectGuid))
                {
                    stIntfDeclaration = GetSTDeclaration(gvl.Interface);
                    objectProperties = GetObjectProperties(gvl.MetaObject);
                }
                // The object declaration header is always null for global variable lists.
                GVLObjectNode gvlNode = new GVLObjectNode(_stDeviceApplicationPath + stObjName, stDoc, stComment, attributes, accessModifiers, stObjDeclaration, stIntfDeclaration, variables, properties, bIsParameterList, objectProperties);
                dictGVLObjects.Add(_stDeviceApplicationPath + stObjName, gvlNode);
        }
        }

        /// <summary>
        /// Converts a compiler type into an export type node, recursing into array, subrange,
        /// pointer and reference base types. Example: ARRAY[1..10] OF INT gives an array with one
        /// dimension (1, 10) and a simple INT base.
        /// </summary>
        protected static ITypeNode ProcessType(IType type)
		{
		    ITypeNode typeNode;
		    string stType = type.ToString();
		    int nLength;
		    int nLowerBorder;
		    int nUpperBorder;
		    List<Dimension> dims;
		    IExpression ix;
		    TypeClass stClass = type.Class;
		    switch (stClass)
		    {
		        case TypeClass.Tc_bool:
		            typeNode = new TypeSimple("BOOL");
		            break;
		        case TypeClass.Tc_byte:
		            typeNode = new TypeSimple("BYTE");
		            break;
		        case TypeClass.Tc_word:
		            typeNode = new TypeSimple("WORD");
		            break;
		        case TypeClass.Tc_dword:
		            typeNode = new TypeSimple("DWORD");
		            break;
		        case TypeClass.Tc_lword:
		            typeNode = new TypeSimple("LWORD");
		            break;
		        case TypeClass.Tc_sint:
		            typeNode = new TypeSimple("SINT");
		            break;
		        case TypeClass.Tc_int:
		            typeNode = new TypeSimple("INT");
		            break;
		        case TypeClass.Tc_dint:
		            typeNode = new TypeSimple("DINT");
		            break;
		        case TypeClass.Tc_lint:
		            typeNode = new TypeSimple("LINT");
		            break;
		        case TypeClass.Tc_usint:
		            typeNode = new TypeSimple("USINT");
		            break;
		        case TypeClass.Tc_uint:
		            typeNode = new TypeSimple("UINT");
		            break;
		        case TypeClass.Tc_udint:
		            typeNode = new TypeSimple("UDINT");
		            break;
		        case TypeClass.Tc_ulint:
		            typeNode = new TypeSimple("ULINT");
		            break;
		        case TypeClass.Tc_real:
		            typeNode = new TypeSimple("REAL");
		            break;
		        case TypeClass.Tc_lreal:
		            typeNode = new TypeSimple("LREAL");
		            break;
		        case TypeClass.Tc_time:
		            typeNode = new TypeSimple("TIME");
		            break;
		        case TypeClass.Tc_date:
		            typeNode = new TypeSimple("DATE");
		            break;
		        case TypeClass.Tc_datetime:
		            typeNode = new TypeSimple("DT");
		            break;
		        case TypeClass.Tc_tod:
		            typeNode = new TypeSimple("TOD");
		            break;
		        case TypeClass.Tc_string:
		            nLength = 0;
		            // A length that is not an integer literal, or is missing, becomes 0 because
		            // TryParse sets its output to 0 on failure.
		            if (((IStringType)type).LengthExpression != null)
		            {
		                int.TryParse(((IStringType)type).LengthExpression.ToString(), out nLength);
		            }
		            typeNode = new TypeStringLength(false, nLength, stType);
		            break;
		        case TypeClass.Tc_wstring:
		            nLength = 0;
		            if (((IWStringType)type).LengthExpression != null)
		            {
		                int.TryParse(((IWStringType)type).LengthExpression.ToString(), out nLength);
		            }
		            typeNode = new TypeStringLength(true, nLength, stType);
		            break;
		        case TypeClass.Tc_array:
					dims = new List<Dimension>();
		            foreach (IArrayDimension dimension in ((IArrayType)type).Dimensions)
		            {
		                // Bounds that are not integer literals, such as constant names, become 0
		                // while the full type text is still kept.
		                int.TryParse(dimension.LowerBorder.ToString(), out nLowerBorder);
		                int.TryParse(dimension.UpperBorder.ToString(), out nUpperBorder);
		                Dimension dim = new Dimension(nLowerBorder, nUpperBorder);
		                dims.Add(dim);
		            }
		            typeNode = new Array(ProcessType(((IArrayType)type).Base), stType, dims);
		            break;
				case TypeClass.Tc_subrange:
					// Subrange bounds follow the same rule, so non-literal bounds become 0.
					int.TryParse(((ISubrangeType)type).LowerBorder.ToString(), out nLowerBorder);
					int.TryParse(((ISubrangeType)type).UpperBorder.ToString(), out nUpperBorder);
					typeNode = new TypeSubrangeSigned(nLowerBorder, nUpperBorder, stType, ProcessType(((ISubrangeType2)type).BaseType));
		            break;
		        case TypeClass.Tc_pointer:
		            typeNode = new Pointer(ProcessType(((IPointerType)type).Base), stType);
		            break;
		        case TypeClass.Tc_reference:
		            typeNode = new Reference(ProcessType(((IReferenceType)type).Base), stType);
		            break;
		        case TypeClass.Tc_userdef:
					// A qualified user type name is split into namespace and name; an unqualified
					// one is kept as plain text.
					ix = ((IUserdefType2)type).NameExpression;
					if (ix is ICompoAccessExpression)
					{
						typeNode = new TypeSimpleWithNamespace(((ICompoAccessExpression)ix).Right.ToString(), ((ICompoAccessExpression)ix).Left.ToString(), stType);
					}
					else
					{
						typeNode = new TypeSimple(type.ToString());
					}
					break;
		        default:
		            typeNode = new TypeSimple(type.ToString());
		            break;
		    }
		    return typeNode;
		}
        #endregion

        #region Generating methods for interface objects
        /// <summary>
        /// Triggers a full collection on first access, which also fills the other three
        /// dictionaries.
        /// </summary>
        internal Dictionary<string, InterfaceObjectNode> InterfaceObjects
        {
            get
            {
                if (_interfaceObjects == null)
                    ParseTreeAndCollectData();
                return _interfaceObjects;
            }
        }

        /// <summary>
        /// Gathers one interface with its own and inherited methods and properties. Without a
        /// signature nothing is stored and the tree node keeps its name.
        /// </summary>
        private void CollectInterfaceObjects(Dictionary<string, InterfaceObjectNode> dictInterfaceObjects, IPSNode psNode, ISignature signature)
        {
            string stObjName = psNode.GetName(false);
            ITypeNode extends = null;
            List<string> implements = null;
            string stDoc = string.Empty;
            string stComment = string.Empty;
            string stSTPath = _stPath + "." + _stDeviceApplicationPath + stObjName;
            Dictionary<string, Method> methods = null;
            Dictionary<string, Property> properties = null;
            if (signature != null)
            {
                extends = GetExtends(signature);
                implements = GetImplements(signature);
                stDoc = GetDoc(signature);
                stComment = GetComment(signature);
                IDictionary<string, Attribute> attributes = GetAttributes(signature);
                IList<string> accessModifiers = GetAccessModifiers(signature);
                // Passing false admits interface methods and marks properties as interface
                // properties.
                methods = GetMethods(psNode, false, stSTPath);
                GetInheritedMethods(signature as ISignature2, methods);
                properties = GetProperties(psNode, false, stSTPath);
                GetInheritedProperties(signature as ISignature2, properties);
                SetAbsoluteName(psNode.ObjectGuid, stSTPath);
                string stObjDeclaration = null;
                string stIntfDeclaration = null;
                IList<ObjectProperty> objectProperties = null;
                IInterfaceObject intfobj = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid).Object as IInterfaceObject;
                if (intfobj != null)
                {
                    // The header is always computed, while declaration text depends on the export
                    // grant.
                    stObjDeclaration = GetObjectDeclarationString(intfobj.Interface);
                    if (ExportGranted(psNode.ObjectGuid))
                    {
                        stIntfDeclaration = GetSTDeclaration(intfobj.Interface);
                    }
                    objectProperties = GetObjectProperties(intfobj.MetaObject);
                }
                InterfaceObjectNode intfNode = new InterfaceObjectNode(_stDeviceApplicationPath + stObjName, attributes, accessModifiers, extends, implements, stDoc, stComment, stObjDeclaration, methods, properties, stIntfDeclaration, objectProperties); 
                dictInterfaceObjects.Add(_stDeviceApplicationPath + stObjName, intfNode);
            }
        }

        #endregion

        #region Collecting methods for Notable object information
        /// <summary>
        /// Returns the project information as typed string values, or null when no project info
        /// object exists or reading it fails. Errors while reading are ignored.
        /// </summary>
        internal Dictionary<string, ProjectInfoValue> ProjectInfos
        {
            get
            {
                Dictionary<string, ProjectInfoValue> retVal = null;
                DateTime aDate;

                Dictionary<string, object> dictProjInfo = new Dictionary<string, object>();
                try
                {
                    if (APEnvironment.ObjectMgr.ExistsObject(_nProjectHandle, GUID_PROJECTINFOOBJECT))
                    {
                        retVal = new Dictionary<string, ProjectInfoValue>();
                        IProjectInfoObject projectInfoObject = APEnvironment.ObjectMgr.GetObjectToRead(_nProjectHandle, GUID_PROJECTINFOOBJECT).Object as IProjectInfoObject;
                        foreach (string stKey in projectInfoObject.Keys)
                        {
                            dictProjInfo[stKey] = projectInfoObject.GetValue(stKey);
                        }
                    }
                }
                catch { }

                foreach (KeyValuePair<string, object> entry in dictProjInfo)
                {
                    ProjectInfoValue aProjInfoValue = new ProjectInfoValue();

                    string str = entry.Value as string;
                    IVersion version = entry.Value as IVersion;
                    // Values are checked as string, bool, int, DateTime and version, in that
                    // order; other kinds are skipped, and the library categories are handled
                    // separately below.
                    if (str != null)
                    {
                        aProjInfoValue.Type = "string";
                        aProjInfoValue.Content = str;
                    }
                    else if (entry.Value is bool)
                    {
                        aProjInfoValue.Type = "bool";
                        aProjInfoValue.Content = ((bool)entry.Value).ToString();
                    }
                    else if (entry.Value is int)
                    {
                        aProjInfoValue.Type = "int";
                        aProjInfoValue.Content = ((int)entry.Value).ToString();
                    }
                    else if (entry.Value is DateTime)
                    {
                        aProjInfoValue.Type = "datetime";
                        aProjInfoValue.Content = ((DateTime)entry.Value).ToString();
                    }
                    else if (version != null)
                    {
                        aProjInfoValue.Type = "version";
                        aProjInfoValue.Content = version.ToString();
                    }
                    else
                    {
                        continue;
                    }
                    if (retVal != null)
                    {
                        retVal[entry.Key] = aProjInfoValue;
                    }
                }
                // Categories are only exported when both the category list and the selected ids
                // are present with the expected array types.
                if (dictProjInfo.ContainsKey(PROPERTY_LIBRARYCATEGORIES) && dictProjInfo.ContainsKey(PROPERTY_LIBRARYCATEGORYIDS))
                {
                    ILibraryCategory[] categories = dictProjInfo[PROPERTY_LIBRARYCATEGORIES] as ILibraryCategory[];
                    Guid[] categoryIds = dictProjInfo[PROPERTY_LIBRARYCATEGORYIDS] as Guid[];
                    if (categories != null && categoryIds != null)
                    {
                        ProjectInfoValue aProjInfoValue = new ProjectInfoValue();
                        aProjInfoValue.Type = "library-category-list";
                        aProjInfoValue.Content = GetLibraryCategoriesString(categories, categoryIds);
                        if (retVal != null)
                        {
                            retVal[PROPERTY_LIBRARYCATEGORIES] = aProjInfoValue;
                        }
                    }
                }
                // The project file's last write time is added in UTC in the invariant sortable
                // form yyyy-MM-ddTHH:mm:ss; failures are ignored.
                try
                {
                    aDate = AuthFile.GetLastWriteTime(APEnvironment.Engine.Projects.GetProjectByHandle(_nProjectHandle).Path);
                    string aDateISO = aDate.ToUniversalTime().ToString("s", System.Globalization.CultureInfo.InvariantCulture);
                    ProjectInfoValue aProjInfoValue = new ProjectInfoValue();
                    aProjInfoValue.Type = "date";
                    aProjInfoValue.Content = aDateISO;
                    if (retVal != null)
                    {
                        retVal["LastModificationDateTime"] = aProjInfoValue;
                    }
                }
                catch { }

                return retVal;
            }
        }

        /// <summary>
        /// Indexes all categories by id, with later duplicates replacing earlier ones, then joins
        /// the display path of each selected id with "; ". Example: "Motion|Axis; IO".
        /// </summary>
        private static string GetLibraryCategoriesString(ILibraryCategory[] allCategories, Guid[] selectedCategories)
        {
            LDictionary<Guid, ILibraryCategory> dictAllCategories = new LDictionary<Guid, ILibraryCategory>();
            foreach (ILibraryCategory category in allCategories)
            {
                dictAllCategories[category.Id] = category;
            }

            string[] selectedNames = new string[selectedCategories.Length];
            for (int i = 0; i < selectedNames.Length; i++)
            {
                selectedNames[i] = GetLibraryCategoryDisplayName(selectedCategories[i], dictAllCategories);
            }

            return string.Join("; ", selectedNames);
        }

        /// <summary>
        /// Builds the path of a category by walking up its parents and prepending each name with
        /// "|". Example: "Axis" with parent "Motion" whose parent id is empty gives "Motion|Axis".
        /// An unknown id gives an empty string, and an unknown parent ends the walk.
        /// </summary>
        private static string GetLibraryCategoryDisplayName(Guid categoryId, IDictionary<Guid, ILibraryCategory> allCategories)
        {
            if (allCategories == null)
            {
                throw new ArgumentNullException("allCategories");
            }

            LStringBuilder builder = new LStringBuilder();
            ILibraryCategory category;
            allCategories.TryGetValue(categoryId, out category);
            while (category != null)
            {
                if (builder.Length > 0)
                {
                    builder.Insert(0, "|");
                }
                builder.Insert(0, category.DefaultName);
                if (category.ParentCategoryId == Guid.Empty)
                {
                    break;
                }
                allCategories.TryGetValue(category.ParentCategoryId, out category);
            }

            return builder.ToString();
        }


        /// <summary>
        /// Builds the fixed set of header entries for exported files. Customization values override
        /// the defaults, and errors while reading them keep the defaults.
        /// </summary>
        internal Dictionary<string, string> FileHeader
        {
            get
            {
                Dictionary<string, string> dictFileHeader = new Dictionary<string, string>();
                string stCompany = "PELTELOR-Smart Software Solutions GmbH";
                string stProduct = "ELREVIA";
                try
                {
                    if (APEnvironment.Engine.OEMCustomization.HasValue(null, "Company"))
                    {
                        stCompany = APEnvironment.Engine.OEMCustomization.GetStringValue(null, "Company");
                    }
                    // The product name is replaced by the customization value without a presence
                    // check; if reading it throws, the default stays.
                    stProduct = APEnvironment.Engine.OEMCustomization.ProductName;
                }
                catch { } // no string expected as result => keep default values
                string stProfile = APEnvironment.ProfileName;
                // Creation time is the current UTC time in the invariant sortable format.
                string stCreationTime = DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
                string stProject = Path.GetFileName(APEnvironment.Engine.Projects.GetProjectByHandle(_projectStructure.ProjectHandle).Path);
                string stVersion = Common.VERSION.ToString();

                dictFileHeader.Add("companyName", stCompany);
		        dictFileHeader.Add("productName", stProduct);
                dictFileHeader.Add("productProfile", stProfile);
                dictFileHeader.Add("creationDateTime", stCreationTime);
                dictFileHeader.Add("libraryFile", stProject);
                dictFileHeader.Add("version", stVersion);
                dictFileHeader.Add("primaryProject", APEnvironment.Engine.Projects.GetProjectByHandle(_nProjectHandle).Primary.ToString());
                return dictFileHeader;
            }
        }
        #endregion

        #region Collecting methods for libraries
        /// <summary>
        /// Each access exports the libraries again and replaces _namespaces, which GetAllVariables
        /// uses; it should therefore run before collecting variables. An empty dictionary results
        /// when there is no library manager or it is excluded from the build.
        /// </summary>
        internal Dictionary<string, LibraryNode> Libraries
        {
            get
            {
                Dictionary<string, LibraryNode> libraries = new Dictionary<string, LibraryNode>();
                Guid lmGuid = Common.GetPoolLibMan(_nProjectHandle);
                if (lmGuid != Guid.Empty)
                {
                    ILibManObject libMgr = (ILibManObject)APEnvironment.ObjectMgr.GetObjectToRead(_nProjectHandle, lmGuid).Object;
                    if (libMgr != null && !Common.IsExcludedFromBuild(libMgr.MetaObject))
                    {
                        LibrariesExporter le = new LibrariesExporter(libMgr);
                        le.Export();
                        libraries = le.Libraries;
                        _namespaces = le.Namespaces;
                    }
                }
                return libraries;
            }
        }
        #endregion

        #region Collecting methods for External objects
        /// <summary>
		/// Collects the external files of the project
		/// </summary>
		public Dictionary<string, ExternalFile> ExportExternals()
		{
            // Collects external files on first call only; later calls return the stored result.
            if (_externalFiles == null)
                CollectDataReferencingProjectStructure();
            return _externalFiles;
        }

        /// <summary>
        /// Collects the binary external files
        /// </summary>
        public void CollectExternals(Dictionary<string, ExternalFile> extFiles, IPSNode psNode)
		{
			if (psNode == null)
			{
			    return;
			}
            IExternalFileObject external = APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid).Object as IExternalFileObject;
            IFileReference filref = external != null ? external.FileReference : null;
			if (filref == null)
            {
                return;
            }
			string stPhysicalFilename = Path.GetFileName(filref.RelativePath);
			string stAbsolutePath = filref.GetAbsolutePath(true);
			byte[] aBuffer = null;
			// Content is read when the reference resolves to an absolute path or is embedded;
			// otherwise only the entry is recorded.
			if (stAbsolutePath != null || filref.Embedded)
            {
                aBuffer = filref.GetPhysicalData();
            }
			// The target directory mirrors the structure path below the store root, or is _stPath
			// alone when no root was given.
			string stTargetPath = _stStoreRootPath != null ? Path.Combine(_stStoreRootPath, _stPath) : _stPath;
            if (!Directory.Exists(stTargetPath))
            {
                Directory.CreateDirectory(stTargetPath);
            }
            if (aBuffer != null)
            {
                // An existing file of the same name is deleted and then written again, so the
                // latest content wins.
                if (AuthFile.Exists(Path.Combine(stTargetPath, stPhysicalFilename)))
                {
                    AuthFile.Delete(Path.Combine(stTargetPath, stPhysicalFilename));
                }
                AuthFile.WriteAllBytes(Path.Combine(stTargetPath, stPhysicalFilename), aBuffer);
            }
			// Paths are stored with forward slashes. Example: _stPath "Files\Docs" and file
			// "a.txt" give "Files/Docs/a.txt".
			ExternalFile aNode = new ExternalFile(Path.Combine(_stPath, stPhysicalFilename).Replace('\\', '/'), filref.Embedded, stAbsolutePath != null ? stAbsolutePath.Replace('\\', '/') : null);
            string normalizedName = GetNormalizedName(psNode);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                normalizedName = normalizedName.Replace(c.ToString(), "_");
            }
            // A later file with the same normalized key replaces the earlier entry.
            if (extFiles.ContainsKey(normalizedName))
            {
                extFiles.Remove(normalizedName);
            }
            extFiles.Add(normalizedName, aNode);
        }
        #endregion

        #region Shared collecting methods
        /// <summary>
        /// Returns all variables including inherited ones, base first. A null signature throws, and
        /// a signature without the second interface yields an empty list.
        /// </summary>
        public IList<VariableInfo> GetAllVariables(ISignature signature)
        {
			if (signature == null)
			{
				throw new ArgumentNullException("signature");
			}
            IList<VariableInfo> variables = new LList<VariableInfo>();
            if (signature is ISignature2)
			{
		        IList<VariableInfo> listVars = new LList<VariableInfo>();
				GetAllVariables((ISignature2)signature, listVars, null);
				foreach (VariableInfo varInfo in listVars)
                    variables.Add(varInfo);
			}
            return variables;
        }

        /// <summary>
        /// Recurses into the base before adding own variables, so inherited ones come first, tagged
        /// with the name of the base that declares them. Example: for C extends B, B's variables
        /// are listed first marked "B", then C's unmarked.
        /// </summary>
        private void GetAllVariables(ISignature2 signature, IList<VariableInfo> listToFill, string stInheritedFrom)
        {
            ISignature2 baseSignature = Common.GetBaseSignature(signature);
            string stNamespace = string.Empty;
            if (baseSignature != null)
            {
                GetAllVariables(baseSignature, listToFill, baseSignature.OrgName);
            }

            // The namespace comes from _namespaces by lowercased library path; with no entry,
            // TryGetValue leaves it null.
            _namespaces.TryGetValue(signature.LibraryPath.ToLowerInvariant(), out stNamespace);
            foreach (IVariable variable in signature.All)
            {
                listToFill.Add(new VariableInfo(variable, stInheritedFrom, stNamespace));
            }
        }
        #endregion

        /// <summary>
        /// Searches a fixed ordered set of precompile contexts and returns the first non-null
        /// answer, or null when no context knows the object.
        /// </summary>
        internal class ProjectAnalyzerPrecompileContexts
        {
            private readonly IPreCompileContext[] _pccs;
            
            internal ProjectAnalyzerPrecompileContexts(IPreCompileContext[] pccs)
            {
                _pccs = pccs;
            }

            internal ISignature GetSignature(string stName)
            {
                ISignature signature = null;
                foreach (IPreCompileContext pcc in _pccs)
                {
                    signature = pcc.GetSignature(stName);
                    if (signature != null)
                    {
                        break;
                    }
                }
                return signature;
            }

            internal ISignature GetSignature(Guid objectGuid)
            {
                ISignature signature = null;
                foreach (IPreCompileContext pcc in _pccs)
                {
                    signature = pcc.GetSignature(objectGuid);
                    if (signature != null)
                    {
                        break;
                    }
                }
                return signature;
            }

            /// <summary>
            /// Returns the first non-null array, even an empty one, so later contexts are not
            /// consulted once any context answers.
            /// </summary>
            internal ISignature[] GetSubSignatures(Guid objectGuid)
            {
                ISignature[] signatures = null;
                foreach (IPreCompileContext pcc in _pccs)
                {
                    signatures = pcc.GetSubSignatures(objectGuid);
                    if (signatures != null)
                    {
                        break;
                    }
                }
                return signatures;
            }
        }

        /// <summary>
        /// Identifiers passed to metaobject and object manager lookups for the build property, the
        /// documentation property and the project info object.
        /// </summary>
        private static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
        private static readonly Guid GUID_DOCUMENTATIONPROPERTY = new Guid("{613C3058-08E8-47fc-A572-4B88D0C9FFC8}");
        private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

        #region Constants
        /// <summary>
        /// Project info keys for the category list and the selected category ids, combined into one
        /// exported entry.
        /// </summary>
        private const string PROPERTY_LIBRARYCATEGORIES = "LibraryCategories";
        private const string PROPERTY_LIBRARYCATEGORYIDS = "LibraryCategoryIds";
        #endregion Constants
    }
}
