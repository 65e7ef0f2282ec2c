// Stand-in for the host IDE: the host's types that the DocExport plug-in uses, declared with the
// members that the plug-in calls. The classes that implement them are in the other files of stubs/.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.Core
{
    /// <summary>
    /// Ways in which a project is opened.
    /// </summary>
    public enum ProjectAttributes
    {
        Primary,
        ProvidesLanguageModel,
        ReadOnly,
    }

    public interface IProject
    {
        int Handle { get; }
        string Id { get; }
        string Path { get; }
        bool Primary { get; }
        bool HasAttribute(ProjectAttributes attribute);
        void Close();
    }

    public interface IProjects
    {
        IProject PrimaryProject { get; }
        IProject[] Projects { get; }
        IProject GetProjectByHandle(int nHandle);
        IProject OpenProject(string stPath, params ProjectAttributes[] attributes);
    }

    public interface IProjects4 : IProjects
    {
        /// <summary>
        /// As <see cref="IProjects.OpenProject(string, ProjectAttributes[])"/>; the stand-in takes the
        /// references as they are written, whatever bUpdateLibraries says.
        /// </summary>
        IProject OpenProject(string stPath, bool bUpdateLibraries, params ProjectAttributes[] attributes);
    }

    public interface IOEMCustomization
    {
        string ProductName { get; }
        bool HasValue(string stSection, string stKey);
        object GetValue(string stSection, string stKey);
        string GetStringValue(string stSection, string stKey);
        bool GetBoolValue(string stSection, string stKey);
    }

    public interface ICommandLineManager
    {
        bool HasSwitch(string stName);
        string GetOption(string stName);
    }

    public interface IEditor
    {
        void Save(bool bForce);
    }

    public interface IEditorManager
    {
        IEditor[] GetEditors();
    }

    public interface IProgressCallback
    {
        bool Abortable { get; set; }
        void NextTask(string stTask, int nTaskLength, string stDetail);
        void Finish();
    }

    public interface IEngine9
    {
        IOEMCustomization OEMCustomization { get; }
        IProjects Projects { get; }
        ICommandLineManager CommandLineManager { get; }
        ICommandManager CommandManager { get; }
        IEditorManager EditorManager { get; }
        /// <summary>
        /// The main window; null when the host runs without a window (--noUI).
        /// </summary>
        IWinFormWrapper Frame { get; }
        event Action UIReady;
        event Action ConsoleReady;
        void Shutdown();
        IProgressCallback StartLengthyOperation();
        object InvokeInPrimaryThread(Delegate method, object[] arguments, bool bAsync);
    }

    public enum PromptChoice
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
    }

    public enum PromptResult
    {
        OK,
        Cancel,
        Yes,
        No,
    }

    public interface IMessageServiceWithKeys
    {
        void Error(string stMessage, string stMessageKey, params object[] arguments);
        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] arguments);
    }

    /// <summary>
    /// A version value, as project information holds one.
    /// </summary>
    public interface IVersion
    {
    }

    public class ProjectConcurrentlyInUseException : Exception
    {
        public ProjectConcurrentlyInUseException(string stPath)
            : base("The project " + stPath + " is in use by another host.")
        {
        }
    }

    public class InvalidProjectHandleException : Exception
    {
        public InvalidProjectHandleException(int nHandle)
            : base("There is no open project with the handle " + nHandle + ".")
        {
        }
    }

    public class CancelledByUserException : Exception
    {
        public CancelledByUserException()
            : base("The operation has been cancelled by the user.")
        {
        }
    }

    /// <summary>
    /// Exports a project's documentation as one JSON document.
    /// </summary>
    public interface IJSONDocExport
    {
        string Export(int nProjectHandle, string stExternalsPath, Newtonsoft.Json.Formatting formatting);
    }

    /// <summary>
    /// Data that a plug-in adds to the document under a topic.
    /// </summary>
    public interface IDocumentationContribution
    {
        string Topic { get; }
        /// <summary>
        /// JSON object text that holds the data under a property named Topic.
        /// </summary>
        string Content { get; }
        /// <summary>
        /// Object GUIDs and the names they take in the project structure.
        /// </summary>
        IDictionary<Guid, string> ProjectRelationships { get; }
    }

    /// <summary>
    /// A plug-in that documents objects that the exporter does not know.
    /// </summary>
    public interface IDocumentationContributor
    {
        bool CanContributeForObject(int nProjectHandle, Guid objectGuid);
        IList<IDocumentationContribution> CollectContributions(int nProjectHandle, string stExternalsPath);
    }
}

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface ICommand
    {
        string[] BatchCommand { get; }
        void ExecuteBatch(string[] arguments);
    }

    public interface IStandardCommand : ICommand
    {
        string Name { get; }
        string ToolTipText { get; }
        bool Enabled { get; }
        bool IsVisible(bool bContextMenu);
        string[] CreateBatchArguments();
        void AddedToUI();
    }

    public interface ICommandManager
    {
        ICommand GetCommand(Guid commandGuid);
    }

    public class BatchTooManyArgumentsException : Exception
    {
        public BatchTooManyArgumentsException(string[] batchCommand, int nGiven, int nExpected)
            : base(string.Format("The command '{0}' takes {1} arguments, {2} were given.", string.Join(" ", batchCommand), nExpected, nGiven))
        {
        }
    }
}

