/*
 * Holds shared constants and helpers for the documentation export: command and object-type GUIDs,
 * section names, exit codes, and lookups against the engine's object manager, language model and
 * project list. The helpers are stateless and read everything through APEnvironment, so each
 * result reflects the engine state at the moment of the call. The signature helpers first find the
 * precompile context that owns a signature and then resolve names in it. The node helpers walk the
 * project-structure parent chain. ExportProjectObjectsAsWell combines an OEM setting, a
 * command-line switch and a project-info value into one yes/no decision.
 */
using System;
using PELTELOR.ElreVia.Core;
using System.Reflection;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.ExternalFileObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using PELTELOR.ElreVia.MessageService;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;

namespace PELTELOR.ElreVia.DocExport
{
    static class Common
    {
        public const string Comment = "''NORMAL__COMMENT";
        public const string Doc = "''DOCU__COMMENT";

        /// <summary>
        /// Same value as the TypeGuid on LibDocExportCommand, so it identifies that command.
        /// </summary>
        public static readonly Guid GuidCommandDocumentationExport = new Guid( "{568FD0A6-6C90-470E-A086-31140C3462E5}" );
        /// <summary>
        /// DocExportEventListener looks this command up and runs it in batch mode with no arguments
        /// as the build step before a command-line export.
        /// </summary>
        public static readonly Guid GuidCommandCheckPoolObjects = new Guid("{b2948d00-e68d-4a5e-a0f2-fa9b53753969}");

        public static readonly Guid GUID_POUOBJECT = new Guid( "{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}" );
        public static readonly Guid GUID_DUTOBJECT = new Guid( "{2DB5746D-D284-4425-9F7F-2663A34B0EBC}" );
        public static readonly Guid GUID_GVLOBJECT = new Guid( "{FFBFA93A-B94D-45fc-A329-229860183B1D}" );
        public static readonly Guid GUID_INTERFACEOBJECT = new Guid("{6654496C-404D-479a-AAD2-8551054E5F1E}");
        public static readonly Guid GUID_ACTIONOBJECT = new Guid("{8AC092E5-3128-4e26-9E7E-11016C6684F2}");
        public static readonly Guid GUID_TRANSITIONOBJECT = new Guid( "{A10C6218-CB94-436f-91C6-E1652575253D}" );
        public static readonly Guid GUID_INTERFACEMETHODOBJECT = new Guid("{F89F7675-27F1-46b3-8ABB-B7DA8E774FFD}");
        public static readonly Guid GUID_POUMETHODOBJECT = new Guid("{F8A58466-D7F6-439f-BBB8-D4600E41D099}");
        public static readonly Guid GUID_INTERFACEPROPERTYOBJECT = new Guid( "{5a3b8626-d3e9-4f37-98b5-66420063d91e}" );
        public static readonly Guid GUID_PROPERTYOBJECT = new Guid("{5a3b8626-d3e9-4f37-98b5-66420063d91e}");
        public static readonly Guid GUID_INTERFACEPROPERTYACCESSOROBJECT = new Guid("{28747452-a93d-4b34-8d05-d2c6018edd7d}");
        public static readonly Guid GUID_PROPERTYACCESSOROBJECT = new Guid("{792f2eb6-721e-4e64-ba20-bc98351056db}");
        public static readonly Guid GUID_EXTERNALFILEOBJECT = new Guid("{A56744FF-693F-4597-95F9-0E1C529FFFC2}");
        public static readonly Guid GUID_VISUALOBJECT = new Guid("{F18BEC89-9FEF-401d-9953-2F11739A6808}");
        public static readonly Guid GUID_IMAGEPOOLOBJECT = new Guid("{BB0B9044-714E-4614-AD3E-33CBDF34D16B}");
        public static readonly Guid GUID_IMAGESYSTEMFOLDER = new Guid("{5CE3DA45-DB07-42e7-A21C-A00FFF4ED8F6}");
        public static readonly Guid GUID_TEXTLISTOBJECT = new Guid("{2BEF0454-1BD3-412a-AC2C-AF0F31DBC40F}");
        public static readonly Guid GUID_VISUALPROPERTY = new Guid("{477D844B-9B2A-407E-90A4-D36FD6DDE2FC}");
        public static readonly Guid GUID_MODULEDECLOBJECT = new Guid("{B0B1F1F2-2378-4b4b-9D6D-0CF563CEEE49}");
        public static readonly Guid GUID_TEXTLISTENUMERATIONOBJECT = new Guid("{40989022-E4D2-4DC7-89D2-9A412930B20E}");


