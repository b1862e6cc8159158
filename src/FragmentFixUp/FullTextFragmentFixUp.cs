using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    /// <summary>
    /// Moves the bounds of full-text option and action fragments so each takes in its leading
    /// keyword or bracket.
    /// </summary>
    internal class FullTextFragmentFixUp :  IFragmentFixUp<FullTextIndexOption>,
                                            IFragmentFixUp<SetSearchPropertyListAlterFullTextIndexAction>,
                                            IFragmentFixUp<AddAlterFullTextIndexAction>,
                                            IFragmentFixUp<FullTextCatalogOption>
    {
        /// <summary>
        /// Ensures that SEARCH modifier in FullTextIndexOption begin at correct tokens
        /// </summary>
        /// <param name="fragment">FullTextIndexOption fragment that requires fixing</param>
        public void FixUp(FullTextIndexOption fragment)
        {
            // Only the search property list option has a SEARCH modifier to take in; other kinds
            // keep their bounds.
            if (fragment.OptionKind != FullTextIndexOptionKind.SearchPropertyList)
            {
                return;
            }
            // Ensure SEARCH modifier is included in option values.
            fragment.ShiftFragmentStartToToken("SEARCH");
        }

        /// <summary>
        /// Ensures that WITH keyword in SetSearchPropertyListAlterFullTextIndexAction fragment begin at correct tokens
        /// </summary>
        /// <param name="fragment">SetSearchPropertyListAlterFullTextIndexAction fragment that requires fixing</param>
        public void FixUp(SetSearchPropertyListAlterFullTextIndexAction fragment)
        {
            fragment
                .FixUpOptionFragmentStart();
        }
        
        /// <summary>
        /// Ensures that '(' in AddAlterFullTextIndexAction fragment begin at correct tokens
        /// </summary>
        /// <param name="fragment">AddAlterFullTextIndexAction fragment that requires fixing</param>
        public void FixUp(AddAlterFullTextIndexAction fragment)
        {
            // Moves the start back one token so the layout takes in the opening bracket before the
            // column list.
            fragment
                .ShiftFragmentStartBackByOne();
        }

        /// <summary>
        /// Ensures that WITH keyword in FullTextCatalogOption fragment begin at correct tokens
        /// </summary>
        /// <param name="fragment">FullTextCatalogOption fragment that requires fixing</param>
        public void FixUp(FullTextCatalogOption fragment)
        {
            fragment
                .FixUpOptionFragmentStart();
        }
    }
}