namespace PELTELOR.ElreVia.Core.Components
{
    /// <summary>
    /// Marks a class as a component of the host; the host loads and registers it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string stGuid)
        {
            Guid = new Guid(stGuid);
        }

        public Guid Guid { get; }
    }

    /// <summary>
    /// Marks a component that the host creates once, at its start.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string stName)
        {
            Name = stName;
        }

        public string Name { get; }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }
}

namespace PELTELOR.ElreVia.Core.ComponentModel
{
    public interface IDependencyInjectable
    {
        void InjectionComplete();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectSingleInstanceAttribute : Attribute
    {
        public bool Shared { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectMultipleInstancesAttribute : Attribute
    {
        public bool Shared { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectFrameFormAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InjectActiveProfileAttribute : Attribute
    {
    }

    public interface ISharedSingleInstanceProvider<T>
    {
        T Value { get; }
    }

    public interface ISharedMultipleInstancesProvider<T>
    {
        IEnumerable<T> Value { get; }
    }

    public interface IWinFormWrapperProxy
    {
        IWinFormWrapper FrameForm { get; }
    }

    public interface IProfileInformation
    {
        string ProfileName { get; }
    }
}

namespace PELTELOR.ElreVia.Core.Views
{
    /// <summary>
    /// A window of the host, usable as the owner of a dialog.
    /// </summary>
    public interface IWinFormWrapper : IWin32Window
    {
    }
}

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AssociatedOnlineHelpTopicAttribute : Attribute
    {
        public AssociatedOnlineHelpTopicAttribute(string stTopic)
        {
            Topic = stTopic;
        }

        public string Topic { get; }
    }
}

namespace PELTELOR.ElreVia.Core.External
{
    /// <summary>
    /// The file that an external file object refers to, or holds embedded.
    /// </summary>
    public interface IFileReference
    {
        string RelativePath { get; }
        bool Embedded { get; }
        string GetAbsolutePath(bool bMustExist);
        byte[] GetPhysicalData();
    }
}

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IObject
    {
        IMetaObject MetaObject { get; }
    }

    public interface IMetaObjectStub
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Guid ParentObjectGuid { get; }
        string Name { get; }
        Type ObjectType { get; }
        Guid[] SubObjectGuids { get; }
    }

    public interface IMetaObject : IMetaObjectStub
    {
        IObject Object { get; }
        object GetProperty(Guid propertyGuid);
    }

    public interface IPSNode
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        Type ObjectType { get; }
        bool IsFolder { get; }
        IPSNode ParentNode { get; }
        string GetName(bool bWithExtension);
        IPSNode[] GetNodes();
        IObject GetObject(bool bToModify);
    }

