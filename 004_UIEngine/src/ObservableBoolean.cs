/*
 * A boolean parameter bean whose factory value is parsed from param.Value by Utility.ParseBool.
 * The constructor rejects any parameter not of BoolParam type.
 */
namespace UI_Engine
{
    internal class ObservableBoolean : ObservableBean<bool>
    {
        internal ObservableBoolean(Param param, bool originalValue)
            : base(param, originalValue, UI_Engine.Utility.ParseBool(param.Value))
        {
            if (param == null || param.Type == null || param.Type != ParamType.BoolParam)
            {
                throw new InvalidXmlException("Cannot create bool from type " + param.Type);
            }
        }
    }
}
