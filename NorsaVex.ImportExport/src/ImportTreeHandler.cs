/*
 * Connects a WinForms TreeView to MainGuiHandler.Instance, which does the actual work for each
 * tree action. Selecting a client node shows it, and renames go through the handler, which returns
 * a replacement node. The context menu is rebuilt on every popup from the node under the last
 * mouse press. Client nodes are direct children of the first root node (topnode), and delete,
 * copy, update and rename act on mouseNode, which TreeMouseDown records before the menu opens. The
 * class also collects checked MeasurementTag nodes, looks nodes up by full path and loads a
 * .cxport configuration file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NorsaVex.ImportExport.IOCore;
using Environment = System.Environment;

namespace NorsaVex.ImportExport
{
	public class ImportTreeHandler
	{
		#region Delegate

		public delegate void PdauTreeEventHandler(string vector);

		#endregion

		private readonly TreeNode topnode;
		private readonly TreeView tree;
		private readonly MenuItem exportmenu;
		private readonly MenuItem importmenu;
		private readonly MenuItem validatemenu;
		private MenuItem delmenu;
		private MenuItem renamemenu;
		private MenuItem updateclient;
		private MenuItem copyMenu;
		private TreeNode mouseNode;
		private TreeNode selected;

		public ImportTreeHandler(TreeView tree)
		{
			this.tree = tree;
			this.tree.AfterSelect += TreeAfterSelect;

			this.tree.MouseDown += TreeMouseDown;
			this.tree.ContextMenu = new ContextMenu();
			this.tree.ContextMenu.Popup += ContextMenu_Popup;

			this.tree.LabelEdit = true;
			this.tree.BeforeLabelEdit += TreeBeforeLabelEdit;
			this.tree.AfterLabelEdit += TreeAfterLabelEdit;

			exportmenu = new MenuItem("Save (Export) Configuration", ExportClick);
			importmenu = new MenuItem("Load (Import) Configuration", ImportClick);
			validatemenu = new MenuItem("Validate Configuration", ValidateClick);
			delmenu = new MenuItem("Delete", DelclientClick);
			// Needs at least one root node when constructed, since tree.Nodes[0] is read. The
			// delete item built above is built again on each popup.
			topnode = tree.Nodes[0];
		}

		/// <summary>
		/// Only ImportNode selections reach ShowClient; selecting the root or other nodes does
		/// nothing.
		/// </summary>
		private static void TreeAfterSelect(object sender, TreeViewEventArgs e)
		{
            if (e.Node is ImportNode) MainGuiHandler.Instance.ShowClient(e.Node as ImportNode);
		}

		private void TreeAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Cancel the label edit action, inform the editor.
			e.CancelEdit = true;
            // The edit is always cancelled first, so the TreeView never applies the typed text
            // itself; a rename only shows when RenameClient returns a new node.
            if (e.Node is ImportNode)
            {
                ImportNode oldNode = e.Node as ImportNode;
                ImportNode renamedNode = MainGuiHandler.Instance.RenameClient(oldNode, e.Label);
                if (renamedNode == null)
                {
                    e.CancelEdit = true;
                }
                else
                {
                    // The replacement keeps the old position: a client at index 2 is removed and
                    // its new node is inserted at index 2, so sibling order is unchanged.
                    int i = topnode.Nodes.IndexOf(oldNode);
                    topnode.Nodes.Remove(oldNode);
                    topnode.Nodes.Insert(i, renamedNode);
                }
            }				
		}

		private static void TreeBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Cancel the label edit action unless the editor may rename the node; set once, as a
			// cancel ends the edit at once.
			//Only nodes which is not root or subclasses
            ImportNode node = e.Node as ImportNode;
            // The root and any node that is not an ImportNode cannot be edited; ImportNodes can be
            // edited only when CanEdit allows it.
            e.CancelEdit = node == null || !MainGuiHandler.Instance.CanEdit(node);
		}

		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			// Clearing first stops items from earlier popups from piling up; a press on empty
			// space leaves MouseObject null and the menu empty.
			tree.ContextMenu.MenuItems.Clear();
			if (MouseObject == tree.Nodes[0])
			{

				List<MenuItem> items = MainGuiHandler.Instance.TopNodeMenuItems(MouseObject as TreeNode);
                items.Add(exportmenu);
                items.Add(importmenu);
                items.Add(validatemenu);
                tree.ContextMenu.MenuItems.AddRange(items.ToArray());
			}
            else if (MouseObject is ImportNode)
			{
				ImportNode c = MouseObject as ImportNode;
				List<MenuItem> items = MainGuiHandler.Instance.ContextMenuItems(c);

				if (items.Count > 0)
				{
					tree.ContextMenu.MenuItems.AddRange(items.ToArray());
                    // Delete, Rename, Copy and Update are offered only for direct children of
                    // topnode, and only when the handler returned at least one item of its own.
                    if (c.Parent == topnode)
                    {
                        delmenu = new MenuItem("Delete", DelclientClick);
                        tree.ContextMenu.MenuItems.Add(delmenu);
                        renamemenu = new MenuItem("Rename", RenameClick);
                        tree.ContextMenu.MenuItems.Add(renamemenu);

                        copyMenu = new MenuItem("Copy", CopyClientClick);
                        tree.ContextMenu.MenuItems.Add(copyMenu);

                        updateclient = new MenuItem("Update", UpdateClientClick);
                        tree.ContextMenu.MenuItems.Add(updateclient);
                    }						
				}					
			}
		}

		/// <summary>
		/// Plain storage, not tied to tree.SelectedNode.
		/// </summary>
		public TreeNode SelectedNode
		{
			get { return selected; }
			set { selected = value; }
		}

		/// <summary>
		/// Sets the check state on every node in the collection and, recursively, on all its
		/// descendants.
		/// </summary>
		private void Setcheck(TreeNodeCollection nodes, bool check)
		{
			foreach (TreeNode node in nodes)
			{
				node.Checked = check;
				if (node.Nodes != null) Setcheck(node.Nodes, check);
			}
		}

		public TreeNode GetImportNode(string fullstring)
		{
			return Checksons(topnode, fullstring);            
		}

		/// <summary>
		/// Searches depth first and returns the first node whose FullPath matches. On no match a
		/// call returns its own node, so GetImportNode returns topnode when nothing matches.
		/// </summary>
		private static TreeNode Checksons(TreeNode node, string fullstring)
		{
			if (node.FullPath == fullstring) return node;
			if (node.Nodes != null)
			{
				foreach (TreeNode n in node.Nodes)
				{
					TreeNode found = Checksons(n, fullstring);
					if (found.FullPath == fullstring) return found;
				}
			}
			return node;
		}

		internal List<MeasurementTag> GetCheckedNodes()
		{
			List<MeasurementTag> tags = new List<MeasurementTag>();
			// Only nodes below topnode are scanned; topnode's own check state and tag are ignored.
			if (topnode.Nodes != null) tags.AddRange(Getchecked(topnode.Nodes));
            return tags;
		}

		/// <summary>
		/// Collects every checked node tagged with a MeasurementTag at any depth, also below an
		/// unchecked node; the result is in depth-first order.
		/// </summary>
		private static List<MeasurementTag> Getchecked(TreeNodeCollection nodes)
		{
			List<MeasurementTag> tags = new List<MeasurementTag>();
			foreach (TreeNode node in nodes)
			{
                if (node.Checked && node.Tag is MeasurementTag) tags.Add(node.Tag as MeasurementTag);
				if (node.Nodes != null) tags.AddRange(Getchecked(node.Nodes));
			}
            return tags;
		}

		internal void AddInTree(TreeNode node)
		{
			// Inserting at Count appends the node after the existing clients.
			topnode.Nodes.Insert(topnode.Nodes.Count, node);
		}

		internal void ClearNodes()
		{
			while (topnode.Nodes.Count > 0) topnode.Nodes.Remove(topnode.Nodes[0]);
		}

		private static void ExportClick(object sender, EventArgs arg)
		{
			MainGuiHandler.Instance.SaveConfiguration();
		}

        private static void ValidateClick(object sender, EventArgs arg)
        {
            MainGuiHandler.Instance.PreValidate();
        }

	    private void ImportClick(object sender, EventArgs arg)
		{
			// Create an instance of the open file dialog box.
			OpenFileDialog openFileDialog1 = new OpenFileDialog
			{
				Filter = "Compass Import Export Setup files (*.cxport)|*.cxport",
				Multiselect = false,
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
			};

			// Process input if the user clicked OK.
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// With the selection handler detached, node changes made by SetConfiguration
					// do not call ShowClient during loading.
					tree.AfterSelect -= TreeAfterSelect;
					string filePath = openFileDialog1.FileName;
					ImportExportDefinition definition = ClientSetup.LoadBinaryDocument(filePath) as ImportExportDefinition;

					if (definition != null)
                    {
                        // Each loaded importer's name is written to the log as a warning.
                        foreach (ImportClient cl in definition.Importers)
                            MainGuiHandler.Instance.Logger.ReportWarning("loaded " + cl.Name, null);
                        MainGuiHandler.Instance.SetConfiguration(definition);
						MainGuiHandler.Instance.ConfigFile = filePath;
					}
				}
				catch (Exception exception)
				{
					// A failed load is only logged; the tree and ConfigFile stay as they were
					// unless SetConfiguration had already run.
					MainGuiHandler.Instance.Logger.ReportWarning("Failed to initialize Configuration: " + exception.Message + " - "
																 + exception.StackTrace, exception);
				}
				finally
				{
					// Removing before adding leaves exactly one subscription, whether or not the
					// try block detached it.
					tree.AfterSelect -= TreeAfterSelect;
					tree.AfterSelect += TreeAfterSelect;
				}
			}
		}

		private void DelclientClick(object sender, EventArgs arg)
		{
            // The handler is told about the deletion before the node leaves the tree; mouseNode is
            // the client that was right-clicked.
            MainGuiHandler.Instance.DeleteClient(mouseNode as ImportNode);
			topnode.Nodes.Remove(mouseNode);
		}

        private void UpdateClientClick(object sender, EventArgs arg)
        {
            MainGuiHandler.Instance.UpdateSingleSheet(mouseNode as ImportNode);
		}

        //Copying a selected node, made for adding several clients with the same device etc. 
        private void CopyClientClick(object sender, EventArgs arg)
        {
            TreeNode node = MainGuiHandler.Instance.CopyClient(mouseNode as ImportNode);
            // A node is appended only if CopyClient returned one, but CopyFilter is called in both
            // cases with the result cast to ImportNode.
            if (node != null) topnode.Nodes.Add(node);
			MainGuiHandler.Instance.CopyFilter(node as ImportNode);
		}

		private void RenameClick(object sender, EventArgs arg)
		{
			// BeginEdit starts the same path as a user edit: TreeBeforeLabelEdit, then
			// TreeAfterLabelEdit.
			if (mouseNode != null) mouseNode.BeginEdit();
		}


		/// <summary>
		/// Exposes mouseNode as an object; ContextMenu_Popup compares it with the root and
		/// type-tests it.
		/// </summary>
		internal object MouseObject
		{
			get { return mouseNode; }
		}

		private void TreeMouseDown(object sender, MouseEventArgs e)
		{
            // Updated on every mouse button press, so the right-click that opens the menu sets the
            // node the menu acts on. GetNodeAt gives null over empty space.
            mouseNode = tree.GetNodeAt(e.X, e.Y);            
		}
	}
}
