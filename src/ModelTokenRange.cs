/*
 * Marks a half-open run of tokens in a linked list, from First up to but not including Next, where
 * a null Next means the end of the list. The range can be read as raw or whitespace-normalized
 * text, unlinked, or replaced by a single token, after which it covers just that token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DocExport
{
    class ModelTokenRange
    {
        private LinkedListNode<ModelToken> _first;
        private readonly LinkedListNode<ModelToken> _next;

        internal ModelTokenRange( LinkedListNode<ModelToken> first, LinkedListNode<ModelToken> next )
        {
            _first = first;
            _next = next;
        }

        internal LinkedListNode<ModelToken> First { get { return _first; } }
        internal LinkedListNode<ModelToken> Next { get { return _next; } }

        internal string GetNormalizedText()
        {
            LStringBuilder sb = new LStringBuilder();
            var node = this.First;
            bool blankWritten = false;
            // Each run of blank or comment tokens becomes one space, and the result is trimmed:
            // "a", blank, comment, "b" gives "a b".
            while ( node != null && node != this.Next )
            {
                if ( node.Value.HasType( ModelTokenType.AnyBlankOrComment ) )
                {
                    if ( !blankWritten )
                    {
                        sb.Append( " " );
                        blankWritten = true;
                    }
                }
                else
                {
                    sb.Append( node.Value.Text );
                    blankWritten = false;
                }
                node = node.Next;
            }
            return sb.ToString().Trim();
        }

        internal string GetText()
        {
            LStringBuilder sb = new LStringBuilder();
            var node = this.First;
            while ( node != null && node != this.Next )
            {
                sb.Append( node.Value.Text );
                node = node.Next;
            }
            return sb.ToString();
        }

        internal void Remove()
        {
            if ( this.First == null )
                return;

            var list = this.First.List;

            // Nodes are unlinked one at a time while First advances, so afterwards First equals
            // Next.
            while ( this.First != null && this.First != this.Next )
            {
                var next = this.First.Next;
                list.Remove( this.First );
                _first = next;
            }
        }

        internal void Replace( ModelToken token )
        {
            // First must be non-null here, because the list is taken from it before the range is
            // emptied.
            var list = this.First.List;
            var next = this.Next;
            Remove();
            if ( next != null )
                _first = list.AddBefore( next, token );
            else
                _first = list.AddLast( token );
        }
    }
}
