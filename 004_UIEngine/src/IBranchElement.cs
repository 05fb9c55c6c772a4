/*
 * Extends IDxuElement with a read-only label that ILeafElement builds on.
 */
using UI_Engine.UI;

namespace UI_Engine
{
    internal interface IBranchElement : IDxuElement
    {
        string Label { get; }
    }
}
