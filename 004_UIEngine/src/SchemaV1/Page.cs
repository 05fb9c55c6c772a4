/*
 * A tab page built from one view XML node. Its header shows the node's label, a context menu and a
 * comment icon. Its content is a Nodes grid if any child element is named DxuSchema.Node, and a
 * LeafElements grid otherwise. Notes are read from the shared Configuration by id, and the
 * header's icon and tooltip are synced with them on load and whenever OnNoteChanged is called.
 * Reset, undo and revision checks are delegated to the trackable element found in the content.
 */
using System;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using UI_Engine.CustomControls;
using UI_Engine.UI;

namespace UI_Engine.SchemaV1
{
	internal class Page : TabItem, IDxuElement, ITrackable
	{
		private readonly global::UI_Engine.Configuration _config;

		public DxuId DxuId { get; private set; }
		public string Notes { get; set; }

		private Page(string id, global::UI_Engine.Configuration config)
		{
			DxuId = new DxuId(id, false);
			_config = config;
			Loaded += new RoutedEventHandler(Page_Loaded);
			Margin = new Thickness(0);
			Padding = new Thickness(5);
		}

		/// <summary>
		/// Requires an id attribute on the node. The header's context menu is built from this page.
		/// </summary>
		public Page(XmlNode node, global::UI_Engine.Configuration config)
			: this(node.Attributes["id"].Value, config)
		{
			ViewHeader hd = new ViewHeader();
			hd.HeaderGrid.ContextMenu = _config.ContextMenu.GetContextualMenu(this);
			hd.Label.Text = I18N.GetLabel(node);
			hd.HeaderGrid.pageNode = this;

			this.Header = hd;

			// A node with no children leaves Content null.
			if (node.HasChildNodes)
				this.Content = populateNodesOrElements(node.ChildNodes);
		}

		#region Notes

		void Page_Loaded(object sender, RoutedEventArgs e)
		{
			OnNoteChanged();
		}

		DynamicGrid populateNodesOrElements(XmlNodeList childrenOfView)
		{
			if (childrenOfView != null && childrenOfView.Count > 0)
			{
				bool nodeFlag = false;
				// A single matching child anywhere in the list is enough to choose Nodes over
				// LeafElements.
				foreach (var child in childrenOfView)
				{
					if (String.Equals(((XmlNode)child).Name, DxuSchema.Node))
					{
						nodeFlag = true;
						break;
					}
				}
				if (nodeFlag)
				{
					return new Nodes(childrenOfView, _config);
				}
				return new LeafElements(childrenOfView, _config);
			}
			return null;
		}

		#endregion Notes
		#region Reset and Undo

		/// <summary>
		/// The cast gives null unless Content is a UI.Nodes. When the lookup returns null,
		/// IsRevised is false and both reset methods do nothing.
		/// </summary>
		ITrackable ChildElement { get { return Search.TrackableInUI(Content as UI.Nodes); } }
		public bool IsRevised
		{
			get
			{
				var child = ChildElement;
				return child != null && child.IsRevised;
			}
		}
		public void ResetValue()
		{
			var child = ChildElement;
			if (child != null) child.ResetValue();
		}
		public void UndoChanges()
		{
			var child = ChildElement;
			if (child != null) child.UndoChanges();
		}
		#endregion Reset and Undo

		#region IDxuElement Members

		public string Note
		{
			get
			{
				// Returns null when no note is stored for this id.
				if (_config.Notes.ContainsKey(DxuId.Id)) { return _config.Notes[DxuId.Id]; }
				return null;
			}
		}

		public void OnNoteChanged()
		{
			var viewHeader = Header as ViewHeader;
			if (viewHeader != null)
			{
				// Blank or whitespace-only notes count as no note: the tooltip is cleared and the
				// icon hidden.
				if (String.IsNullOrWhiteSpace(Note))
				{
					viewHeader.ToolTip = null;
					viewHeader.HideComment();
				}
				else
				{
					viewHeader.ToolTip = Note;
					viewHeader.ShowComment();
				}
			}
		}

		public global::UI_Engine.Configuration Config
		{
			get { return _config; }
		}

        public void ClearValueAction() { }
        #endregion
    }
}
