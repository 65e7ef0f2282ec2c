/*
 * Defines the data-contract model that a documentation export is serialized from: a tree of folder
 * and object nodes, IEC declarations (POUs, structs, enums, aliases and unions) and recursive type
 * descriptors. Tree nodes gather children through AddNode into one content list per node. Each
 * type descriptor can nest another through BaseType, so an array of pointers is an Array whose
 * BaseType is a Pointer whose BaseType is the element type. DataMember names and Order values fix
 * the emitted keys and their order. The ShouldSerialize methods follow the ShouldSerialize<member>
 * naming pattern that some serializers check, so empty or null members are left out of the output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PELTELOR.ElreVia.DocExport
{
    /// <summary>
    /// Shared base of the export tree; it holds the name, the optional documentation text and the
    /// child list that AddNode appends to.
    /// </summary>
    [DataContract]
    internal abstract class AbstractNode : INode
    {
        /// <summary>
        /// Backing store for Name; subclasses write it directly in their constructors, and their
        /// get-only overrides read it.
        /// </summary>
        protected string _stName;
        public virtual string Name
        {
            get
            {
                return _stName;
            }
            set
            {
                _stName = value;
            }
        }

        /// <summary>
        /// Appends in call order with no duplicate or null check, so the serialized Content keeps
        /// insertion order and repeats whatever is added twice.
        /// </summary>
        public void AddNode(INode node)
        {
            _list.Add(node);
        }

        [DataMember(Name="Doc",Order=1)]
        internal string Doc { get; set; }

        /// <summary>
        /// Null and empty documentation are both dropped, so an object without docs has no Doc key
        /// at all.
        /// </summary>
        public bool ShouldSerializeDoc()
        {
            return !String.IsNullOrEmpty(Doc);
        }

        /// <summary>
        /// The method name pairs with the field name _list, not with its serialized name Content; a
        /// childless node emits no Content entry.
        /// </summary>
        public bool ShouldSerialize_list()
        {
            return _list.Count > 0;
        }

        /// <summary>
        /// Created at construction, so AddNode and ShouldSerialize_list can use it without a null
        /// check.
        /// </summary>
        [DataMember(Name="Content",Order=2)]
        internal List<INode> _list = new List<INode>();
    }

    /// <summary>
    /// Tree node for a folder; its name is emitted under the key Folder, so the key itself marks
    /// the node kind.
    /// </summary>
    [DataContract]
    internal class FolderNode : AbstractNode
    {
        public FolderNode(string stName, string stDoc)
        {
            _stName = stName;
            Doc = stDoc;
        }

        /// <summary>
        /// Overrides only the getter, so the base setter still applies and assigning Name on a
        /// FolderNode still writes _stName.
        /// </summary>
        [DataMember(Name = "Folder", Order = 0)]
        public override string Name
        {
            get
            {
                return _stName;
            }
        }
    }
    /// <summary>
    /// Same shape as FolderNode, but the name goes under the key Object, which tells a leaf object
    /// apart from a folder.
    /// </summary>
    [DataContract]
    internal class ObjectNode : AbstractNode
    {
        public ObjectNode(string stName, string stDoc)
        {
            _stName = stName;
            Doc = stDoc;
        }

        [DataMember(Name="Object", Order=0)]
        public override string Name
        {
            get
            {
                return _stName;
            }
        }
    }

    /// <summary>
    /// Has no DataContract and no serialized name of its own; it serves as a container whose
    /// children are added through AddNode.
    /// </summary>
    internal class ProjectStructureNode : AbstractNode
    {
        public ProjectStructureNode()
        {
        }
    }

    /// <summary>
    /// Minimal contract for tree nodes, so AddNode can take folders, objects and other node kinds
    /// alike.
    /// </summary>
    public interface INode
    {
        void AddNode(INode node);
        string Name { get; set; }
    }

    /// <summary>
    /// Type descriptors chain through BaseType, e.g. a Pointer to INT holds a TypeSimple for INT as
    /// its BaseType.
    /// </summary>
    internal interface ITypeNode
    {
        string Class { get; set; }
        string Verbatim { get; set; }
        ITypeNode BaseType { get; set; }
    }

    /// <summary>
    /// POU declaration; its four member maps are keyed by name and are emitted after the fields the
    /// base class serializes.
    /// </summary>
    [DataContract]
    internal class POUNode : AbstractIECObject
    {
        [DataMember(Name = "Actions", Order = 15)]
        public Dictionary<string, Action> Actions { get; set; }
        [DataMember(Name = "Transitions", Order = 16)]
        public Dictionary<string, Transition> Transitions { get; set; }
        [DataMember(Name = "Methods", Order = 17)]
        public Dictionary<string, Method> Methods { get; set; }
        [DataMember(Name = "Properties", Order = 18)]
        public Dictionary<string, Property> Properties { get; set; }


        /// <summary>
        /// Every argument except the four maps is forwarded unchanged to the base constructor; the
        /// maps are stored as given, so a null map simply stays null.
        /// </summary>
        public POUNode(string stName, string stObjectType, string stReturnType, string stDoc, string stComment, IDictionary<string, Attribute> attributes, IList<string> accessModifiers, ITypeNode extends, IList<string> implements, string stVerbatim, IList<Variable> variables, string stSTDeclaration, string stImpl, Dictionary<string, Action> actions, Dictionary<string, Transition> transitions, Dictionary<string, Method> methods, Dictionary<string, Property> properties, IList<ObjectProperty> objectProperties)
            : base(stName, stDoc, stComment, attributes, stObjectType, accessModifiers, stReturnType, extends, implements, stVerbatim, variables, stSTDeclaration, stImpl, objectProperties)
        {
            Actions = actions;
            Transitions = transitions;
            Methods = methods;
            Properties = properties;
        }

        /// <summary>
        /// These four checks treat a null map and an empty map alike, so a POU without actions,
        /// transitions, methods or properties emits none of those keys.
        /// </summary>
        public bool ShouldSerializeActions()
        {
            return Actions != null && Actions.Count > 0;
        }
        public bool ShouldSerializeTransitions()
        {
            return Transitions != null && Transitions.Count > 0;
        }
        public bool ShouldSerializeMethods()
        {
            return Methods != null && Methods.Count > 0;
        }
        public bool ShouldSerializeProperties()
        {
            return Properties != null && Properties.Count > 0;
        }
    }

    [DataContract]
    internal abstract class AbstractDataTypeNode : AbstractIECObject
    {
        /// <summary>
        /// Data types have no return type, implemented interfaces, implementation or object
        /// properties, so those base arguments are fixed to null here.
        /// </summary>
        public AbstractDataTypeNode(string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes,
            string stObjectType, IList<string> accessModifiers, ITypeNode extends, string stVerbatim, string stSTDeclaration, IList<Variable> variables)
            : base(stName, stDoc, stComment, attributes, stObjectType, accessModifiers, null, extends, null, stVerbatim, variables, stSTDeclaration, null, null)
        {
        }
    }
    /// <summary>
    /// Passes the fixed object type Struct; the fields arrive through the variables list.
    /// </summary>
    [DataContract]
    internal class StructNode : AbstractDataTypeNode
    {
        public StructNode(string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes, IList<string> accessModifiers, ITypeNode extends, string stVerbatim, string stSTDeclaration, IList<Variable> variables)
            : base(stName, stDoc, stComment, attributes, "Struct", accessModifiers, extends, stVerbatim, stSTDeclaration, variables)
        {
        }
    }
    
    /// <summary>
    /// Enumeration type; its values live in Members rather than in the variables list, which is
    /// passed as null.
    /// </summary>
    [DataContract]
    internal class EnumNode : AbstractDataTypeNode
    {
        [DataMember(Name = "Members", Order = 14)]
        public IList<EnumMember> Members { get; set; }
        [DataMember(Name = "BaseType", Order = 15)]
        public ITypeNode BaseType { get; set; }

        public EnumNode(string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes, IList<string> accessModifiers, ITypeNode extends, ITypeNode baseType, string stVerbatim, string stSTDeclaration, List<EnumMember> members)
            : base(stName, stDoc, stComment, attributes, "Enum", accessModifiers, extends, stVerbatim, stSTDeclaration, null)
        {
            BaseType = baseType;
            Members = members;
        }
        /// <summary>
        /// Null and empty member lists are both left out.
        /// </summary>
        public bool ShouldSerializeMembers()
        {
            return Members != null && Members.Count > 0;
        }
        public bool ShouldSerializeBaseType()
        {
            return BaseType != null;
        }
    }
    /// <summary>
    /// Alias type whose aliased type ends up in Extends.
    /// </summary>
    [DataContract]
    internal class AliasNode : AbstractDataTypeNode
    {
        [DataMember(Name = "BaseType", Order = 15)]
        public ITypeNode BaseType { get; set; }
        public AliasNode(string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes, IList<string> accessModifiers, ITypeNode extends, ITypeNode baseType, string stVerbatim, string stSTDeclaration)
            : base(stName, stDoc, stComment, attributes, "Alias", accessModifiers, extends, stVerbatim, stSTDeclaration, null)
        {
            BaseType = baseType;
            // After construction Extends holds the aliased type, whatever extends was passed to
            // the base constructor.
            Extends = baseType;
        }
        /// <summary>
        /// Always false, so BaseType is never emitted and the aliased type appears only through
        /// Extends.
        /// </summary>
        public bool ShouldSerializeBaseType()
        {
            return false;
        }
    }
    /// <summary>
    /// Passes the fixed object type Union; its members come through the variables list, as with
    /// StructNode.
    /// </summary>
    [DataContract]
    internal class UnionNode : AbstractDataTypeNode
    {
        public UnionNode(string stName, string stDoc, string stComment, IDictionary<string, Attribute> attributes, IList<string> accessModifiers, ITypeNode extends, string stVerbatim, string stSTDeclaration, IList<Variable> variables)
            : base(stName, stDoc, stComment, attributes, "Union", accessModifiers, extends, stVerbatim, stSTDeclaration, variables)
        {
        }
    }
    
    /// <summary>
    /// Describes a file referenced by the project; Embedded records whether it is stored inside the
    /// project.
    /// </summary>
    [DataContract]
    internal class ExternalFile
    {
        [DataMember(Name = "Filename", Order = 0)]
        public string Filename { get; set; }
        [DataMember(Name = "Embedded", Order = 1)]
        public bool Embedded { get; set; }
        [DataMember(Name = "AbsolutePath", Order = 2)]
        public string AbsolutePath { get; set; }
        public ExternalFile(string stFileName, bool bEmbedded, string stAbsPath)
        {
            Filename = stFileName;
            Embedded = bEmbedded;
            AbsolutePath = stAbsPath;
        }

        /// <summary>
        /// Only null is dropped; an empty path is still written.
        /// </summary>
        public bool ShouldSerializeAbsolutePath()
        {
            return AbsolutePath != null;
        }
    }
    /// <summary>
    /// Common fields of every type descriptor; subclasses add their own members from Order 3 on,
    /// after Class, Verbatim and BaseType.
    /// </summary>
    [DataContract]
    internal abstract class AbstractTypeNode : ITypeNode
    {
        [DataMember(Name = "Class", Order = 0)]
        public string Class { get; set; }
        [DataMember(Name = "Verbatim", Order = 1)]
        public string Verbatim { get; set; }
        [DataMember(Name = "BaseType", Order = 2)]
        public ITypeNode BaseType { get; set; }
        public bool ShouldSerializeBaseType()
        {
            return BaseType != null;
        }
        public bool ShouldSerializeVerbatim()
        {
            return !String.IsNullOrEmpty(Verbatim);
        }
    }

    /// <summary>
    /// Plain named type; Verbatim is set to null, so only Class is emitted.
    /// </summary>
    [DataContract]
    internal class TypeSimple : AbstractTypeNode
    {
        public TypeSimple(string stClass)
        {
            Class = stClass;
            Verbatim = null;
        }
    }

    /// <summary>
    /// Namespace is left out when null or empty, the same rule ShouldSerializeVerbatim uses.
    /// </summary>
    [DataContract]
    internal class TypeSimpleWithNamespace : AbstractTypeNode
    {
        [DataMember(Name = "Namespace", Order = 3)]
        public String Namespace;

        public TypeSimpleWithNamespace(string stClass, string stNamespace, String stVerbatim)
        {
            Class = stClass;
            Verbatim = stVerbatim;
            Namespace = stNamespace;
        }

        public bool ShouldSerializeNamespace()
        {
            return !String.IsNullOrEmpty(Namespace);
        }
    }

    [DataContract]
    internal class TypeStringLength : AbstractTypeNode
    {
        [DataMember(Name = "Length", Order = 3)]
        public int Length;
        public TypeStringLength(bool bWide, int nLength, string stVerbatim)
        {
            // e.g. bWide true with nLength 80 gives Class WSTRING and Length 80; false gives
            // STRING.
            Class = bWide ? "WSTRING" : "STRING";
            Verbatim = stVerbatim;
            Length = nLength;
        }
    }
    /// <summary>
    /// Bounds are stored as given, with no check that Lower is at most Upper; BaseType names the
    /// integer type the range narrows.
    /// </summary>
    [DataContract]
    internal class TypeSubrangeSigned : AbstractTypeNode
    {
        [DataMember(Name = "Lower", Order = 3)]
        public int Lower;
        [DataMember(Name = "Upper", Order = 4)]
        public int Upper;
        public TypeSubrangeSigned(int lower, int upper, string stVerbatim, ITypeNode typeBase)
        {
            Class = "SubrangeSigned";
            Lower = lower;
            Upper = upper;
            Verbatim = stVerbatim;
            BaseType = typeBase;
        }
    }
    
    /// <summary>
    /// One array dimension, e.g. Dimension(1, 10) for an index range of 1 to 10.
    /// </summary>
    [DataContract]
    internal class Dimension
    {
        [DataMember(Name = "Lower", Order = 0)]
        public int Lower;
        [DataMember(Name = "Upper", Order = 1)]
        public int Upper;
        public Dimension(int lower, int upper)
        {
            Lower = lower;
            Upper = upper;
        }
    }

    /// <summary>
    /// Within this namespace the name Array refers to this class, not System.Array; the dimensions
    /// list is kept in the order supplied.
    /// </summary>
    [DataContract]
    internal class Array : AbstractTypeNode
    {
        [DataMember(Name = "Dimensions", Order = 3)]
        public List<Dimension> Dimensions { get; set; }
        public Array(ITypeNode baseType, string stVerbatim, List<Dimension>dimensions)
        {
            Class = "Array";
            Verbatim = stVerbatim;
            BaseType = baseType;
            Dimensions = dimensions;
        }
    }
    [DataContract]
    internal class Pointer : AbstractTypeNode
    {
        public Pointer(ITypeNode baseType, string stVerbatim)
        {
            Class = "Pointer";
            Verbatim = stVerbatim;
            BaseType = baseType;
        }
    }
    [DataContract]
    internal class Reference : AbstractTypeNode
    {
        public Reference(ITypeNode baseType, string stVerbatim)
        {
            Class = "Reference";
            Verbatim = stVerbatim;
            BaseType = baseType;
        }
    }
    /// <summary>
    /// Enum member; the name, documentation, comment and attributes go to the base constructor,
    /// with null for its second argument.
    /// </summary>
    [DataContract]
    internal class EnumMember : AbstractDescription
    {
        [DataMember(Name = "Value", Order = 5)]
        public string Value { get; set; }

        public EnumMember(string stName, string stValue, string stDoc, string stComment, IDictionary<string, Attribute> attributes)
            : base(stName, null, stDoc, stComment, attributes)
        {
            Value = stValue;
        }
        /// <summary>
        /// A member with no explicit value emits no Value key.
        /// </summary>
        public bool ShouldSerializeValue()
        {
            return !String.IsNullOrEmpty(Value);
        }
    }
}
