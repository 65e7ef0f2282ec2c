/*
 * Checks DeclarationModel.GetHeaderText, which returns a declaration's header text, or empty text
 * when there is none. Each call starts the host first and then scans a new text document.
 */
using PELTELOR.ElreVia.ObjectManager;
using Xunit;

namespace PELTELOR.ElreVia.DocExport.Tests
{
    /// <summary>
    /// The header text of a declaration, read through the host's scanner.
    /// </summary>
    public class DeclarationModelTests
    {
        private static string Header(string stDeclaration)
        {
            TestHost.Start();
            return new DeclarationModel().GetHeaderText(new HostTextDocument(stDeclaration));
        }

        [Fact]
        public void FunctionBlockHeaderSkipsPragmaAndDocumentationAndKeepsExtendsAndImplements()
        {
            Assert.Equal("FUNCTION_BLOCK FB_Motor EXTENDS FB_Base IMPLEMENTS I_Drive, I_Stop",
                Header("{attribute 'reflection'}\n/// A motor\nFUNCTION_BLOCK FB_Motor EXTENDS FB_Base IMPLEMENTS I_Drive, I_Stop\nVAR_INPUT\n    bEnable : BOOL := TRUE; // on\nEND_VAR\n"));
        }

        [Fact]
        public void FunctionHeaderKeepsItsReturnType()
        {
            Assert.Equal("FUNCTION F_Add : INT", Header("FUNCTION F_Add : INT\nVAR_INPUT\n    nA : INT;\nEND_VAR\n"));
        }

        [Fact]
        public void TypeHeadersGiveTheirKindOfType()
        {
            // A header split across lines is joined with one space. For an enumeration, only the
            // text up to the colon remains.
            Assert.Equal("TYPE ST_Point : STRUCT", Header("TYPE ST_Point :\nSTRUCT\n    rX : REAL := 1.5;\nEND_STRUCT\nEND_TYPE\n"));
            Assert.Equal("TYPE E_Color :", Header("TYPE E_Color :\n(\n    Red := 1,\n    Blue\n) UINT;\nEND_TYPE\n"));
            // An alias header keeps its type but not the closing semicolon.
            Assert.Equal("TYPE T_Arr : ARRAY [1..3] OF INT", Header("TYPE T_Arr : ARRAY [1..3] OF INT;\nEND_TYPE\n"));
        }

        [Fact]
        public void TextWithoutHeaderGivesEmptyText()
        {
            // A global variable list has no header, and a keyword without a name also gives empty
            // text.
            Assert.Equal(string.Empty, Header("VAR_GLOBAL\n    nCount : INT;\nEND_VAR\n"));
            Assert.Equal(string.Empty, Header("FUNCTION_BLOCK\nVAR\nEND_VAR\n"));
        }
    }
}
