/*
 * Describes an inclusive span of parser tokens by its first and last tokens, and serves as the key
 * for alignment sets and tree nodes. Equality and hashing use the two token objects. Ordering uses
 * offsets: ranges sort by start offset, and a shorter span comes first when the starts are equal.
 * Implicit conversions build a range from a single token or from a whole fragment's non-whitespace
 * tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.Alignment
{
    internal class TokenRange : IEquatable<TokenRange>, IComparable<TokenRange>
    {
        public TSqlParserToken Start { get; }
        public TSqlParserToken End { get; }

        /// <summary>
        /// Throws when the end comes before the start; equal offsets make a single-token range.
        /// </summary>
        public TokenRange(TSqlParserToken start, TSqlParserToken end)
        {
            if (end.Offset < start.Offset)
            {
                throw new ArgumentException(string.Format("End cannot be before Start line {0}", start.Line));
            }

            Start = start;
            End = end;
        }

        public TokenRange(TSqlParserToken token)
            : this(token, token)
        {
        }

        /// <summary>
        /// Both ends are inclusive. Example: a range from 10 to 20 contains 10 and 20 but not 21.
        /// </summary>
        public bool Contains(int offset)
        {
            return Start.Offset <= offset && offset <= End.Offset;
        }

        public static implicit operator TokenRange(TSqlParserToken token)
        {
            return new TokenRange(token, token);
        }

        /// <summary>
        /// The range runs from the fragment's first non-whitespace token to its last.
        /// </summary>
        public static implicit operator TokenRange(TSqlFragment fragment)
        {
            var start = fragment.GetNonWhitespaceTokens().FirstOrDefault();
            var end = fragment.GetNonWhitespaceTokensReversed().FirstOrDefault();
            return new TokenRange(start, end);
        }

        public bool Equals(TokenRange other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Start.Equals(other.Start) && End.Equals(other.End);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The types must match exactly, so an instance of a subclass never equals a plain
            // TokenRange.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((TokenRange)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two tokens that Equals compares, so ranges that are equal hash
                // alike; unchecked lets the multiplication wrap instead of throwing.
                return (Start.GetHashCode() * 397) ^ End.GetHashCode();
            }
        }
        
        /// <summary>
        /// Example: two ranges that both start at offset 5 and end at 9 and 7 have lengths 4 and 2,
        /// so the one ending at 7 sorts first. Node's SortedList uses this ordering for its
        /// children.
        /// </summary>
        public int CompareTo(TokenRange other)
        {
            int result = Start.Offset.CompareTo(other.Start.Offset);
            if (result == 0)
                return (End.Offset - Start.Offset).CompareTo( other.End.Offset - other.Start.Offset);
            return result;
        }
        
        public override string ToString()
        {
            if (Start.Offset == End.Offset) {
                return $"Single token {Start.Text} at offset {Start.Offset}";
            }
            return $"{Start.Text}->{End.Text} offsets {Start.Offset}->{End.Offset}";
        }

        /// <summary>
        /// Throws for a null or empty list. Otherwise the range spans the first non-whitespace
        /// token across all the fragments to the last one.
        /// </summary>
        public static TokenRange CreateFromFragments<TFragment>(IList<TFragment> fragments) where TFragment : TSqlFragment
        {
            if (fragments == null)
            {
                throw new ArgumentNullException("fragments");
            }
            if (fragments.Count == 0)
            {
                throw new ArgumentException("Argument is empty collection", "fragments");
            }

            var start = fragments.GetNonWhitespaceTokens().FirstOrDefault();
            var end = fragments.GetNonWhitespaceTokensReversed().FirstOrDefault();
            return new TokenRange(start, end);

        }

        /// <summary>
        /// A single end-of-file token at offset -1, so the range contains only offset -1 and sorts
        /// before every range that starts at 0 or later.
        /// </summary>
        public static TokenRange Empty { get; } = new TokenRange(new TSqlParserToken(TSqlTokenType.EndOfFile, -1, string.Empty, -1, -1));
    }
}
