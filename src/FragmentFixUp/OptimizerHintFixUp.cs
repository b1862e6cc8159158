/*
 * Sets token ranges on the hints of a statement's OPTION clause and on OPTIMIZE FOR hints. For a
 * statement, each hint is visited in list order and anchored at its leading keyword by
 * PopulateTokenInformationFromToken. That helper receives one shared start token by reference, so
 * the lookup cursor carries over from one hint to the next. Hints of several words then widen
 * their end by a fixed number of tokens, name = value hints use the shared start helpers, and USE
 * HINT lists end at their closing parenthesis. Hint kinds not named in the switch are left as
 * parsed.
 */
using System.Linq;
using Format.Engine.Formatting.Alignment;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    internal class OptimizerHintFixUp :
        IFragmentFixUp<StatementWithCtesAndXmlNamespaces>,
        IFragmentFixUp<OptimizeForOptimizerHint>
    {
        public void FixUp(StatementWithCtesAndXmlNamespaces fragment)
        {
            // The cursor begins at the statement's first non-comment token. It is passed by
            // reference below, so each hint's lookup can move it on for the next hint.
            TSqlParserToken start = fragment.GetNonWhitespaceTokens().FirstNonComment();

            foreach (OptimizerHint hint in fragment.OptimizerHints)
            {
                switch (hint.HintKind)
                {
                    // HASH GROUP | HASH JOIN | HASH UNION
                    case OptimizerHintKind.HashGroup:
                    case OptimizerHintKind.HashJoin:
                    case OptimizerHintKind.HashUnion:
                        // HASH is matched by its text, and then the end is widened by one token to
                        // take the JOIN, GROUP or UNION word that follows it.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "HASH");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // ORDER GROUP
                    case OptimizerHintKind.OrderGroup:
                        // ORDER has its own token type, so it is matched by type rather than by
                        // text, the same as MERGE and USE further down.
                        hint.PopulateTokenInformationFromToken(fragment, ref start,
                            TSqlTokenType.Order);
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // CONCAT
                    case OptimizerHintKind.ConcatUnion:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "CONCAT");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // MERGE JOIN | MERGE UNION
                    case OptimizerHintKind.MergeJoin:
                    case OptimizerHintKind.MergeUnion:
                        hint.PopulateTokenInformationFromToken(fragment, ref start,
                            TSqlTokenType.Merge);
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // LOOP
                    case OptimizerHintKind.LoopJoin:
                        // LOOP JOIN, EXPAND VIEWS, FAST n and FORCE ORDER each span two tokens, so
                        // each widens its end by one token after anchoring.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "LOOP");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // EXPAND
                    case OptimizerHintKind.ExpandViews:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "EXPAND");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // FAST
                    case OptimizerHintKind.Fast:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "FAST");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // FORCE
                    case OptimizerHintKind.ForceOrder:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "FORCE");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // BYPASS
                    case OptimizerHintKind.BypassOptimizerQueue:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "BYPASS");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // IGNORE_NONCLUSTERED_COLUMNSTORE_INDEX
                    case OptimizerHintKind.IgnoreNonClusteredColumnStoreIndex:
                        // This hint is a single word, so its end is not widened.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "IGNORE_NONCLUSTERED_COLUMNSTORE_INDEX");
                        break;
                    // KEEP UNION | KEEP PLAN
                    case OptimizerHintKind.KeepUnion:
                    case OptimizerHintKind.KeepPlan:
                        // This covers both KEEP UNION and KEEP PLAN; the extra token is UNION or
                        // PLAN.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "KEEP");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // KEEPFIXED
                    case OptimizerHintKind.KeepFixedPlan:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "KEEPFIXED");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // MAX_GRANT_PERCENT | MIN_GRANT_PERCENT
                    case OptimizerHintKind.MaxGrantPercent:
                    case OptimizerHintKind.MinGrantPercent:
                        // These hints take the form name = value, so their start is set by the
                        // shared option helper instead of a keyword lookup, and the cursor is not
                        // moved.
                        hint.FixUpOptionFragmentStart();
                        break;
                    // MAXRECURSION | MAXDOP
                    case OptimizerHintKind.MaxRecursion:
                    case OptimizerHintKind.MaxDop:
                        // The start moves back one token onto the keyword. Like the option-helper
                        // case above, this leaves the start cursor untouched.
                        hint.ShiftFragmentStartBackByOne();
                        break;
                    // NO_PERFORMANCE_SPOOL
                    case OptimizerHintKind.NoPerformanceSpool:
                        // Single-word hints such as this one and RECOMPILE keep the end that the
                        // helper gives them.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "NO_PERFORMANCE_SPOOL");
                        break;
                    // OPTIMIZE
                    case OptimizerHintKind.OptimizeFor:
                        // The end is widened by one token to take FOR. The
                        // OptimizeForOptimizerHint overload below separately moves the end to
                        // UNKNOWN or to the closing parenthesis.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "OPTIMIZE");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // PARAMETERIZATION
                    case OptimizerHintKind.ParameterizationSimple:
                    case OptimizerHintKind.ParameterizationForced:
                        // For PARAMETERIZATION SIMPLE or FORCED, the end takes the mode word.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "PARAMETERIZATION");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // RECOMPILE
                    case OptimizerHintKind.Recompile:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "RECOMPILE");
                        break;
                    // ROBUST PLAN
                    case OptimizerHintKind.RobustPlan:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "ROBUST");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // SHRINKDB
                    case OptimizerHintKind.ShrinkDBPlan:
                        hint.PopulateTokenInformationFromToken(fragment, ref start, "SHRINKDB");
                        hint.ShiftFragmentEndForwardBy(1);
                        break;
                    // USE HINT (...)
                    case OptimizerHintKind.Unspecified:
                        // Under Unspecified, only a UseHintList is handled; any other hint of this
                        // kind is left untouched.
                        if (hint is UseHintList useHint)
                        {
                            useHint.PopulateTokenInformationFromToken(fragment, ref start, TSqlTokenType.Use);
                            // The hint ends at the closing parenthesis around its hint names,
                            // however many there are. For example, USE HINT ('A', 'B') ends at the
                            // parenthesis after 'B'.
                            TokenRange surroundingParentheses = useHint.Hints.SurroundingParentheses();
                            useHint.ShiftFragmentEndToToken(surroundingParentheses.End);
                            // The cursor jumps past the hint list, so the next hint's lookup
                            // resumes from the closing parenthesis and not from inside the list.
                            start = surroundingParentheses.End;
                        }
                        break;
                    // USE PLAN <plan>
                    case OptimizerHintKind.UsePlan:
                        // USE PLAN shares the USE token type with USE HINT; widening the end by
                        // two tokens takes in PLAN and the plan string.
                        hint.PopulateTokenInformationFromToken(fragment, ref start, TSqlTokenType.Use);
                        hint.ShiftFragmentEndForwardBy(2);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the end of an OPTIMIZE FOR hint. FOR UNKNOWN ends at UNKNOWN, while a list of
        /// variable values ends at the closing parenthesis around those pairs.
        /// </summary>
        public void FixUp(OptimizeForOptimizerHint fragment)
        {
            // FOR UNKNOWN has no value pairs, so the parenthesis lookup is skipped.
            if (fragment.IsForUnknown)
            {
                fragment.ShiftFragmentEndToToken("UNKNOWN");
                return;
            }
            TokenRange surroundingParentheses = fragment.Pairs.SurroundingParentheses();
            fragment.ShiftFragmentEndToToken(surroundingParentheses.End);
        }
    }
}
