namespace UI_Engine
{
    /// <summary>
    /// The id of an element: its own id, or the param id it refers to.
    /// </summary>
    internal class DxuId
    {
        internal string Id { get; private set; }

        internal DxuId(string id, bool isRef = false)
        {
            Id = id;
        }
    }
}
