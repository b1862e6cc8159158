/*
 * Tracks the chain of ancestor fragments during a tree walk. Before a child is pushed,
 * RemoveNonParentFragments pops every stacked fragment whose span does not contain it, which keeps
 * the stack an innermost-first ancestor chain. Popping records the last fragment and the last
 * statement left. Push and pop raise events for listeners. The query members search outward from
 * the top, and the parent variants skip the current fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Format.Engine.Formatting.Helpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleCollection
{
    internal sealed class FragmentStack
    {
        /// <summary>
        /// The top is the fragment being visited. Enumerating the stack yields it first, then its
        /// ancestors from nearest to farthest.
        /// </summary>
        private readonly Stack<TSqlFragment> _fragments = new Stack<TSqlFragment>();

        public TSqlFragment PreviousFragment { get; private set; }
        public TSqlStatement PreviousStatement { get; private set; }
        /// <summary>
        /// Skip(1) passes over the current fragment, so this is null while fewer than two fragments
        /// are stacked.
        /// </summary>
        public TSqlFragment Parent => _fragments.Skip(1).FirstOrDefault();
        public bool IsTopLevelStatement => ParentIsOfType<TSqlBatch>();
        /// <summary>
        /// Reference comparison of the batch's first statement with the current top fragment.
        /// </summary>
        public bool IsFirstStatementInBatch => CurrentBatch?.Statements?[0] == _fragments.Peek();
        public bool IsFirstBatch => Script.Batches[0] == CurrentBatch;
        public TSqlScript Script { get; private set; }
        public TSqlBatch CurrentBatch { get; private set; }
        public event Action<TSqlFragment> FragmentPushed;
        public event Action<TSqlFragment> FragmentPopped;

        /// <summary>
        /// True only when the top fragment is the first statement of a StatementList or BEGIN/END
        /// parent, or is the THEN or ELSE branch of an IF parent.
        /// </summary>
        public bool IsFirstStatementInBlock
        {
            get
            {
                var parent = Parent;
                if (parent is StatementList statementList)
                {
                    return statementList.Statements.First() == _fragments.Peek();
                }
                if (parent is BeginEndBlockStatement blockStatement)
                {
                    return blockStatement.StatementList.Statements.First() == _fragments.Peek();
                }
                if (parent is IfStatement ifStatement)
                {
                    var fragment = _fragments.Peek();
                    return (ifStatement.ThenStatement == fragment || ifStatement.ElseStatement == fragment);
                }
                return false;
            }
        }

        public void PushIfNotAlreadyOnTop(TSqlFragment fragment)
        {
            // The guard stops a fragment from being stacked twice when it is visited again. Script
            // and CurrentBatch are set on push and are not cleared on pop, so they keep the last
            // ones seen.
            if (Peek() != fragment)
            {
                _fragments.Push(fragment);
                if (fragment is TSqlScript sqlScript)
                {
                    Script = sqlScript;
                }
                if (fragment is TSqlBatch sqlBatch)
                {
                    CurrentBatch = sqlBatch;
                }
                OnFragmentPushed(fragment);
            }
        }

        /// <summary>
        /// Meant to be called with a child before that child is pushed, so that only its ancestors
        /// remain beneath it.
        /// </summary>
        public void RemoveNonParentFragments(TSqlFragment childFragment)
        {
            //Sometimes the indexes are inverted - if we get one of those, sort them out
            if (childFragment.LastTokenIndex < childFragment.FirstTokenIndex)
            {
                var temp = childFragment.FirstTokenIndex;
                childFragment.FirstTokenIndex = childFragment.LastTokenIndex;
                childFragment.LastTokenIndex = temp;
            }

            // A fragment without token positions cannot be tested for containment, so the stack is
            // left as it is.
            if (!childFragment.HasTokenInformation())
            {
                return;
            }

            //remove any fragments that are no longer parents
            TSqlFragment topFragment;
            // Example: with [SelectStatement, TSqlBatch, TSqlScript] stacked and the batch's next
            // statement as the child, the SELECT is popped and becomes both PreviousFragment and
            // PreviousStatement. The loop then stops because the batch contains the child.
            while ((topFragment = Peek()) != null && !topFragment.Contains(childFragment))
            {
                PreviousFragment = _fragments.Pop();
                OnFragmentPopped(PreviousFragment);
                if (PreviousFragment is TSqlStatement statementFragment)
                {
                    PreviousStatement = statementFragment;
                }
            }
        }

        public TFragment FirstOfType<TFragment>() where TFragment : TSqlFragment
        {
            // When nothing matches, the cast of null returns null.
            return (TFragment)FirstOfType(typeof(TFragment));
        }

        public TSqlFragment FirstOfType(params Type[] types)
        {
            // Unlike FirstParentOfType, this includes the current top fragment. It matches either
            // the exact type or a subclass of any given type.
            return _fragments.FirstOrDefault(fragment => IsDerivedType(types, fragment.GetType()));
        }

        public TSqlFragment FirstOfTypeOrThrow(params Type[] fragmentTypes)
        {
            var fragment = FirstOfType(fragmentTypes);
            if (fragment == null)
            {
                throw new ArgumentException("Could not find parent of type " + string.Join(", ", fragmentTypes.Select(t => t.Name)));
            }
            return fragment;
        }

        private bool ParentIsOfType<TFragment>() where TFragment : TSqlFragment
        {
            return Parent is TFragment;
        }

        public bool HasParentOfType<TFragment>() where TFragment : TSqlFragment
        {
            return _fragments.Skip(1).OfType<TFragment>().Any();
        }

        public TFragment FirstParentOfType<TFragment>() where TFragment : TSqlFragment
        {
            return _fragments.Skip(1).OfType<TFragment>().FirstOrDefault();
        }

        public TSqlFragment FirstParentOfType<TType1, TType2>() 
            where TType1 : TSqlFragment 
            where TType2 : TSqlFragment
        {
            return _fragments
                    .Skip(1)
                    .FirstOrDefault(fragment => fragment is TType1 || fragment is TType2);
        }

        public TSqlFragment FirstParentOfType(params Type[] types)
        {
            return _fragments.Skip(1).FirstOrDefault(fragment => IsDerivedType(types, fragment.GetType()));
        }

        private static bool IsDerivedType(Type[] types, Type derivedType)
        {
            return types.Any(type => derivedType == type || derivedType.IsSubclassOf(type));
        }

        /// <summary>
        /// Index 0 gives the direct parent and 1 the grandparent. Out-of-range indexes give null.
        /// </summary>
        public TSqlFragment ParentAtPosition(int index)
        {
            return _fragments.Skip(index+1).FirstOrDefault();
        }

        private TSqlFragment Peek()
        {
            // Returns null on an empty stack instead of letting Stack.Peek throw.
            if (_fragments.Any())
            {
                return _fragments.Peek();
            }
            return null;
        }

        private void OnFragmentPushed(TSqlFragment obj)
        {
            FragmentPushed?.Invoke(obj);
        }

        private void OnFragmentPopped(TSqlFragment obj)
        {
            FragmentPopped?.Invoke(obj);
        }
    }
}
