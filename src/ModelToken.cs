/*
 * Holds one lexical token: its type flags, its text and an offset that defaults to -1 when none is
 * given. HasType is true when the token shares any flag with the given type.
 */
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DocExport
{
    class ModelToken
    {
        internal ModelTokenType Type;
        internal string Text;
        internal int Offset;

        internal ModelToken( ModelTokenType type, string stText )
            : this( type, stText, -1 )
        {
        }

        internal ModelToken( ModelTokenType type, string stText, int nOffset )
        {
            Type = type;
            Text = stText;
            Offset = nOffset;
        }

        internal bool HasType( ModelTokenType type )
        {
            return ( Type & type ) != 0;
        }
    }
}
