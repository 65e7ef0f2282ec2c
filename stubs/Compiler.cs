// Stand-in for the host IDE: its compile of one object's declaration into a signature, with the
// signatures, variables and types that the DocExport plug-in reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;

namespace PELTELOR.ElreVia.LanguageModelManager
{
    /// <summary>
    /// A declaration that the compile cannot read; the message names the object, the line and
    /// what was found.
    /// </summary>
    public class CompileException : Exception
    {
        public CompileException(string stMessage)
            : base(stMessage)
        {
        }
    }

    /// <summary>
    /// Attributes by name (ignoring case), in the order they were first set.
    /// </summary>
    internal sealed class AttributeList
    {
        public const string Doc = "''DOCU__COMMENT";
        public const string Comment = "''NORMAL__COMMENT";

        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public string[] Names
        {
            get { return _entries.Select(e => e.Key).ToArray(); }
        }

        public void Set(string stName, string stValue)
        {
            int nIndex = _entries.FindIndex(e => string.Equals(e.Key, stName, StringComparison.OrdinalIgnoreCase));
            if (nIndex < 0)
                _entries.Add(new KeyValuePair<string, string>(stName, stValue));
            else
                _entries[nIndex] = new KeyValuePair<string, string>(stName, stValue);
        }

        /// <summary>
        /// Sets the attribute, or adds the value as a new line to the value that it has.
        /// </summary>
        public void Append(string stName, string stValue)
        {
            string stOld = Get(stName);
            Set(stName, stOld == null ? stValue : stOld + "\n" + stValue);
        }

        /// <summary>
        /// Takes the other's attributes; documentation and comments are added as new lines.
        /// </summary>
        public void Merge(AttributeList other)
        {
            foreach (KeyValuePair<string, string> entry in other._entries)
            {
                if (entry.Key == Doc || entry.Key == Comment)
                    Append(entry.Key, entry.Value);
                else
                    Set(entry.Key, entry.Value);
            }
        }

        public string Get(string stName)
        {
            int nIndex = _entries.FindIndex(e => string.Equals(e.Key, stName, StringComparison.OrdinalIgnoreCase));
            return nIndex < 0 ? null : _entries[nIndex].Value;
        }
    }

    /// <summary>
    /// The signature of a POU, method, property accessor, interface, data type or GVL.
    /// </summary>
    public class Signature : ISignature2
    {
        private readonly AttributeList _attributes = new AttributeList();

        public Operator POUType { get; set; }

        public string OrgName { get; set; }

        public Guid ObjectGuid { get; set; }

        public string LibraryPath { get; set; }

        public SignatureFlag Flags { get; set; }

        public List<Variable> Variables { get; } = new List<Variable>();

        public IExpression BaseExpression { get; set; }

        /// <summary>
        /// The interfaces after IMPLEMENTS; null without IMPLEMENTS.
        /// </summary>
        public IExpression[] InterfaceExpressions { get; set; }

        public string[] Attributes
        {
            get { return _attributes.Names; }
        }

        public IVariable[] All
        {
            get { return Variables.ToArray(); }
        }

        public IVariable this[string stName]
        {
            get { return Variables.Find(v => string.Equals(v.Name, stName, StringComparison.OrdinalIgnoreCase)); }
        }

        public void SetAttribute(string stName, string stValue)
        {
            _attributes.Set(stName, stValue);
        }

        public bool HasAttribute(string stAttribute)
        {
            return _attributes.Get(stAttribute) != null;
        }

        public string GetAttributeValue(string stAttribute)
        {
            return _attributes.Get(stAttribute);
        }

        public bool GetFlag(SignatureFlag flag)
        {
            return (Flags & flag) != 0;
        }

        public override string ToString()
        {
            return OrgName;
        }
    }

    /// <summary>
    /// A declared variable, a member of a structure or enumeration, or a return or property
    /// variable.
    /// </summary>
    public class Variable : _IVariable2
    {
        private readonly AttributeList _attributes = new AttributeList();
        private IType _originalType;