    public interface IProjectStructure
    {
        int ProjectHandle { get; }
        IPSNode[] GetNodes();
        IPSNode[] GetAllNodes();
    }

    public class ObjectCancelEventArgs : EventArgs
    {
        public ObjectCancelEventArgs(int nProjectHandle, Guid objectGuid, int nIndex)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            Index = nIndex;
        }

        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public int Index { get; }
        /// <summary>
        /// Set by a listener that vetoes the operation.
        /// </summary>
        public Exception Exception { get; set; }
    }

    public interface IObjectManager11
    {
        Guid[] GetAllObjects(int nProjectHandle);
        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);
        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);
        bool ExistsObject(int nProjectHandle, Guid objectGuid);
        bool ExistsProject(int nProjectHandle);
        void FinishLoadProject(int nProjectHandle);
        IProjectStructure GetProjectStructure(int nProjectHandle);
        void RaiseObjectExporting(object sender, ObjectCancelEventArgs e);
    }

    /// <summary>
    /// An object that stands for one whose type is not available.
    /// </summary>
    public interface IEmptyObject : IObject
    {
        Guid OriginalObjectTypeGuid { get; }
    }

    public interface IHasDocumentation
    {
    }

    public interface IDocumentationProperty
    {
        string Documentation { get; }
    }

    public interface IBuildProperty
    {
        bool External { get; }
        bool EnableSystemCall { get; }
        string CompilerDefines { get; }
    }

    public interface IBuildProperty2 : IBuildProperty
    {
        bool LinkAlways { get; }
    }

    public interface IBuildProperty3 : IBuildProperty2
    {
        bool ExcludeFromBuildLocal { get; }
    }
}

namespace PELTELOR.ElreVia.TextDocument
{
    public interface ITextDocument
    {
        string Text { get; }
    }
}

namespace PELTELOR.ElreVia.VarDeclObject
{
    public interface IVarDeclObject : IObject
    {
    }

    public interface ITextVarDeclObject : IVarDeclObject
    {
        ITextDocument TextDocument { get; }
    }
}

namespace PELTELOR.ElreVia.ImplementationObject
{
    public interface IImplementationObject : IObject
    {
    }
}

namespace PELTELOR.ElreVia.STObject
{
    public interface ISTImplementationObject : IImplementationObject
    {
        ITextDocument TextDocument { get; }
    }
}

namespace PELTELOR.ElreVia.POUObject
{
    public interface IPOUObject : IObject
    {
        IVarDeclObject Interface { get; }
        IImplementationObject Implementation { get; }
    }
}

namespace PELTELOR.ElreVia.DUTObject
{
    public interface IDUTObject : IObject
    {
        IVarDeclObject Interface { get; }
    }
}

namespace PELTELOR.ElreVia.GVLObject
{
    public interface IGVLObject : IObject
    {
        IVarDeclObject Interface { get; }
    }
}

namespace PELTELOR.ElreVia.InterfaceObject
{
    public interface IInterfaceObject : IObject
    {
        IVarDeclObject Interface { get; }
    }
}

namespace PELTELOR.ElreVia.MethodObject
{
    public interface IPOUMethodObject : IObject
    {
        IVarDeclObject Interface { get; }
        IImplementationObject Implementation { get; }
    }

    public interface IInterfaceMethodObject : IObject
    {
        IVarDeclObject Interface { get; }
    }
}

namespace PELTELOR.ElreVia.PropertyObject
{
    public interface IPropertyObject : IObject
    {
        IVarDeclObject Interface { get; }
    }

    public interface IInterfacePropertyObject : IPropertyObject
    {
    }

    public interface IPropertyAccessorObject : IObject
    {
        IVarDeclObject Interface { get; }
        IImplementationObject Implementation { get; }
    }

    public interface IInterfacePropertyAccessorObject : IObject
    {
        IVarDeclObject Interface { get; }
    }
}

namespace PELTELOR.ElreVia.ActionObject
{
    public interface IActionObject : IObject
    {
        IImplementationObject Implementation { get; }
    }
}

