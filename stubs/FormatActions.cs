// Stand-in for the maker's options library: the format-action types that the usage report reads.
namespace RedGate.SqlPrompt.Metadata.Options
{
    /// <summary>
    /// The alias-behaviour enum declares only None, so no other behaviour value exists here.
    /// </summary>
    public enum NormaliseColumnAliasBehaviour
    {
        None
    }

    public interface IFormatActions
    {
        bool FormatActionLayout { get; set; }

        bool FormatActionApplyCasing { get; set; }

        bool FormatActionInsertSemicolons { get; set; }

        bool FormatActionExpandWildCards { get; set; }

        bool FormatActionQualifyObjectNames { get; set; }

        bool FormatActionRemoveSquareBrackets { get; set; }

        bool FormatActionAddRemoveAsFromTableAlias { get; set; }

        bool FormatActionNormaliseColumnAlias { get; set; }

        bool FormatActionNUnicodeStrings { get; set; }

        NormaliseColumnAliasBehaviour ColumnAliasBehaviour { get; set; }
    }
}
