using System.Collections.Generic;

namespace UI_Engine
{
    /// <summary>
    /// The variants of a union param, sorted by the schema subclass into enums or params.
    /// </summary>
    internal abstract class DxuUnion
    {
        internal const string Enums = "enums";

        protected Configuration Config { get; private set; }
        internal string Id { get; private set; }
        internal readonly List<DxuEnum> enumElements = new List<DxuEnum>();
        internal readonly List<Param> paramElements = new List<Param>();

        internal DxuEnum[] Get { get { return enumElements.ToArray(); } }
        internal IEnumerable<Param> Params { get { return paramElements; } }

        protected DxuUnion(Param param, Configuration config)
        {
            Config = config;
            Id = param.Id;
        }
    }
}
