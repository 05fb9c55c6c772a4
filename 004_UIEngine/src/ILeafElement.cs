/*
 * An element holding one Bean and its Param; AddEditWindow turns CheckRules off while it loads
 * values.
 */
using UI_Engine.UI;

namespace UI_Engine
{
    internal interface ILeafElement : IBranchElement, ILableable
    {
        BeanContainer BeanContainer { get; }
        Bean Bean { get; }
        Param Param { get; }
        bool CheckRules { get; set; }
    }
}
