/*
 * A long parameter bean whose factory value is parsed from param.Value by Utility.ParseLong. The
 * constructor rejects any parameter not of LongParam type.
 */
namespace UI_Engine
{
    internal class ObservableLong : ObservableBean<long>
    {
        #region Constructors

        public ObservableLong(Param param, long value)
            : base(param, value, Utility.ParseLong(param.Value))
        {
            if (param == null || param.Type == null || param.Type != ParamType.LongParam)
            {
                throw new InvalidXmlException("Cannot create long from type " + param.Type);
            }
        }

        #endregion
    }
}
