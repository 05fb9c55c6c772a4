using System.Collections.Generic;

namespace UI_Engine
{
    /// <summary>
    /// A shared structure from the commons section: the params of one table row.
    /// </summary>
    internal class DxuStruct
    {
        private readonly List<Param> members = new List<Param>();

        internal string Id { get; private set; }
        internal Param[] Get { get { return members.ToArray(); } }

        internal DxuStruct(string id)
        {
            Id = id;
        }

        internal void Add(Param param)
        {
            members.Add(param);
        }
    }
}
