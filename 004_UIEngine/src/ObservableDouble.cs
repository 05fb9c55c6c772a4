/*
 * A double parameter bean whose factory value is parsed from param.Value by Utility.ParseDouble.
 * The constructor rejects any parameter not of DoubleParam type.
 */
namespace UI_Engine
{
    internal class ObservableDouble : ObservableBean<double>
    {
        #region Constructors

        public ObservableDouble(Param param, double value)
            : base(param, value, Utility.ParseDouble(param.Value))
        {
            if (param == null || param.Type == null || param.Type != ParamType.DoubleParam)
            {
                throw new InvalidXmlException("Cannot create double from type " + param.Type);
            }
        }

        #endregion
    }
}
