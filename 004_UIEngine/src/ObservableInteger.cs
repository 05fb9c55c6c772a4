/*
 * An integer parameter bean whose factory value is parsed from param.Value by Utility.ParseInt.
 * The constructor accepts IntegerParam or EnumsParam types.
 */
namespace UI_Engine
{
    internal class ObservableInteger : ObservableBean<int>
    {
        internal ObservableInteger(Param param, int value)
            : base(param, value, Utility.ParseInt(param.Value))
        {
            if (param == null || param.Type == null || (param.Type != ParamType.IntegerParam && param.Type != ParamType.EnumsParam))
            {
                throw new InvalidXmlException("Cannot create integer from type " + param.Type);
            }
        }
    }
}
