/*
 * A float parameter bean whose factory value is parsed from param.Value by Utility.ParseFloat. The
 * constructor rejects any parameter not of FloatParam type.
 */
namespace UI_Engine
{
    internal class ObservableFloat : ObservableBean<float>
    {
        #region Constructors

        public ObservableFloat(Param param, float value)
            : base(param, value, Utility.ParseFloat(param.Value))
        {
            if (param == null || param.Type == null || param.Type != ParamType.FloatParam)
            {
                throw new InvalidXmlException("Cannot create float from type " + param.Type);
            }
        }

        #endregion
    }
}