        public const string PROJECT_STRUCTURE = "ProjectStructure";
        public const string PROJECT_INFORMATION = "ProjectInformation";
        public const string FILE_HEADER = "FileHeader";
        public const string LIBRARIES = "Libraries";
        public const string POUS = "POUs";
        public const string DATA_TYPES = "DataTypes";
        public const string GLOBAL_OBJECTS = "GlobalObjects";
        public const string INTERFACES = "Interfaces";
        public const string EXTERNAL_FILES = "ExternalFiles";
        public const string VISUALIZATIONS = "Visualizations";
        public const string IMAGEPOOLS = "ImagePools";
        public const string TEXTLISTS = "TextLists";
        public const string MODULEDECLARATIONS = "ModuleDeclarations";
        public const string MODULEDECLARATION = "ModuleDeclaration";
        public const string ACTIONS = "Actions";
        public const string TRANSITIONS = "Transitions";
        public const string METHODS = "Methods";
        public const string PROPERTIES = "Properties";
        public const string ACCESSORS = "Accessors";

        /// <summary>
        /// OEM customization section and key read by ExportProjectObjectsAsWell; the same key also
        /// names the project-info value it falls back to.
        /// </summary>
        public const string DOC_EXPORT_SECTION = "LibDoc";
        public const string DOC_EXPORT_FOR_PROJECTS_KEY = "DocExportProject";
        /// <summary>
        /// Lower-cases only the first character of the key: "DocExportProject" becomes "d" +
        /// "ocExportProject" = "docExportProject". Being static readonly rather than const, it is
        /// computed at type initialization from the const key.
        /// </summary>
        public static readonly string DOC_EXPORT_FOR_PROJECTS_SWITCH = String.Concat(DOC_EXPORT_FOR_PROJECTS_KEY.Substring(0, 1).ToLower(), DOC_EXPORT_FOR_PROJECTS_KEY.Substring(1));

        /// <summary>
        /// Fixed object GUID under which ExportProjectObjectsAsWell looks for the primary project's
        /// project-info object.
        /// </summary>
        private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

        public static readonly Version VERSION = new Version( 2, 0, 0, 0 );

        /// <summary>
        /// Process exit codes that the command-line export passes to Environment.Exit when no UI
        /// frame is present.
        /// </summary>
        public const int EXIT_CODE_OK = 0;
        public const int EXIT_CODE_ERROR = 1;
        public const int EXIT_CODE_CONCURRENT_USE = 2;
        public const int EXIT_CODE_INAPPROPRIATE_TYPE = 3;
        public const int EXIT_CODE_BUILDERROR = 4;

        #region doc exporter functions

        internal static void Error(string stMessage, string stMessageKey, params object[] arguments)
        {
            APEnvironment.MessageService.Error(stMessage, stMessageKey, arguments);
        }

        /// <summary>
        /// Retourns the lib man pool object. This object is the only parent of the libman elements. 
        /// The pool object is not the stub object of the project and thus has no parent.
        /// </summary>
        internal static Guid GetPoolLibMan(int nProjectHandle)
        {
            // Linear scan over every object in the project; the first library-manager object
            // without a parent is returned, so library-manager objects that have a parent are
            // passed over.
            foreach (Guid objectGuid in APEnvironment.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType) && 
                    metaObjectStub.ParentObjectGuid == Guid.Empty )
                {
                        return objectGuid;
                }
            }