namespace PELTELOR.ElreVia.TransitionObject
{
    public interface ITransitionObject : IObject
    {
        IImplementationObject Implementation { get; }
    }
}

namespace PELTELOR.ElreVia.ExternalFileObject
{
    public interface IExternalFileObject : IObject
    {
        IFileReference FileReference { get; }
    }
}

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceObject : IObject
    {
    }
}

namespace PELTELOR.ElreVia.PlcLogicObject
{
    public interface IPlcLogicObject : IObject
    {
    }
}

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationObject : IObject
    {
    }
}

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    public interface IProjectInfoObject : IObject
    {
        string[] Keys { get; }
        bool ContainsValue(string stKey);
        object GetValue(string stKey);
    }

    public interface ILibraryCategory
    {
        Guid Id { get; }
        string DefaultName { get; }
        Guid ParentCategoryId { get; }
    }
}

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibManItem
    {
        string Name { get; }
        string Namespace { get; }
    }

    public interface ILibManItem3 : ILibManItem
    {
        IDictionary<string, IExpression> GetParameterValues();
    }

    public interface IExtendedLibManItemAttributes
    {
        bool HideWhenReferencedAsDependency { get; }
        bool PublishSymbolsInContainer { get; }
    }

    public interface IExtendedLibManItemAttributes2 : IExtendedLibManItemAttributes
    {
        bool SystemLibrary { get; }
    }

    public interface IExtendedLibManItemAttributes3 : IExtendedLibManItemAttributes2
    {
        bool LinkAllContent { get; }
    }

    public interface IExtendedLibManItemAttributes4 : IExtendedLibManItemAttributes3
    {
        bool QualifiedOnly { get; }
    }

    public interface IExtendedLibManItemAttributes5 : IExtendedLibManItemAttributes4
    {
        bool Optional { get; }
    }

    public interface IPlaceholderLibManItem : ILibManItem
    {
        string DefaultResolution { get; }
        IManagedLibrary EffectiveResolution { get; }
    }

    public interface IPlaceholderLibManItem2 : IPlaceholderLibManItem
    {
        Guid ResolverGuid { get; }
    }

    public interface ILibManObject : IObject
    {
        /// <summary>
        /// The references of the project; with bRecursive also those of the referenced libraries.
        /// </summary>
        ILibManItem[] GetAllLibraries(bool bRecursive);
    }

    public interface IManagedLibrary
    {
        string DisplayName { get; }
        IProjectInfoObject ProjectInfo { get; }
    }

    public interface IManagedLibraryRepository
    {
        string RootFolder { get; }
    }

    public interface IManagedLibraryManager
    {
        IManagedLibrary FindLibrary(string stDisplayName, out IManagedLibraryRepository repository);
    }

    public interface ILibraryLoader3
    {
        void ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stCompany);
    }

    public interface ICompiledLibraryCreator
    {
        bool IsLibraryPath(string stPath);
    }

    /// <summary>
    /// Tells where the documentation generator is installed.
    /// </summary>
    public interface ILibDocProvider
    {
        string ExecutablePath { get; }
    }
}

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    [Flags]
    public enum VersionUpdateFlags
    {
        None = 0,
        SuppressInformation = 1,
    }

    public interface IVersionCompatibilityManager2
    {
        void SetVersionUpdateFlags(VersionUpdateFlags flags);
    }
}

