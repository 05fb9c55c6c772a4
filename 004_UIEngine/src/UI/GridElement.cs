/*
 * Lays out the "cell" children of a view element in a grid and grows its rows and columns to fit
 * each cell. Every cell receives the grid's ref id and the first "table" element found below the
 * node. The note, the revised flag, reset and undo all go through the bean that config.Values
 * holds under the ref id. When no such bean exists, they do nothing or report false.
 */
using System.Windows;
using System.Xml;

namespace UI_Engine.UI
{
    /// <summary>
    /// Cells laid out by their row and column over a table value; a click on a cell edits the row
    /// of that table whose union value is the cell's, with the editors of the "table" child.
    /// </summary>
    internal class GridElement : DynamicGrid, IBranchElement
    {
        private readonly Configuration _config;

        internal GridElement(XmlNode node, Configuration config)
        {
            _config = config;
            // The node must carry a ref attribute.
            DxuId = new DxuId(node.Attributes["ref"].Value, true);
            Label = config.I18N.GetLabel(DxuId.Id, null);
            // The search is depth first, so it may find a "table" inside a cell. It is null when
            // there is none.
            XmlNode tableNode = XmlUtility.FindNodeByName(node, "table");
            foreach (XmlNode cellNode in node.ChildNodes)
            {
                if (cellNode.NodeType == XmlNodeType.Element && string.Equals(cellNode.Name, "cell"))
                {
                    Cell cell = new Cell(DxuId.Id, cellNode, tableNode, config);
                    // Each read of NextRow is what adds a row here. Example: with no rows yet, a
                    // cell in row 2 causes three reads.
                    while (RowDefinitions.Count <= cell.Row)
                    {
                        _ = NextRow;
                    }
                    while (ColumnDefinitions.Count <= cell.Column)
                    {
                        // Columns grow the same way, one at a time, until index cell.Column
                        // exists.
                        AddColumn(false);
                    }
                    Children.Add(cell);
                }
            }
            // The tooltip is set again on Loaded, so a note recorded after construction also
            // shows.
            Loaded += (sender, e) => OnNoteChanged();
        }

        /// <summary>
        /// The bean is looked up on every access, so a value added to config.Values later is found.
        /// </summary>
        private Bean Bean
        {
            get
            {
                Bean bean;
                return _config.Values.TryGetValue(DxuId.Id, out bean) ? bean : null;
            }
        }

        public string Label { get; private set; }
        public DxuId DxuId { get; private set; }
        public Configuration Config { get { return _config; } }
        /// <summary>
        /// This is null when the id has no note.
        /// </summary>
        public string Note { get { return _config.Notes.ContainsKey(DxuId.Id) ? _config.Notes[DxuId.Id] : null; } }

        public void OnNoteChanged()
        {
            ToolTip = Note;
        }

        public void ClearValueAction()
        {
        }

        public bool IsRevised { get { return Bean != null && Bean.IsRevised; } }

        public void ResetValue()
        {
            if (Bean != null) Bean.ResetValue();
        }

        public void UndoChanges()
        {
            if (Bean != null) Bean.UndoChanges();
        }
    }
}
