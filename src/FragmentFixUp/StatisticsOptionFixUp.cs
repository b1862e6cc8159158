using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    /// <summary>
    /// Sample options begin at the SAMPLE keyword that the parser leaves outside the fragment;
    /// the parser already starts a Resample option at its RESAMPLE keyword.
    /// </summary>
    class StatisticsOptionFixUp : IFragmentFixUp<StatisticsOption>
    {
        public void FixUp(StatisticsOption fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);

            if (fragment.OptionKind == StatisticsOptionKind.SamplePercent ||
                fragment.OptionKind == StatisticsOptionKind.SampleRows)
            {
                // Only the first non-comment token before the fragment is accepted, and only when
                // it is SAMPLE.
                TSqlParserToken sampleToken = fragment.GetNonWhitespaceTokensBeforeFragment()
                    .FirstNonComment()
                    .IfOfType("SAMPLE");

                FragmentHelpers.ShiftFragmentStartToToken(fragment, sampleToken);
            }
        }
    }
}
