/*
 * A Grid that grows one row or column at a time, with new rows and columns sized Auto by default.
 * Reading NextRow appends a row and returns its index, so a caller places each child by reading
 * the property once; the setter only resynchronises the counter with the rows already present.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UI_Engine.UI
{
    class DynamicGrid : Grid
    {
        #region Members
        /// <summary>
        /// Index that the next read of NextRow returns. It stays equal to RowDefinitions.Count as
        /// long as only NextRow adds rows.
        /// </summary>
        int nextRow;
        private readonly bool AutoRowHeight;
        private readonly bool AutoColumnWidth;
        #endregion

        #region Constructors

        /// <summary>
        /// The first argument makes new rows auto height, the second new columns auto width.
        /// </summary>
        internal DynamicGrid(bool autoRowHeight, bool autoColumnWidth)
        {
            AutoRowHeight = autoRowHeight;
            AutoColumnWidth = autoColumnWidth;
            this.ContextMenu = null;
            this.Margin = new Thickness(AppConsts.GROUP_MARGIN);
        }
        /// <summary>
        /// Default form: both new rows and new columns are Auto sized.
        /// </summary>
        public DynamicGrid() : this(true, true)
        {

        }
        #endregion

        #region AddColumn

        internal void AddColumn()
        {
            AddColumn(AutoColumnWidth);
        }
        /// <summary>
        /// Without Auto the ColumnDefinition keeps WPF's default width of one star, so it takes a
        /// share of the leftover space.
        /// </summary>
        internal void AddColumn(bool autoColumnWidth)
        {
            ColumnDefinition cd = new ColumnDefinition();
            if (autoColumnWidth)
            {
                cd.Width = GridLength.Auto;
            }
            this.ColumnDefinitions.Add(cd);
        }
        #endregion

        #region NextRow
        /// <summary>
        /// Every read has a side effect: it adds a row. Example: on a fresh grid, three reads
        /// return 0, 1 and 2 and leave three rows.
        /// </summary>
        internal int NextRow
        {
            get
            {
                RowDefinition rd = new RowDefinition();
                if (AutoRowHeight)
                {
                    rd.Height = GridLength.Auto;
                }
                this.RowDefinitions.Add(rd);
                return nextRow++;
            }
            set
            {
                // Only the current row count is accepted, so the counter can't skip ahead or
                // rewind; any other value throws.
                if (RowDefinitions.Count != value)
                {
                    throw new Exception("Invalid Value");
                }
                nextRow = RowDefinitions.Count;
            }
        }
        #endregion
    }
}
