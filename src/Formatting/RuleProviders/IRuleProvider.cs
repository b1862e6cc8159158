/*
 * Applies rules to one fragment type. Contravariance lets a provider for a base type serve its
 * subtypes.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.Formatting.RuleProviders
{
    internal interface IRuleProvider<in TFragmentType> where TFragmentType : TSqlFragment
    {
        void ProvideFor(TFragmentType fragment);
    }
}
