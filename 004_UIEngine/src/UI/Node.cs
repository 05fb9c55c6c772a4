/*
 * Abstract tree item for one node of the tree view. It takes its id from the node's id attribute
 * and leaves tracking, notes, configuration and clearing to subclasses.
 */
using System.Windows.Controls;
using System.Xml;

namespace UI_Engine.UI
{
    abstract class Node : TreeViewItem, IDxuElement, ITrackable
    {
        private readonly Configuration _config;

      
        public DxuId DxuId { get; private set; }
        public string Notes { get; set; }
        private LeafElements GridContents;
        public Node(XmlNode node, Configuration config)
        {
            // A node without an id attribute throws here.
            DxuId = new DxuId(node.Attributes["id"].Value, false);
        }
        #region ITrackable

        public abstract bool IsRevised { get; }
     

        public abstract void ResetValue();
        

        public abstract void UndoChanges();
       

        #endregion
        #region IDxuElement

        public abstract string Note { get; }
       

        public abstract void OnNoteChanged();
        

        #endregion

        public abstract Configuration Config
        {
            get;
        }

        public abstract void ClearValueAction();

    }




}
