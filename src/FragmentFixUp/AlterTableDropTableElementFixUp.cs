/*
 * Moves the start of a dropped ALTER TABLE element back by one token, except for elements of type
 * NotSpecified or Period.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Format.Engine.Formatting.Helpers;

namespace Format.Engine.FragmentFixUp
{
    /// <summary>
    /// Fix up for <see cref="AlterTableDropTableElement"/> such as Drop column.
    /// </summary>
    internal class AlterTableDropTableElementFixUp : IFragmentFixUp<AlterTableDropTableElement>
    {
        public void FixUp(AlterTableDropTableElement fragment)
        {
            // For example, a dropped column starts one token earlier, while a dropped PERIOD keeps
            // its parsed start.
            if(fragment.TableElementType != TableElementType.NotSpecified && fragment.TableElementType != TableElementType.Period)
            {
                fragment.ShiftFragmentStartBackByOne();
            }
        }
    }
}
