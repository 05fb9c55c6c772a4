/*
 * Kinds of action that ILeafContainer.ApplyRule applies when a rule is evaluated.
 */
namespace UI_Engine
{
    internal enum ActionTypes
    {
        DISABLE,
        DISABLEALL,
        BLANK,
        CLEAR,
        SET,
        RANGE_MIN,
        RANGE_MAX,
        SELECT
    }
}
