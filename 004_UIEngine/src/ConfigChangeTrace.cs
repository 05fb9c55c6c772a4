namespace UI_Engine
{
    /// <summary>
    /// One changed setting, as listed to the user: the columns show in this order.
    /// </summary>
    public class ConfigChangeTrace
    {
        public string Name { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
