/*
 * Adjusts the token spans of spatial index options. Bounding box parameters and plain spatial
 * options get only the shared option-start correction. Bounding box and grids options first have
 * their start moved to the opening of their surrounding parentheses. A grids option also has each
 * grid parameter re-spanned around its own equals sign.
 */
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System.Collections.Generic;
using System.Linq;

namespace Format.Engine.FragmentFixUp
{
    class SpatialFragmentsFixUp : IFragmentFixUp<BoundingBoxParameter>, IFragmentFixUp<SpatialIndexOption>, IFragmentFixUp<GridsSpatialIndexOption>
    {
        public void FixUp(BoundingBoxParameter fragment)
        {
            FragmentHelpers.FixUpOptionFragmentStart(fragment);
        }

        public void FixUp(SpatialIndexOption fragment)
        {
            if (fragment is BoundingBoxSpatialIndexOption || fragment is GridsSpatialIndexOption)
            {
                // The start is moved before the shared correction runs, so that the correction
                // works from the parenthesis position.
                FragmentHelpers.ShiftFragmentStartToToken(fragment, fragment.SurroundingParentheses().Start);
                FragmentHelpers.FixUpOptionFragmentStart(fragment);
            }
            else
            {
                FragmentHelpers.FixUpOptionFragmentStart(fragment);
            }
        }

        public void FixUp(GridsSpatialIndexOption fragment)
        {
            // The first equals sign in the option is skipped. The remaining ones pair by position
            // with GridParameters, so the i-th equals sign belongs to the i-th parameter.
            List<TSqlParserToken> tokens = fragment.GetNonWhitespaceTokens()
                .AllOfType(TSqlTokenType.EqualsSign)
                .Skip(1)
                .ToList();

            for (int i = 0; i < tokens.Count; ++i)
            {
                GridParameter gridParameter = fragment.GridParameters[i];
                TSqlParserToken equalsToken = tokens[i];

                // The span is set to the equals token and then widened by one token on each side,
                // so a parameter such as LEVEL_1 = LOW covers those three tokens.
                FragmentHelpers.PopulateTokenInformationFromToken(gridParameter, equalsToken);
                FragmentHelpers.ShiftFragmentStartBackByOne(gridParameter);
                FragmentHelpers.ShiftFragmentEndForwardByOne(gridParameter);
            }
        }
    }
}