namespace PELTELOR.ElreVia.Engine
{
    /// <summary>
    /// A command-line option that a component adds to the host: --CmdName=value.
    /// </summary>
    public interface ICommandLineOptionDescription
    {
        string CmdName { get; }
        void Check(string stValue);
    }
}

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>
    /// Keywords and operators of Structured Text, and the kinds of signatures and variables.
    /// The values that the plug-in compares by number are fixed.
    /// </summary>
    public enum Operator
    {
        None = 0,

        // Headers and their parts
        Function = 100,
        FunctionBlock,
        Program,
        Method,
        Property,
        Interface,
        Type,
        Struct,
        Union,
        Extends,
        Implements,
        EndFunction,
        EndFunctionBlock,
        EndProgram,
        EndMethod,
        EndProperty,
        EndInterface,
        EndType,
        EndStruct,
        EndUnion,
        Final,
        Abstract,
        Public,
        Internal,
        Protected,
        Private,

        // Declarations
        Var = 140,
        VarInput,
        VarOutput,
        VarInOut,
        VarTemp,
        VarStat,
        VarGlobal,
        VarExternal,
        VarAccess,
        VarConfig,
        EndVar,
        Constant,
        Retain,
        Persistent,
        At,
        Array,
        Of,
        Pointer,
        Reference,
        To,

        // Punctuation and operators
        Colon = 200,
        Semicolon,
        Assign,
        OutputAssign,
        Comma,
        Dot,
        Range,
        Parenthesis,
        ParenthesisClose,
        Bracket,
        BracketClose,
        Plus,
        Minus,
        Multiply,
        Divide,
        Equal,
        NotEqual,
        Less,
        LessEqual,
        Greater,
        GreaterEqual,
        Hash,
        Caret,
        Ampersand,

        /// <summary>
        /// VAR_GENERIC; the plug-in compares this value by number.
        /// </summary>
        VarGeneric = 0x118,

        // Kinds of signatures and variables
        NameProg = 300,
        NameFb,
        NameFct,
        NameMethod,
        NameItf,
        NameType,
        NameEnum,
        NameGvl,
        NameVar,
        NameArgIn,
        NameArgOut,
        NameArgInout,
    }

    public enum TokenType
    {
        End,
        Keyword,
        Identifier,
        Literal,
        CommentPascal,
        CommentDoc,
        Pragma,
        Whitespace,
        NewLine,
    }

    public interface IToken
    {
        TokenType Type { get; }
        int SourceOffset { get; }
    }

    public interface IScanner
    {
        TokenType GetNext(out IToken token);
        Operator GetOperator(IToken token);
        string GetTokenText(IToken token);
    }

    public interface IExpression
    {
    }

    /// <summary>
    /// A qualified access such as "Lib.FB".
    /// </summary>
    public interface ICompoAccessExpression : IExpression
    {
        IExpression Left { get; }
        IExpression Right { get; }
    }

    /// <summary>
    /// A name in the system scope, such as "__SYSTEM.X".
    /// </summary>
    public interface ISystemScopeExpression : IExpression
    {
        IExpression Base { get; }
    }

    /// <summary>
    /// A direct address such as "%IX0.0".
    /// </summary>
    public interface IDirectVariable
    {
    }

    public interface IParser
    {
    }

    public interface IParser2 : IParser
    {
        IExpression ParseExpression();
    }

    public enum TypeClass
    {
        Tc_bool,
        Tc_byte,
        Tc_word,
        Tc_dword,
        Tc_lword,
        Tc_sint,
        Tc_int,
        Tc_dint,
        Tc_lint,
        Tc_usint,
        Tc_uint,
        Tc_udint,
        Tc_ulint,
        Tc_real,
        Tc_lreal,
        Tc_time,
        Tc_date,
        Tc_datetime,
        Tc_tod,
        Tc_string,
        Tc_wstring,
        Tc_array,
        Tc_subrange,
        Tc_pointer,
        Tc_reference,
        Tc_userdef,
        Tc_enum,
        /// <summary>
        /// Elementary types that have no class of their own, such as LTIME or ANY.
        /// </summary>
        Tc_other,
    }

    public interface IType
    {
        TypeClass Class { get; }
    }

    public interface IStringType : IType
    {
        IExpression LengthExpression { get; }
    }

    public interface IWStringType : IType
    {
        IExpression LengthExpression { get; }
    }

    public interface IArrayDimension
    {
        IExpression LowerBorder { get; }
        IExpression UpperBorder { get; }
    }

    public interface IArrayType : IType
    {
        IArrayDimension[] Dimensions { get; }
        IType Base { get; }
    }

    public interface ISubrangeType : IType
    {
        IExpression LowerBorder { get; }
        IExpression UpperBorder { get; }
    }

    public interface ISubrangeType2 : ISubrangeType
    {
        IType BaseType { get; }
    }

    public interface IPointerType : IType
    {
        IType Base { get; }
    }

    public interface IReferenceType : IType
    {
        IType Base { get; }
    }

    public interface IUserdefType2 : IType
    {
        IExpression NameExpression { get; }
    }

    public interface IEnumType2 : IType
    {
        IType BaseType { get; }
    }

    [Flags]
    public enum VarFlag : long
    {
        None = 0,
        Input = 1L << 0,
        Output = 1L << 1,
        InOut = 1L << 2,
        Local = 1L << 3,
        Temp = 1L << 4,
        Static = 1L << 5,
        Global = 1L << 6,
        External = 1L << 7,
        Access = 1L << 8,
        Config = 1L << 9,
        Constant = 1L << 10,
        Retain = 1L << 11,
        Persistent = 1L << 12,
        RealPersistent = 1L << 13,
        /// <summary>
        /// VAR_GENERIC: the plug-in tests this bit by number.
        /// </summary>
        Generic = 0x20000000000L,
    }

    public interface IVariable
    {
        string Name { get; }
        string OrgName { get; }
        IType Type { get; }
        IType OriginalType { get; }
        IExpression Initial { get; }
        IDirectVariable Address { get; }
        string Comment { get; }
        string[] Attributes { get; }
        bool HasAttribute(string stAttribute);
        string GetAttributeValue(string stAttribute);
        bool GetFlag(VarFlag flag);
    }

    [Flags]
    public enum SignatureFlag
    {
        None = 0,
        Final = 1 << 0,
        Internal = 1 << 1,
        Protected = 1 << 2,
        Private = 1 << 3,
        Abstract = 1 << 4,
        Is_Union = 1 << 5,
    }

    public interface ISignature
    {
        Operator POUType { get; }
        string OrgName { get; }
        Guid ObjectGuid { get; }
        /// <summary>
        /// "" for a signature of the primary project, else the Id of the library it comes from.
        /// </summary>
        string LibraryPath { get; }
        string[] Attributes { get; }
        bool HasAttribute(string stAttribute);
        string GetAttributeValue(string stAttribute);
        bool GetFlag(SignatureFlag flag);
        IVariable[] All { get; }
        IVariable this[string stName] { get; }
    }

    public interface ISignature2 : ISignature
    {
        IExpression BaseExpression { get; }
        IExpression[] InterfaceExpressions { get; }
    }

    public interface IPrecompileScope
    {
    }

    public interface IPrecompileScope2 : IPrecompileScope
    {
        /// <summary>
        /// Finds a name in the scope's context, then in the libraries that it references.
        /// </summary>
        ISignature FindSignatureGlobal(IExpression name);
    }

    public interface IPreCompileContext
    {
        string LibraryPath { get; }
        ISignature GetSignature(string stName);
        ISignature GetSignature(Guid objectGuid);
        ISignature[] GetSubSignatures(Guid objectGuid);
    }

    public interface IPreCompileContext2 : IPreCompileContext
    {
        IPrecompileScope CreatePrecompileScope(Guid objectGuid);
    }

    public interface ILanguageModelManager17
    {
        IPreCompileContext[] PrecompileContexts { get; }
        IPreCompileContext[] LibraryContexts { get; }
        IPreCompileContext GetPrecompileContext(Guid applicationGuid);
        ISignature FindSignature(Guid objectGuid, out IPreCompileContext context);
        bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid);
        void ForceRebuildAll(Guid applicationGuid);
        bool Compile(Guid applicationGuid);
        IScanner CreateScanner(string stText, bool bComments, bool bWhitespace, bool bPragmas, bool bLineEnds);
        IParser CreateParser(IScanner scanner);
    }
}

namespace PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces
{
    public interface _IVariable2 : IVariable
    {
        ulong Flags { get; }
    }
}
