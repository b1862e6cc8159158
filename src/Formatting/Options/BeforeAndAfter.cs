/*
 * Holds an immutable pair of flags, one for before and one for after, and compares instances by
 * those two values rather than by reference. Equal settings therefore compare and hash alike.
 */
using System;
using System.Runtime.Serialization;

namespace Format.Engine.Formatting.Options
{
    [Serializable]
    public sealed class BeforeAndAfter : IEquatable<BeforeAndAfter>
    {
        [DataMember]
        private readonly bool m_After;
        [DataMember]
        private readonly bool m_Before;

        public bool Before => m_Before;

        public bool After => m_After;

        /// <summary>
        /// Leaves both flags false.
        /// </summary>
        public BeforeAndAfter() { }

        public BeforeAndAfter(bool both)
        {
            m_Before = m_After = both;
        }

        public BeforeAndAfter(bool before, bool after)
        {
            m_Before = before;
            m_After = after;
        }

        public bool Equals(BeforeAndAfter other)
        {
            if (other == null) return false;

            if (ReferenceEquals(this, other)) return true;

            return m_Before == other.m_Before && m_After == other.m_After;
        }

        public override string ToString()
        {
            // Prints, for example, "True <-> False".
            return $"{Before} <-> {After}";
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            return obj is BeforeAndAfter && Equals((BeforeAndAfter)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Scaling the first hash by 397 before the XOR keeps (true, false) at 397 and
                // (false, true) at 1, which a plain XOR would both map to 1.
                return (m_Before.GetHashCode() * 397) ^ m_After.GetHashCode();
            }
        }
    }
}
