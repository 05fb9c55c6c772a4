/*
 * Provides one shared context menu, with a notes entry and a reset-value entry, for elements that
 * implement IDxuElement. GetContextualMenu records the requesting element in notableElements under
 * its DxuId.Id, refreshes its tooltip through OnNoteChanged and returns the same ContextMenu
 * instance each time. Because the menu is shared, each handler finds its element when it runs,
 * through getParent, which climbs from a MenuItem to its ContextMenu and then to the
 * PlacementTarget, unwrapping HeaderGrid targets. When the menu opens, the first item's header
 * switches between add and edit text depending on whether the element already has a note.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Resources;
using System.Reflection;
using UI_Engine.CustomControls;

namespace UI_Engine.UI
{
    class DxuContextMenu
    {
        /// <summary>
        /// Single instance handed to every caller. Item order matters, because
        /// ContextualMenu_Opened relabels Items[0], which must stay the notes entry.
        /// </summary>
        private readonly ContextMenu ContextualMenu;
        /// <summary>
        /// Register runs on every call, so asking twice for the same element puts it in its list
        /// twice.
        /// </summary>
        internal ContextMenu GetContextualMenu(IDxuElement element)
        {
            Register(element);
            element.OnNoteChanged();
            return ContextualMenu;
        }
        /// <summary>
        /// Maps an element id to every element registered under it; several elements can share one
        /// id, so the value is a list.
        /// </summary>
        internal readonly Dictionary<string, List<IDxuElement>> notableElements = new Dictionary<string, List<IDxuElement>>();
        /// <summary>
        /// Builds the items in a fixed order, notes first and reset second. The reset header is
        /// read once from the XmlResources resource set; the notes header is replaced each time the
        /// menu opens.
        /// </summary>
        internal DxuContextMenu()
        {
            ContextualMenu = new ContextMenu();
            MenuItem addEditItem = new MenuItem() { Header = "Notes" };
            ContextualMenu.Items.Add(addEditItem);
            addEditItem.Click += AddEditNotesItem_Click;
            ResourceManager rm = new ResourceManager("UI_Engine.Properties.XmlResources", Assembly.GetExecutingAssembly());
            MenuItem resetValuesItem = new MenuItem() { Header = rm.GetString("resetValue") };
            ContextualMenu.Items.Add(resetValuesItem);
            resetValuesItem.Click += resetValuesItem_Click;
            ContextualMenu.Opened += ContextualMenu_Opened;
        }

        /// <summary>
        /// The first element seen for an id gets a new one-item list, and later elements with that
        /// id are appended, so no list in the dictionary is ever empty.
        /// </summary>
        public void Register(IDxuElement element)
        {
            if (notableElements.ContainsKey(element.DxuId.Id))
            {
                notableElements[element.DxuId.Id].Add(element);
            }
            else
            {
                List<IDxuElement> list = new List<IDxuElement>();
                list.Add(element);
                notableElements.Add(element.DxuId.Id, list);
            }
        }

        /// <summary>
        /// Here sender is the menu itself. If no IDxuElement is found behind the placement target,
        /// the header keeps the text from the previous opening.
        /// </summary>
        private void ContextualMenu_Opened(object sender, RoutedEventArgs e)
        {
            IDxuElement element = getParent(sender as ContextMenu);
            if (element != null)
            {
                // A note that is null, empty or only whitespace counts as absent and gives the add
                // text; any other note gives the edit text.
                if (String.IsNullOrWhiteSpace(element.Note))
                {
                    (ContextualMenu.Items[0] as MenuItem).Header = Properties.XmlResources.addComment;
                }
                else
                {
                    (ContextualMenu.Items[0] as MenuItem).Header = Properties.XmlResources.editComment;
                }
            }
        }

        /// <summary>
        /// The user is asked to confirm before the element is checked, so a missing parent is
        /// reported only after the user answers Yes.
        /// </summary>
        private void resetValuesItem_Click(object sender, RoutedEventArgs e)
        {
            IDxuElement element = getParent(sender as MenuItem);
            if (DXMessageBox.Show(Properties.XmlResources.resetConfirmation, "DXU", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (element != null)
                {
                    element.ResetValue();
                }
                else
                {
                    MessageBox.Show("Parent Not found!!");
                }
            }
        }
        /// <summary>
        /// Opens a modal notes window owned by the main window and passes it the element's id and
        /// its Configuration.
        /// </summary>
        private static void AddEditNotesItem_Click(object sender, RoutedEventArgs e)
        {
            IDxuElement element = getParent(sender as MenuItem);
            if (element != null)
            {
                AddEditNotesWindow window = new AddEditNotesWindow();
                window.ElementID = element.DxuId.Id;
                window.Config = element.Config;
                window.NotesHeader.Text = String.Empty;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
            }
            else
            {
                MessageBox.Show("Parent Not found!!!!");
            }
        }
        /// <summary>
        /// Finds the element a menu acts on. Example: a click on a MenuItem recurses with its
        /// parent ContextMenu. If that menu's PlacementTarget is a HeaderGrid, viewNode is used
        /// when set, then pageNode, then nodeElement; otherwise the target itself is used. Any
        /// result that does not implement IDxuElement becomes null.
        /// </summary>
        private static IDxuElement getParent(UIElement element)
        {
            if (element == null)
            {
                return null;
            }
            // A MenuItem whose Parent is not a ContextMenu casts to null, so the recursive call
            // returns null.
            if (element is MenuItem)
            {
                Console.WriteLine("Element is Menu item");
                return getParent((element as MenuItem).Parent as ContextMenu);
            }
            if (element is ContextMenu)
            {
                UIElement parentElement = null;
                Console.WriteLine("Element is Context Menu");
                if ((element as ContextMenu).PlacementTarget is HeaderGrid)
                {
                    if ((((element as ContextMenu).PlacementTarget as HeaderGrid)).viewNode != null)
                    {
                        parentElement = ((element as ContextMenu).PlacementTarget as HeaderGrid).viewNode;
                    }else if (((element as ContextMenu).PlacementTarget as HeaderGrid).pageNode != null)
                    {
                        parentElement = ((element as ContextMenu).PlacementTarget as HeaderGrid).pageNode;
                    }
                    else
                    {
                        parentElement = ((element as ContextMenu).PlacementTarget as HeaderGrid).nodeElement;
                    }
                }
                else
                {
                    parentElement = (element as ContextMenu).PlacementTarget;
                }
                return parentElement as IDxuElement;
            }
            return null;
        }
    }
}