        /// <summary>
        /// The name as written; OrgName is the same text.
        /// </summary>
        public string Name { get; set; }

        public string OrgName
        {
            get { return Name; }
        }

        public IType Type { get; set; }

        /// <summary>
        /// The type as declared; Type unless set otherwise.
        /// </summary>
        public IType OriginalType
        {
            get { return _originalType ?? Type; }
            set { _originalType = value; }
        }

        public IExpression Initial { get; set; }

        public IDirectVariable Address { get; set; }

        /// <summary>
        /// The normal comment, without its comment marks; null without one.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// VarFlag bits.
        /// </summary>
        public ulong Flags { get; set; }

        public string[] Attributes
        {
            get { return _attributes.Names; }
        }

        public void SetAttribute(string stName, string stValue)
        {
            _attributes.Set(stName, stValue);
        }

        public bool HasAttribute(string stAttribute)
        {
            return _attributes.Get(stAttribute) != null;
        }

        public string GetAttributeValue(string stAttribute)
        {
            return _attributes.Get(stAttribute);
        }

        public bool GetFlag(VarFlag flag)
        {
            return (Flags & (ulong)flag) != 0;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An elementary type such as INT, or one without a class of its own (LTIME, ANY: Tc_other).
    /// </summary>
    public class ElementaryType : IType
    {
        public ElementaryType(string stName, TypeClass typeClass)
        {
            Name = stName;
            Class = typeClass;
        }

        public string Name { get; }

        public TypeClass Class { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// STRING or WSTRING with an optional length, written "(n)" or "[n]".
    /// </summary>
    public abstract class StringTypeBase : IType
    {
        private readonly string _stName;
        private readonly string _stBrackets;

        protected StringTypeBase(string stName, TypeClass typeClass, IExpression length, string stBrackets)
        {
            _stName = stName;
            Class = typeClass;
            LengthExpression = length;
            _stBrackets = stBrackets;
        }

        public TypeClass Class { get; }

        /// <summary>
        /// The length; null without one.
        /// </summary>
        public IExpression LengthExpression { get; }

        public override string ToString()
        {
            return LengthExpression == null ? _stName : _stName + _stBrackets[0] + LengthExpression + _stBrackets[1];
        }
    }

    public class StringType : StringTypeBase, IStringType
    {
        public StringType(string stName, IExpression length, string stBrackets)
            : base(stName, TypeClass.Tc_string, length, stBrackets)
        {
        }
    }

    public class WStringType : StringTypeBase, IWStringType
    {
        public WStringType(string stName, IExpression length, string stBrackets)
            : base(stName, TypeClass.Tc_wstring, length, stBrackets)
        {
        }
    }

    public class ArrayDimension : IArrayDimension
    {
        public ArrayDimension(IExpression lower, IExpression upper)
        {
            LowerBorder = lower;
            UpperBorder = upper;
        }

        public IExpression LowerBorder { get; }

        public IExpression UpperBorder { get; }

        public override string ToString()
        {
            return LowerBorder + ".." + UpperBorder;
        }
    }

    public class ArrayType : IArrayType
    {
        public ArrayType(IArrayDimension[] dimensions, IType baseType)
        {
            Dimensions = dimensions;
            Base = baseType;
        }

        public TypeClass Class
        {
            get { return TypeClass.Tc_array; }
        }

        public IArrayDimension[] Dimensions { get; }

        public IType Base { get; }

        public override string ToString()
        {
            return "ARRAY [" + string.Join(", ", Dimensions.Select(d => d.ToString())) + "] OF " + Base;
        }
    }

    /// <summary>
    /// An integer type limited to a range, such as INT(0..10).
    /// </summary>
    public class SubrangeType : ISubrangeType2
    {
        public SubrangeType(IType baseType, IExpression lower, IExpression upper)
        {
            BaseType = baseType;
            LowerBorder = lower;
            UpperBorder = upper;
        }

        public TypeClass Class
        {
            get { return TypeClass.Tc_subrange; }
        }

        public IType BaseType { get; }

        public IExpression LowerBorder { get; }

        public IExpression UpperBorder { get; }

        public override string ToString()
        {
            return BaseType + "(" + LowerBorder + ".." + UpperBorder + ")";
        }
    }

    public class PointerType : IPointerType
    {
        public PointerType(IType baseType)
        {
            Base = baseType;
        }

        public TypeClass Class
        {
            get { return TypeClass.Tc_pointer; }
        }

        public IType Base { get; }

        public override string ToString()
        {
            return "POINTER TO " + Base;
        }
    }

    public class ReferenceType : IReferenceType
    {
        public ReferenceType(IType baseType)
        {
            Base = baseType;
        }

        public TypeClass Class
        {
            get { return TypeClass.Tc_reference; }
        }

        public IType Base { get; }

        public override string ToString()
        {
            return "REFERENCE TO " + Base;
        }
    }

    /// <summary>
    /// A type declared by name, such as FB_Motor, Lib.T or __SYSTEM.T.
    /// </summary>
    public class UserdefType : IUserdefType2
    {
        public UserdefType(IExpression name)
        {
            NameExpression = name;
        }

        public TypeClass Class
        {
            get { return TypeClass.Tc_userdef; }
        }

        public IExpression NameExpression { get; }

        public override string ToString()
        {
            return NameExpression.ToString();
        }
    }

    /// <summary>
    /// The type of an enumeration's members; ToString gives the enumeration's name.
    /// </summary>
    public class EnumType : IEnumType2
    {
        public EnumType(string stName)
        {
            Name = stName;
        }

        public string Name { get; }

        public TypeClass Class
        {
            get { return TypeClass.Tc_enum; }
        }

        /// <summary>
        /// The type given after the members, INT when none is.
        /// </summary>
        public IType BaseType { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// What a declaration text belongs to, which decides what DeclarationReader expects in it.
    /// </summary>
    public enum DeclarationKind
    {
        Pou,
        Method,
        Property,
        Accessor,
        Interface,
        Dut,
        Gvl,
    }

    /// <summary>
    /// Reads the declaration of one object into its signature (see DESIGN.md, "Compile").
    /// </summary>
    public static class DeclarationReader
    {
        private static readonly Dictionary<string, TypeClass> s_elementaryTypes = new Dictionary<string, TypeClass>(StringComparer.OrdinalIgnoreCase)
        {
            { "BOOL", TypeClass.Tc_bool }, { "BYTE", TypeClass.Tc_byte }, { "WORD", TypeClass.Tc_word }, { "DWORD", TypeClass.Tc_dword },
            { "LWORD", TypeClass.Tc_lword }, { "SINT", TypeClass.Tc_sint }, { "INT", TypeClass.Tc_int }, { "DINT", TypeClass.Tc_dint },
            { "LINT", TypeClass.Tc_lint }, { "USINT", TypeClass.Tc_usint }, { "UINT", TypeClass.Tc_uint }, { "UDINT", TypeClass.Tc_udint },
            { "ULINT", TypeClass.Tc_ulint }, { "REAL", TypeClass.Tc_real }, { "LREAL", TypeClass.Tc_lreal }, { "TIME", TypeClass.Tc_time },
            { "DATE", TypeClass.Tc_date }, { "DT", TypeClass.Tc_datetime }, { "DATE_AND_TIME", TypeClass.Tc_datetime },
            { "TOD", TypeClass.Tc_tod }, { "TIME_OF_DAY", TypeClass.Tc_tod }, { "LTIME", TypeClass.Tc_other },
            { "LDATE", TypeClass.Tc_other }, { "LDT", TypeClass.Tc_other }, { "LTOD", TypeClass.Tc_other }, { "BIT", TypeClass.Tc_other },
            { "CHAR", TypeClass.Tc_other }, { "WCHAR", TypeClass.Tc_other }, { "ANY", TypeClass.Tc_other },
            { "ANY_INT", TypeClass.Tc_other }, { "ANY_NUM", TypeClass.Tc_other }, { "ANY_REAL", TypeClass.Tc_other },
            { "ANY_BIT", TypeClass.Tc_other }, { "ANY_STRING", TypeClass.Tc_other }, { "ANY_DATE", TypeClass.Tc_other },
            { "__XINT", TypeClass.Tc_other }, { "__UXINT", TypeClass.Tc_other }, { "__XWORD", TypeClass.Tc_other },
        };

        private static readonly Dictionary<Operator, VarFlag> s_blockFlags = new Dictionary<Operator, VarFlag>
        {
            { Operator.Var, VarFlag.Local }, { Operator.VarInput, VarFlag.Input }, { Operator.VarOutput, VarFlag.Output },
            { Operator.VarInOut, VarFlag.InOut }, { Operator.VarTemp, VarFlag.Temp }, { Operator.VarStat, VarFlag.Static },
            { Operator.VarGlobal, VarFlag.Global }, { Operator.VarExternal, VarFlag.External }, { Operator.VarAccess, VarFlag.Access },
            { Operator.VarConfig, VarFlag.Config }, { Operator.VarGeneric, VarFlag.Generic },
            { Operator.Constant, VarFlag.Constant }, { Operator.Retain, VarFlag.Retain }, { Operator.Persistent, VarFlag.Persistent },
        };

        private static readonly Dictionary<Operator, SignatureFlag> s_modifiers = new Dictionary<Operator, SignatureFlag>
        {
            { Operator.Final, SignatureFlag.Final }, { Operator.Abstract, SignatureFlag.Abstract }, { Operator.Public, SignatureFlag.None },
            { Operator.Internal, SignatureFlag.Internal }, { Operator.Protected, SignatureFlag.Protected }, { Operator.Private, SignatureFlag.Private },
        };

        private static readonly Regex s_attributePragma = new Regex(@"^\{\s*attribute\s+'([^']*)'\s*(?::=\s*'([^']*)'\s*)?\}$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Reads the declaration text of an object of the given kind; throws CompileException
        /// when the text does not fit.
        /// </summary>
        public static Signature Read(string stDeclaration, DeclarationKind kind, string stObjectName, Guid objectGuid, string stLibraryPath)
        {
            var signature = new Signature { OrgName = stObjectName, ObjectGuid = objectGuid, LibraryPath = stLibraryPath };
            new Reader(stDeclaration, stObjectName).Read(signature, kind);
            return signature;
        }

        /// <summary>
        /// The state of one read: the tokens, the position, and the attributes and comments seen
        /// since the last declaration (which the next header or declaration takes).
        /// </summary>
        private sealed class Reader
        {
            private readonly Scanner _scanner;
            private readonly List<IToken> _tokens = new List<IToken>();
            private readonly string _stObjectName;
            private AttributeList _pending = new AttributeList();
            private int _nPos;

            public Reader(string stText, string stObjectName)
            {
                _scanner = new Scanner(stText, true, true, true, true);
                _stObjectName = stObjectName;
                IToken token;
                while (_scanner.GetNext(out token) != TokenType.End)
                    _tokens.Add(token);
                _tokens.Add(token);
            }

            public void Read(Signature signature, DeclarationKind kind)
            {
                switch (kind)
                {
                    case DeclarationKind.Dut:
                        ReadDut(signature);
                        return;
                    case DeclarationKind.Gvl:
                        signature.POUType = Operator.NameGvl;
                        ReadBlocks(signature.Variables, signature);
                        return;
                    case DeclarationKind.Accessor:
                        signature.POUType = Operator.NameMethod;
                        signature.SetAttribute("property", string.Empty);
                        ReadBlocks(signature.Variables, null);
                        return;
                }
                IToken header = Next();
                Operator op = _scanner.GetOperator(header);
                bool bPou = op == Operator.FunctionBlock || op == Operator.Program || op == Operator.Function;
                if (header.Type != TokenType.Keyword || (kind == DeclarationKind.Pou ? !bPou : op != (kind == DeclarationKind.Method ? Operator.Method
                    : kind == DeclarationKind.Interface ? Operator.Interface : Operator.Property)))
                {
                    throw Error(header, kind == DeclarationKind.Pou ? "FUNCTION_BLOCK, PROGRAM or FUNCTION" : kind.ToString().ToUpperInvariant());
                }
                AttributeList attributes = TakePending();
                signature.POUType = op == Operator.FunctionBlock ? Operator.NameFb : op == Operator.Program ? Operator.NameProg
                    : op == Operator.Function ? Operator.NameFct : op == Operator.Interface ? Operator.NameItf : Operator.NameMethod;
                while (Peek().Type == TokenType.Keyword && s_modifiers.TryGetValue(_scanner.GetOperator(Peek()), out SignatureFlag flag))
                {
                    Next();
                    signature.Flags |= flag;
                }
                signature.OrgName = Text(ExpectName("a name"));
                if (TryNext(Operator.Extends))
                {
                    signature.BaseExpression = ParseName();
                    while (op == Operator.Interface && TryNext(Operator.Comma))
                        ParseName();
                }
                if (op != Operator.Interface && TryNext(Operator.Implements))
                {
                    var interfaces = new List<IExpression> { ParseName() };
                    while (TryNext(Operator.Comma))
                        interfaces.Add(ParseName());
                    signature.InterfaceExpressions = interfaces.ToArray();
                }
                IType returnType = null;
                if (op == Operator.Property)
                {
                    Expect(Operator.Colon, "':'");
                    returnType = ReadType();
                }
                else if ((op == Operator.Function || op == Operator.Method) && TryNext(Operator.Colon))
                {
                    returnType = ReadType();
                }
                TakeTrailing(attributes);
                Apply(attributes, signature.SetAttribute);
                if (op == Operator.Property)
                {
                    signature.SetAttribute("property", string.Empty);
                    var variable = new Variable { Name = signature.OrgName, Type = returnType, Comment = attributes.Get(AttributeList.Comment) };
                    Apply(attributes, variable.SetAttribute);
                    variable.SetAttribute("property", string.Empty);
                    signature.Variables.Add(variable);
                    ReadBlocks(new List<Variable>(), null);
                    return;
                }
                if (returnType != null)
                    signature.Variables.Add(new Variable { Name = signature.OrgName, Type = returnType });
                ReadBlocks(signature.Variables, null);
            }

            /// <summary>
            /// TYPE Name [EXTENDS Base] : STRUCT|UNION ... END_STRUCT|END_UNION, an enumeration
            /// or an alias, then END_TYPE.
            /// </summary>
            private void ReadDut(Signature signature)
            {
                Expect(Operator.Type, "TYPE");
                AttributeList attributes = TakePending();
                signature.OrgName = Text(ExpectName("a name"));
                signature.POUType = Operator.NameType;
                if (TryNext(Operator.Extends))
                    signature.BaseExpression = ParseName();
                Expect(Operator.Colon, "':'");
                TakeTrailing(attributes);
                if (TryNext(Operator.Struct) || TryNext(Operator.Union))
                {
                    bool bUnion = _scanner.GetOperator(_tokens[_nPos - 1]) == Operator.Union;
                    signature.Flags |= bUnion ? SignatureFlag.Is_Union : SignatureFlag.None;
                    TakeTrailing(attributes);
                    _pending = new AttributeList();
                    ReadDeclarations(signature.Variables, 0, bUnion ? Operator.EndUnion : Operator.EndStruct, bUnion ? "END_UNION" : "END_STRUCT");
                    Next();
                    TryNext(Operator.Semicolon);
                }
                else if (TryNext(Operator.Parenthesis))
                {
                    signature.POUType = Operator.NameEnum;
                    ReadEnumeration(signature);
                }
                else
                {
                    var alias = new Variable { Name = string.Empty, Type = ReadType() };
                    if (TryNext(Operator.Assign))
                        alias.Initial = ParseExpression();
                    TryNext(Operator.Semicolon);
                    signature.Variables.Add(alias);
                }
                TakeTrailing(attributes);
                Apply(attributes, signature.SetAttribute);
                Expect(Operator.EndType, "END_TYPE");
                TryNext(Operator.Semicolon);
                if (Peek().Type != TokenType.End)
                    throw Error(Peek(), "the end of the declaration");
            }

            /// <summary>
            /// The members after "(", each with its own attributes and comments, then ")" and the
            /// optional base type.
            /// </summary>
            private void ReadEnumeration(Signature signature)
            {
                var type = new EnumType(signature.OrgName);
                bool bMore = !IsNext(Operator.ParenthesisClose);
                while (bMore)
                {
                    SkipTrivia();
                    AttributeList attributes = TakePending();
                    var member = new Variable { Name = Text(ExpectName("an enumeration member")), Type = type };
                    if (TryNext(Operator.Assign))
                        member.Initial = ParseExpression();
                    bMore = TryNext(Operator.Comma);
                    attributes.Merge(TakePending());
                    TakeTrailing(attributes);
                    member.Comment = attributes.Get(AttributeList.Comment);
                    Apply(attributes, member.SetAttribute);
                    signature.Variables.Add(member);
                }
                Expect(Operator.ParenthesisClose, "',' or ')'");
                type.BaseType = IsNext(Operator.Semicolon) || IsNext(Operator.EndType) ? new ElementaryType("INT", TypeClass.Tc_int) : ReadType();
                TryNext(Operator.Semicolon);
            }

            /// <summary>
            /// Var blocks up to the end of the text. Attributes before a GVL's blocks go to its
            /// signature (given only for a GVL, which allows VAR_GLOBAL only).
            /// </summary>
            private void ReadBlocks(List<Variable> variables, Signature gvl)
            {
                while (Peek().Type != TokenType.End)
                {
                    IToken block = Next();
                    Operator op = _scanner.GetOperator(block);
                    if (block.Type != TokenType.Keyword || op < Operator.Var || (op > Operator.VarConfig && op != Operator.VarGeneric)
                        || (gvl != null && op != Operator.VarGlobal))
                        throw Error(block, gvl != null ? "VAR_GLOBAL" : "a VAR block");
                    AttributeList attributes = TakePending();
                    if (gvl != null)
                        Apply(attributes, gvl.SetAttribute);
                    ulong nFlags = (ulong)s_blockFlags[op];
                    while (IsNext(Operator.Constant) || IsNext(Operator.Retain) || IsNext(Operator.Persistent))
                        nFlags |= (ulong)s_blockFlags[_scanner.GetOperator(Next())];
                    TakeTrailing(null);
                    _pending = new AttributeList();
                    ReadDeclarations(variables, nFlags, Operator.EndVar, "END_VAR");
                    Next();
                    TakeTrailing(null);
                    _pending = new AttributeList();
                }
            }

            /// <summary>
            /// Declarations "a, b AT %IX0.0 : type := init; // comment" up to the end keyword,
            /// which is left to read.
            /// </summary>
            private void ReadDeclarations(List<Variable> variables, ulong nFlags, Operator end, string stEnd)
            {
                while (!IsNext(end))
                {
                    if (Peek().Type != TokenType.Identifier)
                        throw Error(Peek(), "a declaration or " + stEnd);
                    SkipTrivia();
                    AttributeList attributes = TakePending();
                    var names = new List<string> { Text(Next()) };
                    while (TryNext(Operator.Comma))
                        names.Add(Text(ExpectName("a name")));
                    DirectVariable address = null;
                    if (TryNext(Operator.At))
                    {
                        IToken token = Next();
                        if (token.Type != TokenType.Literal || !Text(token).StartsWith("%"))
                            throw Error(token, "a direct address");
                        address = new DirectVariable(Text(token));
                    }
                    Expect(Operator.Colon, "':'");
                    IType type = ReadType();
                    IExpression initial = TryNext(Operator.Assign) ? ParseExpression() : null;
                    Expect(Operator.Semicolon, "';'");
                    attributes.Merge(TakePending());
                    TakeTrailing(attributes);
                    foreach (string stName in names)
                    {
                        var variable = new Variable
                        {
                            Name = stName, Type = type, Initial = initial, Address = address, Flags = nFlags,
                            Comment = attributes.Get(AttributeList.Comment),
                        };
                        Apply(attributes, variable.SetAttribute);
                        variables.Add(variable);
                    }
                }
            }

            /// <summary>
            /// ARRAY [l..u, ...] OF t, POINTER TO t, REFERENCE TO t, STRING[(n)], WSTRING[(n)],
            /// an elementary type or its subrange, or a user type.
            /// </summary>
            private IType ReadType()
            {
                IToken first = Peek();
                if (TryNext(Operator.Array))
                {
                    Expect(Operator.Bracket, "'['");
                    var dimensions = new List<IArrayDimension>();
                    do
                    {
                        IExpression lower = ParseExpression();
                        Expect(Operator.Range, "'..'");
                        dimensions.Add(new ArrayDimension(lower, ParseExpression()));
                    }
                    while (TryNext(Operator.Comma));
                    Expect(Operator.BracketClose, "']'");
                    Expect(Operator.Of, "OF");
                    return new ArrayType(dimensions.ToArray(), ReadType());
                }
                if (TryNext(Operator.Pointer))
                {
                    Expect(Operator.To, "TO");
                    return new PointerType(ReadType());
                }
                if (TryNext(Operator.Reference))
                {
                    Expect(Operator.To, "TO");
                    return new ReferenceType(ReadType());
                }
                if (first.Type != TokenType.Identifier)
                    throw Error(first, "a type");
                string stName = Text(first);
                if (stName.Equals("STRING", StringComparison.OrdinalIgnoreCase) || stName.Equals("WSTRING", StringComparison.OrdinalIgnoreCase))
                {
                    Next();
                    IExpression length = null;
                    string stBrackets = IsNext(Operator.Bracket) ? "[]" : "()";
                    if (TryNext(Operator.Bracket) || TryNext(Operator.Parenthesis))
                    {
                        length = ParseExpression();
                        Expect(stBrackets == "[]" ? Operator.BracketClose : Operator.ParenthesisClose, "'" + stBrackets[1] + "'");
                    }
                    if (stName.Equals("WSTRING", StringComparison.OrdinalIgnoreCase))
                        return new WStringType(stName, length, stBrackets);
                    return new StringType(stName, length, stBrackets);
                }
                if (!s_elementaryTypes.TryGetValue(stName, out TypeClass typeClass))
                    return new UserdefType(ParseName());
                Next();
                var elementary = new ElementaryType(stName, typeClass);
                if (!IsNext(Operator.Parenthesis))
                    return elementary;
                if (typeClass < TypeClass.Tc_byte || typeClass > TypeClass.Tc_ulint)
                    throw Error(Peek(), "';'");
                Next();
                IExpression subrangeLower = ParseExpression();
                Expect(Operator.Range, "'..'");
                IExpression subrangeUpper = ParseExpression();
                Expect(Operator.ParenthesisClose, "')'");
                return new SubrangeType(elementary, subrangeLower, subrangeUpper);
            }

            private IExpression ParseExpression()
            {
                return Parse(parser => parser.ParseExpression());
            }

            private IExpression ParseName()
            {
                return Parse(parser => parser.ParseName());
            }

            private IExpression Parse(Func<Parser, IExpression> parse)
            {
                SkipTrivia();
                var parser = new Parser(_scanner, _tokens, _nPos);
                try
                {
                    IExpression expression = parse(parser);
                    _nPos = parser.Position;
                    return expression;
                }
                catch (CompileException ex)
                {
                    throw new CompileException("Declaration of '" + _stObjectName + "', " + ex.Message);
                }
            }

            private static bool IsTrivia(IToken token)
            {
                return token.Type >= TokenType.CommentPascal;
            }

            /// <summary>
            /// Moves over comments, pragmas and whitespace, keeping attributes, documentation and
            /// comments for the next header or declaration.
            /// </summary>
            private void SkipTrivia()
            {
                for (; IsTrivia(_tokens[_nPos]); _nPos++)
                {
                    IToken token = _tokens[_nPos];
                    if (token.Type == TokenType.Pragma)
                    {
                        Match match = s_attributePragma.Match(Text(token));
                        if (match.Success)
                            _pending.Set(match.Groups[1].Value, match.Groups[2].Value);
                    }
                    else if (token.Type == TokenType.CommentDoc)
                    {
                        string stLine = Text(token).Substring(3);
                        _pending.Append(AttributeList.Doc, stLine.StartsWith(" ") ? stLine.Substring(1) : stLine);
                    }
                    else if (token.Type == TokenType.CommentPascal)
                    {
                        _pending.Append(AttributeList.Comment, CommentText(token));
                    }
                }
            }

            /// <summary>
            /// Takes the comments that follow on the current line into the attributes (or drops
            /// them when null).
            /// </summary>
            private void TakeTrailing(AttributeList attributes)
            {
                for (int i = _nPos; _tokens[i].Type == TokenType.Whitespace || _tokens[i].Type == TokenType.CommentPascal; i++)
                {
                    if (_tokens[i].Type == TokenType.CommentPascal)
                    {
                        attributes?.Append(AttributeList.Comment, CommentText(_tokens[i]));
                        _nPos = i + 1;
                    }
                }
            }

            private AttributeList TakePending()
            {
                AttributeList pending = _pending;
                _pending = new AttributeList();
                return pending;
            }

            private static void Apply(AttributeList attributes, Action<string, string> setAttribute)
            {
                foreach (string stName in attributes.Names)
                    setAttribute(stName, attributes.Get(stName));
            }

            private string CommentText(IToken token)
            {
                string stText = Text(token);
                return (stText.StartsWith("//") ? stText.Substring(2)
                    : stText.Substring(2, Math.Max(0, stText.Length - (stText.EndsWith("*)") && stText.Length >= 4 ? 4 : 2)))).Trim();
            }

            private string Text(IToken token)
            {
                return _scanner.GetTokenText(token);
            }

            private IToken Peek()
            {
                int i = _nPos;
                while (IsTrivia(_tokens[i]))
                    i++;
                return _tokens[i];
            }

            private IToken Next()
            {
                SkipTrivia();
                IToken token = _tokens[_nPos];
                if (token.Type != TokenType.End)
                    _nPos++;
                return token;
            }

            private bool IsNext(Operator op)
            {
                IToken token = Peek();
                return token.Type == TokenType.Keyword && _scanner.GetOperator(token) == op;
            }

            private bool TryNext(Operator op)
            {
                if (!IsNext(op))
                    return false;
                Next();
                return true;
            }

            private void Expect(Operator op, string stWhat)
            {
                if (!TryNext(op))
                    throw Error(Peek(), stWhat);
            }

            private IToken ExpectName(string stWhat)
            {
                IToken token = Next();
                if (token.Type != TokenType.Identifier)
                    throw Error(token, stWhat);
                return token;
            }

            private CompileException Error(IToken found, string stExpected)
            {
                string stFound = found.Type == TokenType.End ? "the end of the text" : "'" + Text(found) + "'";
                return new CompileException("Declaration of '" + _stObjectName + "', line " + _scanner.GetLine(found.SourceOffset)
                    + ": expected " + stExpected + ", found " + stFound);
            }
        }
    }
}
