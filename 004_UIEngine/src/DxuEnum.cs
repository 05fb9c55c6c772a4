/*
 * An ordered list of enumeration entries with an id. Its label is looked up through the
 * configuration's I18N, with the id as the fallback. Replace keeps an entry at its position, and
 * Get hands out a copy of the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI_Engine
{
    /// <summary>
    /// A shared enumeration from the commons section; tables can add, relabel and remove entries.
    /// </summary>
    internal class DxuEnum
    {
        private readonly List<DxuEnumElement> elements = new List<DxuEnumElement>();
        private readonly Configuration config;

        internal string Id { get; private set; }
        /// <summary>
        /// If no label is found, the id itself is shown.
        /// </summary>
        internal string Label { get { return config.I18N.GetLabel(Id, Id); } }
        /// <summary>
        /// The copy means callers cannot add or remove entries through the array.
        /// </summary>
        internal DxuEnumElement[] Get { get { return elements.ToArray(); } }

        internal DxuEnum(string id, Configuration config)
        {
            Id = id;
            this.config = config;
        }

        internal void Add(DxuEnumElement element)
        {
            elements.Add(element);
        }

        internal void Remove(DxuEnumElement element)
        {
            // DxuEnumElement does not override Equals, so this removes that exact instance. It
            // does nothing when the instance is absent.
            elements.Remove(element);
        }

        internal void Replace(DxuEnumElement oldElement, DxuEnumElement newElement)
        {
            int index = elements.IndexOf(oldElement);
            // When oldElement is not in the list, nothing changes and newElement is not added.
            if (index != -1)
            {
                elements[index] = newElement;
            }
        }

        /// <summary>
        /// Null when no entry has this number.
        /// </summary>
        internal string GetValueLabel(long value)
        {
            // If two entries share a number, the earlier one's label is returned.
            DxuEnumElement element = elements.FirstOrDefault(x => x.Value == value);
            return element == null ? null : element.Label;
        }

        internal long GetFirstValue()
        {
            // On an empty list this throws ArgumentOutOfRangeException.
            return elements[0].Value;
        }
    }
}
