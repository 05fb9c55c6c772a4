/*
 * ParamType names the kinds of parameter a Bean can hold, and AddEditWindow searches UnionParam
 * values for nested beans. EnumRangeType names five predefined enumeration ranges.
 */
namespace UI_Engine {
    internal enum ParamType
    {
        BoolParam,
        EnumsParam,
        IntegerParam,
        StringParam,
        UnionParam,
        UriParam,
        IpAddressParam,
        ArrayParam,
        Base64Param,
        BinHexParam,
        UnicodeParam,
        Pwd2Param,
        LongParam,
        FloatParam,
        DoubleParam,
        TimeParam,
        DateParam,
        DateTimeParam,
        SHA512PasswordParam
    }

    internal enum EnumRangeType
    {
        ANDROID_PREFERENCE_CLASS,
        WIFI_SECURITY,
        WIFI_EAP_METHOD,
        WIFI_PROVISIONING,
        WIFI_P2AUTH
    }
}
