/*
 * Builds the data-contract objects an export serializes: library nodes with their parameters, and
 * descriptions of variables, attributes and code objects such as actions, transitions, GVLs,
 * methods, properties and interfaces. LibrariesExporter walks the library manager's libraries in
 * two passes, merges each item into a LibraryNode keyed by its name, and fills a map from
 * lowercased display name to namespace along the way. The DataMember names and orders fix the
 * output member names, and ShouldSerialize predicates typically skip null, empty or false values.
 * In the description hierarchy these predicates forward to virtual SS properties, so a subclass
 * changes one decision by overriding a single property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.DocExport
{
  /// <summary>
  /// One library entry, filled and refilled by LibrariesExporter.ProcessLibraryItem; flags read
  /// from item interfaces keep their default false when the item does not implement the interface
  /// that carries them.
  /// </summary>
  [DataContract]
  internal class LibraryNode
  {
    [DataMember(Name = "Name", Order = 0)]
    public string Name { get; set; }
    [DataMember(Name = "Version", Order = 1)]
    public string Version { get; set; }
    [DataMember(Name = "Company", Order = 2)]
    public string Company { get; set; }
    [DataMember(Name = "Namespace", Order = 3)]
    public string Namespace { get; set; }
    [DataMember(Name = "Placeholder", Order = 4)]
    public string Placeholder { get; set; }
    [DataMember(Name = "HideWhenReferencedAsDependency", Order = 5)]
    public bool HideWhenReferencedAsDependency { get; set; }
    [DataMember(Name = "PublishSymbolsInContainer", Order = 6)]
    public bool PublishSymbolsInContainer { get; set; }
    [DataMember(Name = "SystemLibrary", Order = 7)]
    public bool SystemLibrary { get; set; }
    [DataMember(Name = "LinkAllContent", Order = 8)]
    public bool LinkAllContent { get; set; }
    [DataMember(Name = "QualifiedOnly", Order = 9)]
    public bool QualifiedOnly { get; set; }
    [DataMember(Name = "Optional", Order = 10)]
    public bool Optional { get; set; }
    [DataMember(Name = "DefaultResolution", Order = 11)]
    public string DefaultResolution { get; set; }
    [DataMember(Name = "ResolverGuid", Order = 12)]
    public string ResolverGuid { get; set; }
    [DataMember(Name = "Parameters", Order = 13)]
    public Dictionary<string, LibraryParameter> Parameters { get; set; }
    [DataMember(Name = "TopLevelNode", Order = 14)]
    public bool TopLevelNode { get; set; }

    /// <summary>
    /// Each predicate below mirrors one member: strings are written only when non-empty and the
    /// listed flags only when true; SystemLibrary, QualifiedOnly, Optional and TopLevelNode have no
    /// predicate here.
    /// </summary>
    public bool ShouldSerializeName() { return !String.IsNullOrEmpty(Name); }
    public bool ShouldSerializeVersion() { return !String.IsNullOrEmpty(Version); }
    public bool ShouldSerializeCompany() { return !String.IsNullOrEmpty(Company); }
    public bool ShouldSerializeNamespace() { return !String.IsNullOrEmpty(Namespace); }
    public bool ShouldSerializePlaceholder() { return !String.IsNullOrEmpty(Placeholder); }
    public bool ShouldSerializeHideWhenReferencedAsDependency() { return this.HideWhenReferencedAsDependency; }
    public bool ShouldSerializePublishSymbolsInContainer() { return this.PublishSymbolsInContainer; }
    public bool ShouldSerializeLinkAllContent() { return this.LinkAllContent; }
    public bool ShouldSerializeDefaultResolution() { return !String.IsNullOrEmpty(DefaultResolution); }
    /// <summary>
    /// Parses ResolverGuid, so it must hold GUID text, since new Guid throws on null or malformed
    /// input. AssignProperies always sets it, using the empty GUID when no resolver applies, which
    /// makes this return false.
    /// </summary>
    public bool ShouldSerializeResolverGuid() { return new System.Guid(ResolverGuid) != System.Guid.Empty; }
    public bool ShouldSerializeParameters() { return this.Parameters != null && this.Parameters.Count > 0; }
  }

  /// <summary>
  /// One parameter value of a library, stored under its name in LibraryNode.Parameters; the name is
  /// kept on the object but its predicate always returns false, so only Value is meant for output.
  /// </summary>
  [DataContract]
  internal class LibraryParameter
  {
    readonly bool _shouldSerializeName;

    [DataMember(Name = "Name", Order = 0)]
    public string Name { get; set; }
    [DataMember(Name = "Value", Order = 0)]
    public string Value { get; set; }

    public LibraryParameter(string stName, string stValue)
    {
      this.Name = stName;
      this.Value = stValue;
      _shouldSerializeName = false;
    }

    public bool ShouldSerializeName() { return _shouldSerializeName; }
  }

  /// <summary>
  /// Collects LibraryNode entries from a library manager object. Call Export to fill Libraries and
  /// Namespaces; both properties return the live dictionaries, so changes made by a caller reach
  /// the exporter's own state.
  /// </summary>
  internal class LibrariesExporter
  {
    readonly ILibManObject _libManObject;
    /// <summary>
    /// Library nodes keyed by GetLibNodeName; repeated items with the same key update one shared
    /// node.
    /// </summary>
    readonly Dictionary<string, LibraryNode> _libraries;
    /// <summary>
    /// Lowercased display name of a found library mapped to the namespace of the item that
    /// referenced it; later items overwrite earlier entries.
    /// </summary>
    readonly Dictionary<string, string> _namespaces;
    /// <summary>
    /// Resolver GUID that AssignProperies reports as the empty GUID, so it is left out of the
    /// output just like no resolver at all.
    /// </summary>
    static readonly System.Guid GUID_PLACEHOLDERRESOLUTION = new System.Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

    internal LibrariesExporter(ILibManObject libManObject)
    {
      _libManObject = libManObject;
      _libraries = new Dictionary<string, LibraryNode>();
      _namespaces = new Dictionary<string, string>();
    }

    /// <summary>
    /// Key for _libraries: the trimmed name, or for placeholder items the name with every leading
    /// '#' removed and no whitespace trimming, so both "#Foo" and "##Foo" become "Foo".
    /// </summary>
    static string GetLibNodeName(ILibManItem lmi)
    {
      string stLibrary = lmi.Name.Trim();
      if (lmi is IPlaceholderLibManItem)
        stLibrary = lmi.Name.TrimStart('#');
      return stLibrary;
    }

    /// <summary>
    /// Merges one library item into its node. Placeholders record their own key as Placeholder and
    /// look up their default resolution; other items split the display name into name, version and
    /// company and look up the library by the node key. The lookup result decides the
    /// qualified-only flag and the namespace entry, then AssignProperies copies the item's
    /// interface-carried data.
    /// </summary>
    internal void ProcessLibraryItem(ILibManItem lmi, bool bTopLevel)
    {
      string stLibrary = GetLibNodeName(lmi);
      // A missing key first creates and registers an empty node, so each processed item ends up in
      // exactly one node under its key.
      if (!_libraries.TryGetValue(stLibrary, out LibraryNode libNode))
      {
        libNode = new LibraryNode();
        AddLibrary(stLibrary, libNode);
      }

      // Overwritten on every call, so the last item processed for a key decides the namespace.
      libNode.Namespace = lmi.Namespace;

      IManagedLibraryRepository repTmp = null;
      IManagedLibrary managedLibrary = null;
      IManagedLibrary managedLibraryPlaceholder = null;
      if (lmi is IPlaceholderLibManItem libManItemPlaceholder)
      {
        libNode.Placeholder = stLibrary;
        if (!string.IsNullOrWhiteSpace(libManItemPlaceholder.DefaultResolution))
          managedLibrary = APEnvironment.ManagedLibraryMgr.FindLibrary(libManItemPlaceholder.DefaultResolution, out repTmp);

        // The effective resolution only chooses the key for _namespaces; the project-info check
        // below uses the default resolution found above.
        managedLibraryPlaceholder = libManItemPlaceholder.EffectiveResolution;
      }
      else
      {
        // The display name is split into its parts, while the repository lookup uses the whole
        // node key.
        APEnvironment.LibraryLoader.ParseDisplayName(lmi.Name, out string stName, out string stVersion, out string stCompany);
        libNode.Name = stName;
        libNode.Version = stVersion;
        libNode.Company = stCompany;

        managedLibrary = APEnvironment.ManagedLibraryMgr.FindLibrary(stLibrary, out repTmp);
      }

      bool bQualifiedAccessOnlyIntern = false;
      // Both the library and its repository must be found; otherwise the qualified-only flag stays
      // false and no namespace entry is written, even when a placeholder has an effective
      // resolution.
      if (managedLibrary != null && repTmp != null)
      {
        IProjectInfoObject pInfo = managedLibrary.ProjectInfo;
        if (pInfo.ContainsValue("LanguageModelAttribute"))
        {
          string stLanguageModelAttribute = pInfo.GetValue("LanguageModelAttribute") as string;
          if (!string.IsNullOrEmpty(stLanguageModelAttribute))
            bQualifiedAccessOnlyIntern = stLanguageModelAttribute == "qualified-access-only";
        }

        // Keys are lowercased with the invariant culture, so display names that differ only in
        // case share one entry.
        if (managedLibraryPlaceholder != null)
          _namespaces[managedLibraryPlaceholder.DisplayName.ToLowerInvariant()] = lmi.Namespace;
        else
          _namespaces[managedLibrary.DisplayName.ToLowerInvariant()] = lmi.Namespace;
      }

      AssignProperies(lmi, libNode, bQualifiedAccessOnlyIntern);

      // Only ever set to true, so a node marked in the second Export pass, or by any earlier call,
      // stays marked.
      if (bTopLevel)
        libNode.TopLevelNode = true;
    }

    /// <summary>
    /// Runs the action with the item cast to T only when the item implements T; otherwise does
    /// nothing.
    /// </summary>
    private static void AssignProperty<T>(ILibManItem libManItem, Action<T> action)
      where T : ILibManItem
    {
      if (libManItem is T)
      {
        T value = (T)libManItem;
        action.Invoke(value);
      }
    }

    /// <summary>
    /// Same as AssignProperty but for the extended attribute interfaces, and returns whether the
    /// action ran so the calls can be chained.
    /// </summary>
    private static bool AssignPropertyFromAttributes<T>(ILibManItem libManItem, Action<T> action)
      where T : IExtendedLibManItemAttributes
    {
      if (libManItem is T)
      {
        T value = (T)libManItem;
        action.Invoke(value);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Copies interface-carried flags, resolution data and parameters onto the node. The attribute
    /// flags form a chain: each deeper interface is read only when every earlier one matched, so an
    /// item lacking IExtendedLibManItemAttributes2 leaves SystemLibrary, LinkAllContent,
    /// QualifiedOnly and Optional untouched.
    /// </summary>
    internal static void AssignProperies(ILibManItem lmi, LibraryNode libNode, bool bQualifiedAccessOnlyIntern)
    {
      // IExtendedLibManItemAttributes
      if (AssignPropertyFromAttributes<IExtendedLibManItemAttributes>(lmi, (x) =>
          {
            libNode.HideWhenReferencedAsDependency = x.HideWhenReferencedAsDependency;
          }))
      {
        if (AssignPropertyFromAttributes<IExtendedLibManItemAttributes>(lmi, (x) =>
            {
              libNode.PublishSymbolsInContainer = x.PublishSymbolsInContainer;
            })
            )
        {
          if (AssignPropertyFromAttributes<IExtendedLibManItemAttributes2>(lmi, (x) =>
                {
                  libNode.SystemLibrary = x.SystemLibrary;
                }
            ))
          {
            // IExtendedLibManItemAttributes3
            if (AssignPropertyFromAttributes<IExtendedLibManItemAttributes3>(lmi, (x) =>
                {
                  libNode.LinkAllContent = x.LinkAllContent;
                }))
            {
              // IExtendedLibManItemAttributes4
              if (AssignPropertyFromAttributes<IExtendedLibManItemAttributes4>(lmi, (x) =>
                  {
                    // The project-info flag reaches the node only through this branch; an item
                    // without the fourth attribute interface keeps QualifiedOnly unchanged
                    // whatever that flag says.
                    libNode.QualifiedOnly = x.QualifiedOnly || bQualifiedAccessOnlyIntern;
                  }
                  ))
              {
                // IExtendedLibManItemAttributes5
                AssignPropertyFromAttributes<IExtendedLibManItemAttributes5>(lmi, (x) =>
                {
                  libNode.Optional = x.Optional;
                });
              }
            }
          }
        }
      }

      // IPlaceholderLibManItem
      AssignProperty<IPlaceholderLibManItem>(lmi, (x) =>
      {
        libNode.DefaultResolution = x.DefaultResolution;
      });

      // Reset before the optional override, so a node reused for an item without
      // IPlaceholderLibManItem2 does not keep an older resolver.
      libNode.ResolverGuid = System.Guid.Empty.ToString();

      // IPlaceholderLibManItem2
      AssignProperty<IPlaceholderLibManItem2>(lmi, (x =>
      {
        // The placeholder-resolution constant maps to the empty GUID, which
        // ShouldSerializeResolverGuid then omits; any other GUID is stored as its string form.
        libNode.ResolverGuid = x.ResolverGuid == GUID_PLACEHOLDERRESOLUTION ? System.Guid.Empty.ToString() : x.ResolverGuid.ToString();
      }));

      // Parameters are replaced only when the item has at least one; otherwise whatever the node
      // already holds is kept.
      if (lmi is ILibManItem3 lmi3 && lmi3.GetParameterValues() != null && lmi3.GetParameterValues().Count > 0)
      {
        libNode.Parameters = new Dictionary<string, LibraryParameter>();
        foreach (KeyValuePair<string, IExpression> kvp in lmi3.GetParameterValues())
        {
          // A null expression becomes an empty string rather than null, so each stored parameter
          // has text.
          LibraryParameter parameter = new LibraryParameter(kvp.Key, kvp.Value != null ? kvp.Value.ToString() : string.Empty);
          libNode.Parameters.Add(kvp.Key, parameter);
        }
      }
    }

    /// <summary>
    /// Two passes: items from GetAllLibraries(true) are processed as non-top-level, then items from
    /// GetAllLibraries(false) as top-level, so for a key seen in both, the second pass wins for
    /// every overwritten property.
    /// </summary>
    internal void Export()
    {
      foreach (ILibManItem lmi in _libManObject.GetAllLibraries(true))
        this.ProcessLibraryItem(lmi, false);

      foreach (ILibManItem lmi in _libManObject.GetAllLibraries(false))
        this.ProcessLibraryItem(lmi, true);
    }

    public Dictionary<string, LibraryNode> Libraries => _libraries;

    void AddLibrary(string stLibrary, LibraryNode libNode)
    {
      _libraries[stLibrary] = libNode;
    }

    public Dictionary<string, string> Namespaces => _namespaces;
  }

  /// <summary>
  /// Base of all described entries. Each ShouldSerialize method forwards to a virtual SS property,
  /// so a subclass changes one member's output rule by overriding that property alone; by default
  /// Name is always written and the others only when non-null and non-empty.
  /// </summary>
  [DataContract]
  internal abstract class AbstractDescription
  {
    [DataMember(Name = "Name", Order = 0)]
    public string Name { get; set; }
    [DataMember(Name = "Type", Order = 1)]
    public ITypeNode Type { get; set; }
    [DataMember(Name = "Doc", Order = 2)]
    public string Doc { get; set; }
    [DataMember(Name = "Comment", Order = 3)]
    public string Comment { get; set; }
    [DataMember(Name = "Attributes", Order = 4)]
    public IDictionary<string, Attribute> Attributes { get; set; }

    public AbstractDescription(string name, ITypeNode type, string doc, string comment, IDictionary<string, Attribute> attributes)
    {
      Name = name;
      Type = type;
      Doc = doc;
      Comment = comment;
      Attributes = attributes;
    }

    public virtual bool SSName { get { return true; } }
    public virtual bool SSType { get { return (Type != null); } }
    public virtual bool SSDoc { get { return (!string.IsNullOrEmpty(Doc)); } }
    public virtual bool SSComment { get { return (!string.IsNullOrEmpty(Comment)); } }
    public virtual bool SSAttributes { get { return (Attributes != null && Attributes.Count > 0); } }

    public bool ShouldSerializeName() { return (this.SSName); }
    public bool ShouldSerializeType() { return (this.SSType); }
    public bool ShouldSerializeDoc() { return (this.SSDoc); }
    public bool ShouldSerializeComment() { return (this.SSComment); }
    public bool ShouldSerializeAttributes() { return (this.SSAttributes); }
  }

  /// <summary>
  /// Describes one variable; the initial value and address are kept as their string form and stay
  /// null when absent, so their predicates drop them.
  /// </summary>
  [DataContract]
  internal class Variable : AbstractDescription
  {
    [DataMember(Name = "Initial", Order = 5)]
    public string Initial { get; set; }
    [DataMember(Name = "Address", Order = 6)]
    public string Address { get; set; }
    [DataMember(Name = "Scope", Order = 7)]
    public IList<string> Scope { get; set; }
    [DataMember(Name = "InheritedFrom", Order = 8)]
    public string InheritedFrom { get; set; }
    [DataMember(Name = "Namespace", Order = 9)]
    public string Namespace { get; set; }

    public Variable(string stName, ITypeNode type, string stDoc, string stComment, IDictionary<string, Attribute> attributes,
      IExpression exprInitial, IDirectVariable address, List<string> scope, string stInheritedFrom, string stNamespace)
      : base(stName, type, stDoc, stComment, attributes)
    {
      if (exprInitial != null)
        this.Initial = exprInitial.ToString();

      if (address != null)
        this.Address = address.ToString();

      this.Scope = scope;
      this.InheritedFrom = stInheritedFrom;
      this.Namespace = stNamespace;
    }

    /// <summary>
    /// Shorter form without attributes, initial value, address, scope, origin or namespace; all of
    /// those stay null and are omitted.
    /// </summary>
    public Variable(string name, ITypeNode type, string documentation, string comment)
      : base(name, type, documentation, comment, null)
    {
    }

    public bool ShouldSerializeInitial() { return !string.IsNullOrEmpty(Initial); }
    public bool ShouldSerializeAddress() { return !string.IsNullOrEmpty(Address); }
    public bool ShouldSerializeScope() { return this.Scope != null && this.Scope.Count > 0; }
    public bool ShouldSerializeInheritedFrom() { return !string.IsNullOrEmpty(InheritedFrom); }
    public bool ShouldSerializeNamespace() { return !string.IsNullOrEmpty(Namespace); }
  }

  /// <summary>
  /// Its predicates never write Name, and write Value only when it is non-empty.
  /// </summary>
  [DataContract]
  internal class Attribute
  {
    [DataMember(Name = "Name", Order = 5)]
    public string Name { get; set; }
    [DataMember(Name = "Value", Order = 6)]
    public string Value { get; set; }

    public Attribute(string stName, string stValue)
    {
      this.Name = stName;
      this.Value = stValue;
    }

    public bool ShouldSerializeName() { return (false); }
    public bool ShouldSerializeValue() { return (!string.IsNullOrEmpty(Value)); }
  }

  /// <summary>
  /// Unlike Attribute, both name and value are always written, even when null or empty.
  /// </summary>
  [DataContract]
  internal class ObjectProperty
  {
    [DataMember(Name = "Name", Order = 5)]
    public string Name { get; set; }
    [DataMember(Name = "Value", Order = 6)]
    public string Value { get; set; }

    public ObjectProperty(string stName, string stValue)
    {
      this.Name = stName;
      this.Value = stValue;
    }

    public bool ShouldSerializeName() { return (true); }
    public bool ShouldSerializeValue() { return (true); }
  }

  /// <summary>
  /// Common shape for code objects; it passes a null Type to the base, so Type is omitted unless
  /// set later. The ObjectType string each subclass constructor supplies tells the kinds apart in
  /// output.
  /// </summary>
  [DataContract]
  internal abstract class AbstractIECObject : AbstractDescription
  {
    [DataMember(Name = "ObjectType", Order = 5)]
    public string ObjectType { get; set; }
    [DataMember(Name = "AccessModifiers", Order = 6)]
    public IList<string> AccessModifiers { get; set; }
    [DataMember(Name = "ReturnType", Order = 7)]
    public string ReturnType { get; set; }
    [DataMember(Name = "Extends", Order = 8)]
    public ITypeNode Extends { get; set; }
    [DataMember(Name = "Implements", Order = 9)]
    public IList<string> Implements { get; set; }
    [DataMember(Name = "Verbatim", Order = 10)]
    public string Verbatim { get; set; }
    [DataMember(Name = "Variables", Order = 11)]
    public IList<Variable> Variables { get; set; }
    [DataMember(Name = "STDeclaration", Order = 12)]
    public string STDeclaration { get; set; }
    [DataMember(Name = "STImplementation", Order = 13)]
    public string STImplementation { get; set; }
    [DataMember(Name = "ObjectProperties", Order = 14)]
    public IList<ObjectProperty> ObjectProperties { get; set; }

    public AbstractIECObject(string name, string doc, string comment, IDictionary<string, Attribute> attributes,
        string objectType, IList<string> accessModifiers, string returnType, ITypeNode extends, IList<string> implements,
        string verbatim, IList<Variable> variables,
        string sTDeclaration, string sTImplementation, IList<ObjectProperty> objectProperties)
      : base(name, null, doc, comment, attributes)
    {
      this.ObjectType = objectType;
      this.AccessModifiers = accessModifiers;
      this.ReturnType = returnType;
      this.Extends = extends;
      this.Implements = implements;
      this.Verbatim = verbatim;
      this.Variables = variables;
      this.STDeclaration = sTDeclaration;
      this.STImplementation = sTImplementation;
      this.ObjectProperties = objectProperties;
    }

    /// <summary>
    /// Same pattern as the base: collections must be non-null and non-empty, strings non-empty and
    /// type nodes non-null.
    /// </summary>
    public virtual bool SSObjectType { get { return (!string.IsNullOrEmpty(ObjectType)); } }
    public virtual bool SSReturnType { get { return (!string.IsNullOrEmpty(ReturnType)); } }
    public virtual bool SSAccessModifiers { get { return ((AccessModifiers != null) && (AccessModifiers.Count > 0)); } }
    public virtual bool SSVariables { get { return (Variables != null && Variables.Count > 0); } }
    public virtual bool SSSTDeclaration { get { return (!string.IsNullOrEmpty(STDeclaration)); } }
    public virtual bool SSSTImplementation { get { return (!string.IsNullOrEmpty(STImplementation)); } }
    public virtual bool SSExtends { get { return (Extends != null); } }
    public virtual bool SSImplements { get { return (Implements != null && Implements.Count > 0); } }
    public virtual bool SSVerbatim { get { return (!string.IsNullOrEmpty(Verbatim)); } }
    public virtual bool SSObjectProperties { get { return (ObjectProperties != null && ObjectProperties.Count > 0); } }
    public bool ShouldSerializeObjectType() { return (this.SSObjectType); }
    public bool ShouldSerializeReturnType() { return (this.SSReturnType); }
    public bool ShouldSerializeVariables() { return (this.SSVariables); }
    public bool ShouldSerializeAccessModifiers() { return (this.SSAccessModifiers); }
    public bool ShouldSerializeSTImplementation() { return (this.SSSTImplementation); }
    public bool ShouldSerializeSTDeclaration() { return (this.SSSTDeclaration); }
    public bool ShouldSerializeExtends() { return (this.SSExtends); }
    public bool ShouldSerializeImplements() { return (this.SSImplements); }
    public bool ShouldSerializeVerbatim() { return (this.SSVerbatim); }
    public bool ShouldSerializeObjectProperties() { return (this.SSObjectProperties); }
  }

  /// <summary>
  /// Only name, attributes, implementation text and object properties are filled; every other
  /// member is null and omitted.
  /// </summary>
  [DataContract]
  internal class Action : AbstractIECObject
  {
    public Action(string stName, IDictionary<string, Attribute> attributes,
      string stImplementation, IList<ObjectProperty> objectProperties)
      : base(stName, null, null, attributes, "Action", null, null, null, null, null, null, null, stImplementation, objectProperties)
    {
    }
  }

  /// <summary>
  /// Same shape as Action, with ObjectType "Transition".
  /// </summary>
  [DataContract]
  internal class Transition : AbstractIECObject
  {
    public Transition(string stName, IDictionary<string, Attribute> attributes, string stImplementation, IList<ObjectProperty> objectProperties)
      : base(stName, null, null, attributes, "Transition", null, null, null, null, null, null, null, stImplementation, objectProperties)
    {
    }
  }

  /// <summary>
  /// The bParameterList flag picks ObjectType "ParamList" instead of "GVL"; no return type, base
  /// type, interfaces or implementation are set.
  /// </summary>
  [DataContract]
  internal class GVLObjectNode : AbstractIECObject
  {
    [DataMember(Name = "Properties", Order = 14)]
    public Dictionary<string, Property> Properties { get; set; }

    public GVLObjectNode(string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes,
      IList<string> accessModifiers, string stVerbatim,
      string stSTDeclaration, IList<Variable> variables, Dictionary<string, Property> properties,
      bool bParameterList,
      IList<ObjectProperty> objectProperties)
      : base(stName, stDoc, stComment, attributes, bParameterList ? "ParamList" : "GVL", accessModifiers, null,
        null, null, stVerbatim, variables, stSTDeclaration, null, objectProperties)
    {
      this.Properties = properties;
    }

    public bool ShouldSerializeProperties() { return (this.Properties != null && this.Properties.Count > 0); }
  }

  /// <summary>
  /// Method entry with ObjectType "Method"; InheritedFrom is written only when non-empty.
  /// </summary>
  [DataContract]
  internal class Method : AbstractIECObject
  {
    readonly bool _bPOUMethod;

    internal const string TypeName = "Method";

    [DataMember(Name = "InheritedFrom", Order = 15)]
    public string InheritedFrom { get; set; }

    public Method(bool bPOUMethod, string stName, string stReturnType, string stDoc, string stComment, string stVerbatim, IDictionary<string, Attribute> attributes,
      string stInheritedFrom, IList<string> accessModifiers, IList<Variable> variables, string stSTDeclaration, string stSTImplementation, IList<ObjectProperty> objectProperties)
      : base(stName, stDoc, stComment, attributes, TypeName, accessModifiers, stReturnType, null, null, stVerbatim, variables, stSTDeclaration, stSTImplementation, objectProperties)
    {
      _bPOUMethod = bPOUMethod;
      InheritedFrom = stInheritedFrom;
    }

    public bool ShouldSerializeInheritedFrom() { return !string.IsNullOrEmpty(InheritedFrom); }
  }

  [DataContract]
  internal class PropertyAccessor : AbstractIECObject
  {
    readonly bool _bPOUPropertyAccessor;

    public PropertyAccessor(bool bPOUPropertyAccessor, string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes, string stVerbatim,
      IList<Variable> variables, string stSTDeclaration, string stSTImplementation, IList<ObjectProperty> objectProperties)
      : base(stName, stDoc, stComment, attributes, "Accessor", null, null, null, null, stVerbatim, variables, stSTDeclaration, stSTImplementation, objectProperties)
    {
      _bPOUPropertyAccessor = bPOUPropertyAccessor;
    }

    /// <summary>
    /// Implementation text is written only for accessors created with the POU flag set; other
    /// accessors omit it even when it is present.
    /// </summary>
    public override bool SSSTImplementation { get { return (_bPOUPropertyAccessor && !string.IsNullOrEmpty(STImplementation)); } }
  }

  /// <summary>
  /// Passes no variables and no implementation to the base; its accessors carry those, keyed in
  /// Accessors.
  /// </summary>
  [DataContract]
  internal class Property : AbstractIECObject
  {
    readonly bool _bPOUProperty;

    internal const string TypeName = "Property";

    [DataMember(Name = "Accessors", Order = 15)]
    public IDictionary<string, PropertyAccessor> Accessors { get; set; }
    [DataMember(Name = "InheritedFrom", Order = 16)]
    public string InheritedFrom { get; set; }

    public Property(bool bPOUProperty, string stName, string stReturnType, string stDoc, string stComment, IDictionary<string, Attribute> attributes, string stVerbatim,
      string stInheritedFrom, IList<string> accessModifiers, IDictionary<string, PropertyAccessor> accessors, string stSTDeclaration, IList<ObjectProperty> objectProperties)
      : base(stName, stDoc, stComment, attributes, TypeName, accessModifiers, stReturnType, null, null, stVerbatim, null, stSTDeclaration, null, objectProperties)
    {
      _bPOUProperty = bPOUProperty;
      InheritedFrom = stInheritedFrom;
      Accessors = accessors;
    }

    public bool ShouldSerializeAccessors() { return (Accessors != null && Accessors.Count > 0); }
    public bool ShouldSerializeInheritedFrom() { return !string.IsNullOrEmpty(InheritedFrom); }
  }

  /// <summary>
  /// ObjectType "Interface"; carries the base type and implemented names plus method and property
  /// maps, but no variables or implementation text.
  /// </summary>
  [DataContract]
  internal class InterfaceObjectNode : AbstractIECObject
  {
    [DataMember(Name = "Methods", Order = 15)]
    public IDictionary<string, Method> Methods { get; set; }
    [DataMember(Name = "Properties", Order = 16)]
    public IDictionary<string, Property> Properties { get; set; }

    public InterfaceObjectNode(string stName, IDictionary<string, Attribute> attributes,
     IList<string> accessModifiers,
     ITypeNode typeExtends, IList<string> implements,
     string stDoc, string stComment, string stVerbatim,
     IDictionary<string, Method> methods, IDictionary<string, Property> properties,
     string stSTDeclaration,
      IList<ObjectProperty> objectProperties)
     : base(stName, stDoc, stComment, attributes, "Interface",
            accessModifiers, null, typeExtends, implements, stVerbatim, null, stSTDeclaration, null, objectProperties)
    {
      this.Methods = methods;
      this.Properties = properties;
    }

    public bool ShouldSerializeMethods() { return (Methods != null && Methods.Count > 0); }
    public bool ShouldSerializeProperties() { return (Properties != null && Properties.Count > 0); }
  }
}
