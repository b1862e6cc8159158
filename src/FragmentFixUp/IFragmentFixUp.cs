using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Format.Engine.FragmentFixUp
{
    /// <summary>
    /// Implement this class if you need to do fragment fix-up before walking a fragment
    /// </summary>
    /// <typeparam name="TFragmentType">
    /// The type of fragment that you want the fix-up applied to.  Not that you MUST register your fix-up in
    /// FragmentFixUpFactoryProvider.FragmentFixUpFactories
    /// </typeparam>
    internal interface IFragmentFixUp<in TFragmentType> where TFragmentType : TSqlFragment
    {
        /// <summary>
        /// Runs before the fragment is walked and may change the fragment in place; an
        /// implementation only takes effect once it is registered in
        /// FragmentFixUpFactoryProvider.FragmentFixUpFactories.
        /// </summary>
        void FixUp(TFragmentType fragment);
    }
}
