/*
 * Checks what one export of the DocLib library reports from its structured-text declarations. This
 * covers POU headers, bases and interfaces; variables with their scope, documentation, initial
 * values and types; methods, properties, actions and transitions; and data types, parameter lists
 * and interfaces. The library is exported once into a static document that every test reads, so no
 * test may change it. Two helpers pick a variable by name and flatten its scope list for
 * comparison.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// What the export reads from the ST declarations through the host's compile.
    /// </summary>
    public class CompileTests
    {
        /// <summary>
        /// The field is static, so the host starts and exports only once for the class. xUnit makes
        /// a new instance for each test, but the static field is initialized a single time.
        /// </summary>
        private static readonly JObject Doc = TestHost.Export(TestHost.Start("--noUI"), TestHost.Data("DocLib.library"));

        private static JToken Variable(JToken owner, string stName)
        {
            // First throws when no variable has the name, so a missing variable fails the test
            // with an exception rather than a null.
            return owner["Variables"].First(v => (string)v["Name"] == stName);
        }

        private static string Scope(JToken variable)
        {
            // Joins the scope entries in their order: ["constant", "generic"] gives
            // "constant,generic". A variable without Scope makes Select throw, so struct members
            // are checked for null directly instead.
            return string.Join(",", variable["Scope"].Select(s => (string)s));
        }

        [Fact]
        public void FunctionBlockGivesItsBaseInterfacesDocumentationAndVariables()
        {
            JToken motor = Doc["POUs"]["FB_Motor"];
            Assert.Equal("FunctionBlock", (string)motor["ObjectType"]);
            Assert.Equal("FUNCTION_BLOCK FB_Motor EXTENDS FB_Base IMPLEMENTS I_Drive", (string)motor["Verbatim"]);
            Assert.Equal("FB_Base", (string)motor["Extends"]["Class"]);
            Assert.Equal("I_Drive", (string)motor["Implements"][0]);
            Assert.Equal("A motor", (string)motor["Doc"]);
            Assert.NotNull(motor["Attributes"]["reflection"]);

            // nN is declared in FB_Base, so it appears among FB_Motor's variables with
            // InheritedFrom naming the base. Its scope lists both qualifiers.
            JToken generic = Variable(motor, "nN");
            Assert.Equal("FB_Base", (string)generic["InheritedFrom"]);
            Assert.Equal("constant,generic", Scope(generic));
            JToken enable = Variable(motor, "bEnable");
            // Doc and Comment are separate keys: one text is expected as documentation and the
            // other as the trailing comment.
            Assert.Equal("Enables the drive", (string)enable["Doc"]);
            Assert.Equal("switches it on", (string)enable["Comment"]);
            Assert.Equal("TRUE", (string)enable["Initial"]);
            Assert.Equal("input", Scope(enable));
            // Attributes are keyed by attribute name, each with its own Value.
            Assert.Equal("call", (string)Variable(motor, "nSpeed")["Attributes"]["monitoring"]["Value"]);
            Assert.Equal("%IX0.0", (string)Variable(motor, "xIn")["Address"]);
            Assert.Equal("output", Scope(Variable(motor, "sState")));
            Assert.Equal("inOut", Scope(Variable(motor, "aBuffer")));
            Assert.Equal("temp", Scope(Variable(motor, "rTemp")));
            Assert.Equal("static", Scope(Variable(motor, "nCount")));
        }

        [Fact]
        public void EachTypeFormBecomesItsTypeNode()
        {
            JToken motor = Doc["POUs"]["FB_Motor"];
            // A subrange type nests its base type as a node of its own and gives its bound as a
            // number.
            JToken subrange = Variable(motor, "nSpeed")["Type"];
            Assert.Equal("SubrangeSigned", (string)subrange["Class"]);
            Assert.Equal(100, (int)subrange["Upper"]);
            Assert.Equal("INT", (string)subrange["BaseType"]["Class"]);
            Assert.Equal(80, (int)Variable(motor, "sState")["Type"]["Length"]);
            Assert.Equal("WSTRING", (string)Variable(motor, "wsText")["Type"]["Class"]);
            JToken array = Variable(motor, "aBuffer")["Type"];
            // Array dimensions keep their declaration order: index 0 is 1..10 and index 1 is 0..2.
            // The element type is given as BaseType.
            Assert.Equal("ARRAY [1..10, 0..2] OF BYTE", (string)array["Verbatim"]);
            Assert.Equal(10, (int)array["Dimensions"][0]["Upper"]);
            Assert.Equal(2, (int)array["Dimensions"][1]["Upper"]);
            Assert.Equal("BYTE", (string)array["BaseType"]["Class"]);
            Assert.Equal("DWORD", (string)Variable(motor, "pData")["Type"]["BaseType"]["Class"]);
            Assert.Equal("Reference", (string)Variable(motor, "refPoint")["Type"]["Class"]);
            // A type from a namespace is split into two keys: Class holds the bare name and
            // Namespace holds the qualifier.
            JToken qualified = Variable(motor, "stUtil")["Type"];
            Assert.Equal("ST_Util", (string)qualified["Class"]);
            Assert.Equal("Util", (string)qualified["Namespace"]);
        }

        [Fact]
        public void MethodsPropertiesActionsAndTransitionsBelongToTheirPou()
        {
            JToken motor = Doc["POUs"]["FB_Motor"];
            JToken start = motor["Methods"]["M_Start"];
            Assert.Equal("Protected", (string)start["AccessModifiers"][0]);
            Assert.Equal("BOOL", (string)start["ReturnType"]);
            // A method's return value is listed as a variable named after the method, with scope
            // return.
            Assert.Equal("return", Scope(Variable(start, "M_Start")));
            // Initial values are kept as source text, so a time literal stays T#1S.
            Assert.Equal("T#1S", (string)Variable(start, "nRamp")["Initial"]);
            Assert.Equal("FB_Base", (string)motor["Methods"]["M_Base"]["InheritedFrom"]);
            JToken speed = motor["Properties"]["P_Speed"];
            Assert.Equal("INT", (string)speed["ReturnType"]);
            // Property accessors sit under Accessors by kind, each with its own variables and
            // implementation.
            Assert.Equal("nOld", (string)speed["Accessors"]["Set"]["Variables"][0]["Name"]);
            Assert.Equal("P_Speed := nSpeed;", (string)speed["Accessors"]["Get"]["STImplementation"]);
            Assert.Equal("FB_Base", (string)motor["Properties"]["P_Base"]["InheritedFrom"]);
            Assert.Equal("nCount := 0;", (string)motor["Actions"]["A_Reset"]["STImplementation"]);
            Assert.Equal("nCount > 10", (string)motor["Transitions"]["T_Done"]["STImplementation"]);
        }

        [Fact]
        public void BaseFromAReferencedLibraryGivesItsMembersWithItsNamespace()
        {
            // FB_LibUser extends a block from a referenced library. Inherited variables carry that
            // library's namespace, while its own variables have no Namespace key at all, so the
            // indexer returns null.
            JToken user = Doc["POUs"]["FB_LibUser"];
            Assert.Equal("FB_LibBase", (string)user["Extends"]["Class"]);
            Assert.Equal("Base", (string)user["Extends"]["Namespace"]);
            JToken inherited = Variable(user, "nLibIn");
            Assert.Equal("FB_LibBase", (string)inherited["InheritedFrom"]);
            Assert.Equal("Base", (string)inherited["Namespace"]);
            Assert.Null(Variable(user, "nOwn")["Namespace"]);
            Assert.Equal("BOOL", (string)user["Methods"]["M_Lib"]["ReturnType"]);
            Assert.Equal("FB_LibBase", (string)user["Properties"]["P_Lib"]["InheritedFrom"]);
        }

        [Fact]
        public void FunctionGivesItsReturnTypeAndScopes()
        {
            // A function reports its return type and, like a method, has a return variable named
            // after itself.
            JToken add = Doc["POUs"]["F_Add"];
            Assert.Equal("Function", (string)add["ObjectType"]);
            Assert.Equal("INT", (string)add["ReturnType"]);
            Assert.Equal("return", Scope(Variable(add, "F_Add")));
            Assert.Equal("1", (string)Variable(add, "nB")["Initial"]);
            Assert.Equal("inOut", Scope(Variable(add, "nCarry")));
            Assert.Equal("local", Scope(Variable(add, "nLocal")));
        }

        [Fact]
        public void DataTypesGiveStructsUnionsEnumerationsAndAliases()
        {
            JToken types = Doc["DataTypes"];
            Assert.Equal("A point", (string)types["ST_Point"]["Doc"]);
            Assert.Equal("across", (string)Variable(types["ST_Point"], "rX")["Comment"]);
            // Struct members carry no Scope.
            Assert.Null(Variable(types["ST_Point"], "rX")["Scope"]);
            Assert.Equal("ST_Point", (string)types["ST_Point3"]["Extends"]["Class"]);
            Assert.Equal("ST_Point", (string)Variable(types["ST_Point3"], "rX")["InheritedFrom"]);
            Assert.Equal("Union", (string)types["U_Value"]["ObjectType"]);
            JToken color = types["E_Color"];
            Assert.Equal("Enum", (string)color["ObjectType"]);
            Assert.Equal("UINT", (string)color["BaseType"]["Class"]);
            // Enumeration members keep declaration order. An explicit value is given as text, and
            // a member without one has no Value key.
            Assert.Equal("5", (string)color["Members"][1]["Value"]);
            Assert.Equal("No color", (string)color["Members"][0]["Doc"]);
            Assert.Equal("warm", (string)color["Members"][1]["Comment"]);
            Assert.Null(color["Members"][2]["Value"]);
            Assert.Equal("Alias", (string)types["T_Arr"]["ObjectType"]);
            // An alias names its aliased type under Extends, given as Verbatim source text.
            Assert.Equal("ARRAY [1..3] OF INT", (string)types["T_Arr"]["Extends"]["Verbatim"]);
        }

        [Fact]
        public void ParameterListAndInterfacesAreRead()
        {
            JToken gvl = Doc["GlobalObjects"]["GVL_Params"];
            Assert.Equal("ParamList", (string)gvl["ObjectType"]);
            // A qualifier comes before global in the scope list.
            Assert.Equal("constant,global", Scope(Variable(gvl, "nAxes")));
            Assert.Equal("Number of axes", (string)Variable(gvl, "nAxes")["Doc"]);
            Assert.Equal("retain,global", Scope(Variable(gvl, "nRuns")));
            JToken drive = Doc["Interfaces"]["I_Drive"];
            Assert.Equal("LREAL", (string)drive["Properties"]["P_Pos"]["ReturnType"]);
            Assert.Equal("BOOL", (string)drive["Methods"]["M_Move"]["ReturnType"]);
            // I_Drive2 extends I_Drive, so the inherited method appears with InheritedFrom beside
            // its own M_Extra.
            JToken drive2 = Doc["Interfaces"]["I_Drive2"];
            Assert.Equal("I_Drive", (string)drive2["Extends"]["Class"]);
            Assert.Equal("I_Drive", (string)drive2["Methods"]["M_Move"]["InheritedFrom"]);
            Assert.Equal("INT", (string)drive2["Methods"]["M_Extra"]["ReturnType"]);
        }
    }
}