            // Guid.Empty signals that the project has no such object, so callers must check for
            // it.
            return Guid.Empty;
        }

        /// <summary>
        /// In case the given signature is an extended element, this method returns the signature of the element.(e.g. the signature of the fb for extended fb)
        /// </summary>
        public static ISignature2 GetBaseSignature( ISignature2 signature )
        {
            if ( signature == null )
                return null;

            // A signature without a base expression extends nothing, so there is no base to look
            // up.
            if ( signature.BaseExpression == null )
                return null;

            // The base name is resolved in the context that owns the derived signature, because
            // library and project signatures live in different precompile contexts.
            IPreCompileContext2 srcPrecompileContext = GetPrecompileContextOfSignature( signature );

            if ( srcPrecompileContext == null )
                return null;

            // A scope created for Guid.Empty is not tied to any object, and FindSignatureGlobal
            // resolves the base expression from it; a result that is not an ISignature2 comes back
            // as null.
            return ( srcPrecompileContext.CreatePrecompileScope( Guid.Empty ) as IPrecompileScope2 ).FindSignatureGlobal( signature.BaseExpression ) as ISignature2;
        }

        private static IPreCompileContext2 GetPrecompileContextOfSignature(ISignature signature)
        {
            if (signature == null)
                return null;

            // A non-empty library path means the signature comes from a library, so only library
            // contexts are searched. The path is matched case-insensitively, and contexts that do
            // not implement IPreCompileContext2 are skipped.
            if (!string.IsNullOrEmpty(signature.LibraryPath))
            {
                foreach (IPreCompileContext plcPrecompileContext in APEnvironment.LanguageModelMgr.LibraryContexts)
                {
                    var plcPrecompileContext2 = plcPrecompileContext as IPreCompileContext2;
                    if (plcPrecompileContext2 != null && String.Equals(signature.LibraryPath, plcPrecompileContext.LibraryPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return plcPrecompileContext2;
                    }
                }
                // When no library context matches, the result is null; there is no fallback to the
                // object-GUID lookup below.
                return null;
            }

            IPreCompileContext refPrecoileCtx;
            // An empty library path means the signature belongs to the project itself, so the
            // language model locates its context by the signature's object GUID.
            APEnvironment.LanguageModelMgr.FindSignature(signature.ObjectGuid, out refPrecoileCtx);
            return refPrecoileCtx as IPreCompileContext2;
        }

        public static IProject GetProjectById(string stId)
        {
            IProjects projects = APEnvironment.Engine.Projects;
            // A null or empty id selects the primary project; otherwise the first project whose Id
            // equals stId, ignoring case under the invariant culture, is looked up.
            if (String.IsNullOrEmpty(stId))
                return projects.PrimaryProject;
            return Fun.Find<IProject>(pro => String.Compare(stId, pro.Id, StringComparison.InvariantCultureIgnoreCase) == 0, projects.Projects);
        }

        internal static bool IsExcludedFromBuild(IPSNode psNode)
        {
            // Reads the node's object and delegates to the metadata overload, which asks the
            // language model by project handle and object GUID.
            return IsExcludedFromBuild(APEnvironment.ObjectMgr.GetObjectToRead(psNode.ProjectHandle, psNode.ObjectGuid));
        }

        internal static bool IsExcludedFromBuild(IMetaObject metaObject)
        {
            return APEnvironment.LanguageModelMgr.IsExcludedFromBuild(metaObject.ProjectHandle, metaObject.ObjectGuid);
        }

        internal static bool IsUnderDevices(IPSNode psNode)
        {
            IPSNode parentPsNode = psNode.ParentNode;
            // Only ancestors are checked, not the node itself; the loop ends at the root, whose
            // ParentNode is null.
            while(parentPsNode != null )
            {
                if ( typeof(DeviceObject.IDeviceObject).IsAssignableFrom(parentPsNode.ObjectType))
                {
                    return true;
                }
                parentPsNode = parentPsNode.ParentNode;
            }
            return false;
        }

        internal static bool SignatureDefinedInProject( ISignature2 signature, int nProjectHandle )
        {
            if ( signature == null )
                throw new ArgumentNullException( "signature" );
            IProject project = APEnvironment.Engine.Projects.GetProjectByHandle(nProjectHandle);
            // The primary project's own signatures carry an empty library path, while other
            // projects are matched by their Id. The comparison is exact and case-sensitive.
            // Example: the primary project with LibraryPath "" gives true.
            return (project.Primary ? string.Empty : project.Id) == signature.LibraryPath;
        }

        public static bool IsLibrary( string stPath )
        {
            return APEnvironment.CompiledLibraryCreator.IsLibraryPath( stPath );
        }

        internal static IDocumentationContributor GetDocumentationContributor(IPSNode node)
        {
            // Providers are asked in order, and the first one that claims the node is returned.
            // The result is null when there are no providers or none claims the node.
            if (APEnvironment.DocumentationContributorProviders != null)
                foreach (IDocumentationContributor contributor in APEnvironment.DocumentationContributorProviders)
                {
                    if (contributor.CanContributeForObject(node.ProjectHandle, node.ObjectGuid))
                        return contributor;
                }
            return null;
        }

        internal static bool ExportProjectObjectsAsWell()
        {
            // Checks run in this order: an OEM setting that exists and is true wins; otherwise the
            // command-line switch; otherwise a value stored under the same key in the primary
            // project's info object; otherwise false. An OEM value of false does not stop the
            // later checks.
            if (!APEnvironment.Engine.OEMCustomization.HasValue(DOC_EXPORT_SECTION, DOC_EXPORT_FOR_PROJECTS_KEY) ||
                 !APEnvironment.Engine.OEMCustomization.GetBoolValue(DOC_EXPORT_SECTION, DOC_EXPORT_FOR_PROJECTS_KEY))
            {
                if (!APEnvironment.Engine.CommandLineManager.HasSwitch(DOC_EXPORT_FOR_PROJECTS_SWITCH))
                {
                    // The null-conditional chain yields a null int when there is no engine,
                    // project list or primary project. A comparison with null is false, so the
                    // object manager is only asked with a real handle.
                    if (APEnvironment.Engine?.Projects?.PrimaryProject?.Handle >= 0 &&
                        APEnvironment.ObjectMgr.ExistsObject(APEnvironment.Engine.Projects.PrimaryProject.Handle, GUID_PROJECTINFOOBJECT))
                    {
                        IProjectInfoObject prjInfo = APEnvironment.ObjectMgr.GetObjectToRead(APEnvironment.Engine.Projects.PrimaryProject.Handle, GUID_PROJECTINFOOBJECT).Object as IProjectInfoObject;
                        if (prjInfo != null && prjInfo.ContainsValue(DOC_EXPORT_FOR_PROJECTS_KEY))
                            return (bool)prjInfo.GetValue(DOC_EXPORT_FOR_PROJECTS_KEY);
                    }
                    return false;
                }
            }
            // Reached when the OEM customization enables the export or the switch is present.
            return true;
        }

        internal static string GetDeviceApplicationPathFromPsNode(IPSNode psNode)
        {
            string stPath = string.Empty;

            // The null reached above the root ends the recursion with an empty prefix.
            if (psNode == null)
                return stPath;

            // Recursing to the root first puts the names of outer nodes before those of inner
            // ones.
            string stParentPath = GetDeviceApplicationPathFromPsNode(psNode.ParentNode);

            IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(psNode.ProjectHandle, psNode.ObjectGuid);
            string stName = metaObjectStub.Name;
            // Devices and applications each add their name plus an underscore; any other node adds
            // nothing and passes the parent path through. Example: for a POU under device PLC,
            // application App and a folder, the result is "PLC_App_".
            if (typeof(DeviceObject.IDeviceObject).IsAssignableFrom(psNode.ObjectType))
            {
                stPath = stParentPath + stName + "_";
            }
            else if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(psNode.ObjectType))
            {
                stPath = stParentPath + stName + "_";
            }
            else
                return stParentPath;

            return stPath;
        }
        #endregion
    }
}
