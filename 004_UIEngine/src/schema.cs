/*
 * The configuration's schema version; AddEditWindow unwraps union values differently for V1 and
 * V2.
 */
namespace UI_Engine
{
    public enum schema
    {
        V1, V2, UNKNOWN
    }
}
