namespace UI_Engine
{
    /// <summary>
    /// Observable text setting. Its factory value is the param's Value text, or empty.
    /// </summary>
    internal class ObservableString : ObservableBean<string>
    {
        internal ObservableString(Param param, string value)
            : base(param, value, param.Value ?? "")
        {
        }
    }
}
