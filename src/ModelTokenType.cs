using System;

namespace PELTELOR.ElreVia.DocExport
{
    /// <summary>
    /// Kinds of the tokens in a <see cref="DeclarationModel"/>. Each kind is one bit, so a token
    /// can be tested against a set of kinds at once (see <see cref="ModelToken.HasType"/>).
    /// </summary>
    [Flags]
    enum ModelTokenType : long
    {
        None = 0,
        Function = 1L << 0,
        FunctionBlock = 1L << 1,
        Interface = 1L << 2,
        Method = 1L << 3,
        Program = 1L << 4,
        Property = 1L << 5,
        Type = 1L << 6,
        Colon = 1L << 7,
        Struct = 1L << 8,
        Union = 1L << 9,
        EnumLeftParenthesis = 1L << 10,
        Text = 1L << 11,
        Var = 1L << 12,
        VarAccess = 1L << 13,
        VarConfig = 1L << 14,
        VarExternal = 1L << 15,
        VarGlobal = 1L << 16,
        VarInOut = 1L << 17,
        VarInput = 1L << 18,
        VarOutput = 1L << 19,
        VarStat = 1L << 20,
        VarTemp = 1L << 21,
        VarGeneric = 1L << 22,
        Implements = 1L << 23,
        Extends = 1L << 24,
        EndVar = 1L << 25,
        Constant = 1L << 26,
        Retain = 1L << 27,
        Persistent = 1L << 28,
        Semicolon = 1L << 29,
        At = 1L << 30,
        Assign = 1L << 31,
        CPlusPlusCommentInMixedLine = 1L << 32,
        CPlusPlusCommentOccupyingWholeLine = 1L << 33,
        PascalCommentInMixedLine = 1L << 34,
        PascalCommentOccupyingWholeLine = 1L << 35,
        DocumentationComment = 1L << 36,
        EndOfLine = 1L << 37,
        Whitespace = 1L << 38,
        Pragma = 1L << 39,

        /// <summary>
        /// The header kinds: the keyword that starts a declaration.
        /// </summary>
        AnyKind = Function | FunctionBlock | Interface | Method | Program | Property | Type,
        /// <summary>
        /// What may follow the colon of a TYPE declaration.
        /// </summary>
        AnyDUTKind = Struct | Union | EnumLeftParenthesis,
        AnyComment = CPlusPlusCommentInMixedLine | CPlusPlusCommentOccupyingWholeLine |
                     PascalCommentInMixedLine | PascalCommentOccupyingWholeLine | DocumentationComment,
        AnyBlank = Whitespace | EndOfLine,
        AnyBlankOrComment = AnyBlank | AnyComment,
    }
}
