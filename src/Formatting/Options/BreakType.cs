/*
 * Line-breaking policies for lists, from ChopAlways to Never. They are numbered from 1, so the
 * default value 0 names none of them.
 */
namespace Format.Engine.Formatting.Options
{
    public enum BreakType
    {
        ChopAlways = 1,
        SimpleWrap = 2,
        ChopIfLong = 3,
        ChopIfLongOrMultipleItems = 4,
        ChopIfMultipleLines = 5,
        ChopIfLongOrMultipleLines = 6,
        Never = 7
    }
}
