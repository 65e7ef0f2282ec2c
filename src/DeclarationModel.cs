using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DocExport
{
	/// <summary>
	/// Ergebnis einer Deklarationsseitenanalyse.
	/// Verantwortlich für die syntaktische Analyse und die Gliederung des Kopfbereichs.
	/// </summary>
	public class DeclarationModel
	{
		/// <summary>
		/// Cleared at the start of each GetHeaderText call; the merge steps change it in place and
		/// DeclarationHeader reads this same list.
		/// </summary>
		readonly LinkedList<ModelToken> _tokens = new LinkedList<ModelToken>();

		/// <summary>
		/// Zerlegt den Deklarationstext in Tokens, fasst Kommentare und Texte zusammen
		/// und liefert daraus den normierten Text des Kopfbereichs.
		/// </summary>
		internal string GetHeaderText(ITextDocument text)
		{
			_tokens.Clear();
			IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(
				text.Text,
				true,
				true,
				true,
				true);
			ModelTokenType type;
			// Only keyword tokens update it, so blanks or comments between the colon and the
			// parenthesis in TYPE E : (A, B) still make that parenthesis an enum opener.
			Operator prevOp = default(Operator);
			// Set by the first := and cleared at the next semicolon; meanwhile any further := and
			// STRUCT tokens count as plain Text.
			bool isRecordingAssignment = false;
			// True once a non-blank token has appeared on the current line, and a comment read
			// while it is true is a mixed-line comment. Comments set it too, so a second comment
			// on the same line counts as mixed.
			bool isMixedLine = false;

			while (scanner.GetNext(out IToken token) != TokenType.End)
			{
				switch (token.Type)
				{
					case TokenType.Keyword:
						Operator op = scanner.GetOperator(token);
						switch (op)
						{
							case Operator.Function:
								type = ModelTokenType.Function; break;
							case Operator.FunctionBlock:
								type = ModelTokenType.FunctionBlock; break;
							case Operator.Interface:
								type = ModelTokenType.Interface; break;
							case Operator.Method:
								type = ModelTokenType.Method; break;
							case Operator.Program:
								type = ModelTokenType.Program; break;
							case Operator.Property:
								type = ModelTokenType.Property; break;
							case Operator.Type:
								type = ModelTokenType.Type; break;
							case Operator.Colon:
								type = ModelTokenType.Colon; break;
							case Operator.Struct:
								type = isRecordingAssignment ? ModelTokenType.Text : ModelTokenType.Struct; break;
							case Operator.Union:
								type = ModelTokenType.Union; break;
							case Operator.Parenthesis:
								type = prevOp == Operator.Colon ? ModelTokenType.EnumLeftParenthesis : ModelTokenType.Text; break;
							case Operator.Var:
								type = ModelTokenType.Var; break;
							case Operator.VarAccess:
								type = ModelTokenType.VarAccess; break;
							case Operator.VarConfig:
								type = ModelTokenType.VarConfig; break;
							case Operator.VarExternal:
								type = ModelTokenType.VarExternal; break;
							case Operator.VarGlobal:
								type = ModelTokenType.VarGlobal; break;
							case Operator.VarInOut:
								type = ModelTokenType.VarInOut; break;
							case Operator.VarInput:
								type = ModelTokenType.VarInput; break;
							case Operator.VarOutput:
								type = ModelTokenType.VarOutput; break;
							case Operator.VarStat:
								type = ModelTokenType.VarStat; break;
							case Operator.VarTemp:
								type = ModelTokenType.VarTemp; break;
							case Operator.Implements:
								type = ModelTokenType.Implements; break;
							case Operator.Extends:
								type = ModelTokenType.Extends; break;
							case Operator.EndVar:
								type = ModelTokenType.EndVar; break;
							case Operator.Constant:
								type = ModelTokenType.Constant; break;
							case Operator.Retain:
								type = ModelTokenType.Retain; break;
							case Operator.Persistent:
								type = ModelTokenType.Persistent; break;
							case Operator.Semicolon:
								type = ModelTokenType.Semicolon;
								isRecordingAssignment = false;
								break;
							case Operator.At:
								type = ModelTokenType.At; break;
							case Operator.Assign:
								if (!isRecordingAssignment)
								{
									type = ModelTokenType.Assign;
									isRecordingAssignment = true;
								}
								else
								{
									type = ModelTokenType.Text;
								}
								break;
							default:
								type = HelpAvoidingLotsOfWorkWhenUpgradingSdk.IsOperatorVarGeneric(op)
									? ModelTokenType.VarGeneric
									: ModelTokenType.Text;
								break;
						}
						prevOp = scanner.GetOperator(token);
						break;
					case TokenType.CommentPascal:
						// Both comment styles arrive as CommentPascal; text starting with //
						// selects the C++ kinds, anything else the Pascal kinds.
						type = scanner.GetTokenText(token).StartsWith("//")
							? (isMixedLine ? ModelTokenType.CPlusPlusCommentInMixedLine : ModelTokenType.CPlusPlusCommentOccupyingWholeLine)
							: (isMixedLine ? ModelTokenType.PascalCommentInMixedLine : ModelTokenType.PascalCommentOccupyingWholeLine);
						break;
					case TokenType.CommentDoc:
						type = ModelTokenType.DocumentationComment;
						break;
					case TokenType.NewLine:
						type = ModelTokenType.EndOfLine;
						isMixedLine = false;
						break;
					case TokenType.Whitespace:
						type = ModelTokenType.Whitespace;
						break;
					case TokenType.Pragma:
						type = ModelTokenType.Pragma;
						break;
					default:
						type = ModelTokenType.Text;
						break;
				}
				if (type != ModelTokenType.Whitespace && type != ModelTokenType.EndOfLine)
					isMixedLine = true;

				_tokens.AddLast(new ModelToken(type, scanner.GetTokenText(token), token.SourceOffset));
			}

			// Comments are merged before text runs; the text merge then passes over comment tokens
			// and takes any lying between two Text tokens into the merged text.
			ConsolidateCommentTokens();
			ConsolidateTextTokens();

			DeclarationHeader header = null;
			try
			{
				// A missing kind keyword, name or an empty token list surfaces as an exception in
				// the constructor or in GetNormalizedText and ends in the empty string below.
				header = new DeclarationHeader(_tokens);
				return header.GetNormalizedText();
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Each comment token absorbs following tokens while the next non-blank token has its
		/// comment type, taking the blanks in between into its text. Two whole-line comments
		/// separated only by blank tokens become one token; a whole-line comment followed by a
		/// mixed-line one stays separate because their types differ.
		/// </summary>
		private void ConsolidateCommentTokens()
		{
			for (LinkedListNode<ModelToken> current = _tokens.First;
				current != null;
				current = current.Next)
			{
				if (!current.Value.HasType(ModelTokenType.AnyComment))
					continue;

				LinkedListNode<ModelToken> next;
				ModelTokenType type = current.Value.Type;
				next = current.Next;
				while (next != null)
				{
					if (next.Value.HasType(ModelTokenType.AnyBlank))
					{
						next = next.Next;
						continue;
					}
					if (!next.Value.HasType(type))
						break;

					LinkedListNode<ModelToken> pos = current.Next;
					while (pos != next)
					{
						current.Value.Text += pos.Value.Text;
						LinkedListNode<ModelToken> discard = pos;
						pos = pos.Next;
						_tokens.Remove(discard);
					}

					current.Value.Text += next.Value.Text;
					_tokens.Remove(next);
					// Restart after the grown comment so that a third comment of the same type is
					// taken in as well.
					next = current.Next;
				}
				// Only // comments and documentation comments take a directly following EndOfLine
				// into their text; Pascal comments leave it in the list.
				if ((type == ModelTokenType.CPlusPlusCommentOccupyingWholeLine
						|| type == ModelTokenType.CPlusPlusCommentInMixedLine
						|| type == ModelTokenType.DocumentationComment))
				{
					if (current != null && current.Next != null
						&& current.Next.Value.HasType(ModelTokenType.EndOfLine))
					{
						current.Value.Text += current.Next.Value.Text;
						_tokens.Remove(current.Next);
					}
				}
			}
		}

		/// <summary>
		/// Collapses each run of Text tokens into its first token; a run passes over blanks,
		/// comments and further Text and ends at any other token. For Text a, Whitespace, Text b,
		/// Whitespace, Colon, token a takes the text from a through b, the tokens after a up to b
		/// are removed, and the blank before the colon stays.
		/// </summary>
		private void ConsolidateTextTokens()
		{
			for (LinkedListNode<ModelToken> current = _tokens.First; current != null;)
			{
				if (current.Value.HasType(ModelTokenType.Text))
				{
					LinkedListNode<ModelToken> first = current, last = current;
					current = current.Next;
					while (current != null)
					{
						if (current.Value.HasType(ModelTokenType.AnyBlank))
						{
							current = current.Next;
						}
						else if (current.Value.HasType(ModelTokenType.Text))
						{
							last = current;
							current = current.Next;
						}
						else if (current.Value.HasType(ModelTokenType.AnyComment))
						{
							current = current.Next;
						}
						else
						{
							// anything else
							break;
						}
					}
					if (first != last)
					{
						// merge text tokens
						first.Value.Text = new ModelTokenRange(first, last.Next).GetText();
						new ModelTokenRange(first.Next, (last).Next).Remove();
					}
				}
				// Here current is the token that ended the run or a non-Text token, so stepping
				// past it never skips the start of a run.
				if (current != null)
					current = current.Next;
			}
		}
	}

	/// <summary>
	/// Fasst das Ergebnis der syntaktischen Zerlegung des Deklarationskopfes zusammen
	/// und komponiert hinterher einen normierten Text daraus.
	/// </summary>
	internal class DeclarationHeader
	{
		private readonly LinkedList<ModelToken> _tokens;
		private readonly LinkedListNode<ModelToken> _kindToken;
		private readonly LinkedListNode<ModelToken> _nameToken;
		/// <summary>
		/// Each range stays null when its part is absent, and GetNormalizedText appends only the
		/// ones that are set.
		/// </summary>
		private readonly ModelTokenRange _returnTypeTokens;
		private readonly ModelTokenRange _extendsTokens;
		private readonly ModelTokenRange _implementsTokens;
		private ModelTokenRange _typeBaseTokens;

		/// <summary>
		/// Match returns null rather than throwing, so a missing kind fails at _kindToken.Previous
		/// and a missing name fails later in GetNormalizedText.
		/// </summary>
		internal DeclarationHeader(LinkedList<ModelToken> tokens)
		{
			_tokens = tokens;

			if (_tokens.First.Value.HasType(ModelTokenType.AnyKind))
				_kindToken = _tokens.First;
			else
				_kindToken = Match(_tokens.First, ModelTokenType.AnyKind);

			_nameToken = Match(_kindToken, ModelTokenType.Text);

			// Parsing in correct order:
			LinkedListNode<ModelToken> next = GetNext(_nameToken);
			if (next != null && next.Value.HasType(ModelTokenType.Colon))
			{
				// Type names may be defined by a colon directly after the type name.
				if (_kindToken.Value.HasType(ModelTokenType.Type))
				{
					next = ProcessTypeToken(next);
				}
				else
				{
					// For FUNCTION F : INT the range runs from the colon through INT.
					LinkedListNode<ModelToken> current = Match(next, ModelTokenType.Text); // Skip colon.
					_returnTypeTokens = new ModelTokenRange(next, current.Next);
					next = GetNext(current);
				}
			}
			if (next != null && next.Value.HasType(ModelTokenType.Extends))
			{
				LinkedListNode<ModelToken> c = Match(next, ModelTokenType.Text);
				_extendsTokens = new ModelTokenRange(next.Previous, c.Next);
				next = GetNext(c); // type

				// Covers TYPE S EXTENDS B : STRUCT, where the base part follows the base name.
				if (next != null && next.Value.HasType(ModelTokenType.Colon) && _kindToken.Value.HasType(ModelTokenType.Type))
				{
					next = ProcessTypeToken(next);
				}
			}
			if (next != null && next.Value.HasType(ModelTokenType.Implements))
			{
				LinkedListNode<ModelToken> c = Match(next, ModelTokenType.Text);
				_implementsTokens = new ModelTokenRange(next.Previous, c.Next);
				c = GetNext(c);
			}

			// Find the preceding pragmas, if any.
			next = _kindToken.Previous;
			while (next != null)
			{
				if (!next.Value.HasType(ModelTokenType.EndOfLine | ModelTokenType.Whitespace | ModelTokenType.Pragma))
					break;
				next = next.Previous;
			}

			LList<LinkedListNode<ModelToken>> docPragmas = new LList<LinkedListNode<ModelToken>>();
			next = _kindToken.Previous;
			while (next != null)
			{
				if (!next.Value.HasType(ModelTokenType.AnyBlankOrComment))
				{
					if (!next.Value.HasType(ModelTokenType.Pragma))
						break;
					else
						docPragmas.Add(next);
				}
				next = next.Previous;
			}
			LinkedListNode<ModelToken>[] pragmas = docPragmas.ToArray();
			System.Array.Reverse(pragmas);
		}

		/// <summary>
		/// Records the part after a TYPE colon in _typeBaseTokens and returns the next significant
		/// token after it. TYPE T : INT covers the colon through INT and TYPE S : STRUCT through
		/// STRUCT; for TYPE E : (A, B) only the colon is covered and the parenthesis is returned.
		/// If nothing fits, end stays null and null is returned, so no later clause is parsed.
		/// </summary>
		internal LinkedListNode<ModelToken> ProcessTypeToken(LinkedListNode<ModelToken> current)
		{
			LinkedListNode<ModelToken> end = Match(current, ModelTokenType.Text);
			if (end == null && GetNext(current).Value.HasType(ModelTokenType.AnyDUTKind))
			{
				if (GetNext(current).Value.HasType(ModelTokenType.Struct))
					end = Match(current, ModelTokenType.Struct);
				else if (GetNext(current).Value.HasType(ModelTokenType.Union))
					end = Match(current, ModelTokenType.Union);
				else if (GetNext(current).Value.HasType(ModelTokenType.EnumLeftParenthesis))
					if (Match(current, ModelTokenType.EnumLeftParenthesis) != null)
						end = current;
			}
			if (end != null)
			{
				_typeBaseTokens = new ModelTokenRange(current, end.Next);
			}
			current = GetNext(end);
			return current;
		}

		/// <summary>
		/// Kind and name are joined by a space, then the present ranges follow in the order
		/// EXTENDS, type base, IMPLEMENTS, return type, so a function's return type comes last
		/// although it is parsed first.
		/// </summary>
		internal string GetNormalizedText()
		{
			LStringBuilder sb = new LStringBuilder();

			sb.Append(_kindToken.Value.Text);
			sb.Append(" ");
			sb.Append(_nameToken.Value.Text);

			if (_extendsTokens != null)
			{
				sb.Append(" " + _extendsTokens.GetNormalizedText());
			}
			if (_typeBaseTokens != null)
			{
				sb.Append(" " + _typeBaseTokens.GetNormalizedText());
			}
			if (_implementsTokens != null)
			{
				sb.Append(" " + _implementsTokens.GetNormalizedText());
			}
			if (_returnTypeTokens != null)
			{
				sb.Append(" " + _returnTypeTokens.GetNormalizedText());
			}

			return sb.ToString();
		}

		internal static LinkedListNode<ModelToken> GetNext(LinkedListNode<ModelToken> current)
		{
			if (current == null)
				return null;

			current = current.Next;
			while (current != null)
			{
				if (!current.Value.HasType(
							ModelTokenType.DocumentationComment | ModelTokenType.EndOfLine |
							ModelTokenType.Whitespace | ModelTokenType.Pragma |
							ModelTokenType.CPlusPlusCommentOccupyingWholeLine | ModelTokenType.CPlusPlusCommentInMixedLine |
							ModelTokenType.PascalCommentOccupyingWholeLine | ModelTokenType.PascalCommentInMixedLine))
				{
					break;
				}
				current = current.Next;
			}
			return current;
		}

		/// <summary>
		/// Checks only the next significant token and never searches further.
		/// </summary>
		internal static LinkedListNode<ModelToken> Match(LinkedListNode<ModelToken> current, ModelTokenType type)
		{
			LinkedListNode<ModelToken> found = GetNext(current);
			if (found == null || !found.Value.HasType(type))
				return null;

			return found;
		}
	}
}
