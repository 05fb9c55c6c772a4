/*
 * Records whether DxuTable opened AddEditWindow to add a row or edit one.
 */
namespace UI_Engine
{
    internal enum AddEditType { Add, Edit }
}
