/*
 * A dialog that shows a tree of ImportNode items with three-state checkboxes and returns the keys
 * of the checked nodes. The caller fills the tree with SelectAll or SetNodeSelection, passing a
 * key function kept in nodeKey. GetSelectedNodes walks the tree recursively, so one of those must
 * run first or topTreeNode and nodeKey are null. With the callback constructor, the user can type
 * a tag, get a new tree from the caller and see it replace the shown one, checked by the last
 * SetNodeSelection's keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.IOCore
{
    public class NodeFilter : Form

    {
        /// <summary>
        /// Root of the shown tree, set by SelectAll and SetNodeSelection and read by
        /// GetSelectedNodes.
        /// </summary>
        private ImportNode topTreeNode;
        /// <summary>
        /// Starts false, so the first double-click enlarges the tree.
        /// </summary>
        private bool isBig;      // form is big 
        private readonly string extension;
        /// <summary>
        /// Null when the one-argument constructor is used; the add controls are then hidden, so
        /// button1_Click cannot run from the form.
        /// </summary>
        private readonly AddNodeDelegate callbackentry;
        private Func<ImportNode, string> nodeKey;   // the caller's id key of a node
        private List<string> selectedPathes;       // the keys given to the last SetNodeSelection

        public delegate ImportNode AddNodeDelegate(string newTag);
        #region InitialiseComponent

        private System.Windows.Forms.GroupBox groupBox1;
        private NorsaVex.ImportExport.IOCore.ThreeStateTreeView treeView1;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.TextBox newTag;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components=null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.treeView1 = new NorsaVex.ImportExport.IOCore.ThreeStateTreeView();
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.newTag = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.treeView1);
            this.groupBox1.Location = new System.Drawing.Point(7, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(299, 399);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Tagname Selection ";
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Location = new System.Drawing.Point(14, 19);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(276, 374);
            this.treeView1.TabIndex = 0;
            this.treeView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeView1_DoubleClick);
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(21, 454);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(90, 26);
            this.OK.TabIndex = 4;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(207, 454);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(90, 26);
            this.Cancel.TabIndex = 5;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(21, 412);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(90, 26);
            this.addButton.TabIndex = 6;
            this.addButton.Text = "Add New Tag";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // newTag
            // 
            this.newTag.Location = new System.Drawing.Point(127, 416);
            this.newTag.Name = "newTag";
            this.newTag.Size = new System.Drawing.Size(170, 20);
            this.newTag.TabIndex = 7;
            // 
            // NodeFilter
            // 
            this.ClientSize = new System.Drawing.Size(309, 486);
            this.Controls.Add(this.newTag);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NodeFilter";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Data NodeFilter ";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        public NodeFilter(string keyExtension, AddNodeDelegate callback)
        {
            this.callbackentry = callback;
            this.extension = keyExtension;
            this.InitializeComponent();
            addButton.Visible = true;
            newTag.Visible = true;

        }
        public NodeFilter(string keyExtension)
        {
            this.extension = keyExtension;
            this.InitializeComponent();
            addButton.Visible = false;
            newTag.Visible = false;
        }
        /// <summary>
        /// Get Filtered Nodes to be used 
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectedNodes()
        {
            List<string> pathes = new List<string>();
            // The root is tested here because Getchecked only visits children. Only
            // CheckState.Checked counts, and a checked node with an empty key is left out.
            if (topTreeNode.CheckState == CheckState.Checked && nodeKey(topTreeNode) != string.Empty) pathes.Add(nodeKey(topTreeNode));
            if (topTreeNode.Nodes != null)pathes.AddRange(Getchecked(topTreeNode));
            return pathes;
        }

        /// <summary>
        /// Depth-first and parent before children, so the returned keys follow the tree from the
        /// top down. Indeterminate nodes add nothing themselves but are still descended into.
        /// </summary>
        private IEnumerable<string> Getchecked(TreeNode node)
        {
            List<string> checkedNodes = new List<string>();

            // The cast in foreach assumes every child is an ImportNode; any other TreeNode type
            // throws InvalidCastException.
            foreach (ImportNode childNode in node.Nodes)
            {
                if (childNode.CheckState == CheckState.Checked && nodeKey(childNode) != string.Empty) checkedNodes.Add(nodeKey(childNode));
                if (childNode.Nodes != null)
                    checkedNodes.AddRange(Getchecked(childNode));
            }

            return checkedNodes;
        }
        /// <summary>
        /// Does not set selectedPathes, so the add button does nothing until SetNodeSelection has
        /// been called.
        /// </summary>
        public void SelectAll(ImportNode selection, Func<ImportNode, string> key)
        {
            nodeKey = key;
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add(selection);
            topTreeNode = selection;
            topTreeNode.Expand();
            topTreeNode.CheckState = CheckState.Checked;
            topTreeNode.UpdateStateOfRelatedNodes();

         

        }

        /// <summary>
        /// Each node whose key is in pathes is checked and UpdateStateOfRelatedNodes runs on it;
        /// every other node is set Unchecked. Parents are handled before children, so a child's own
        /// state is written after its parent's update. Example: keys R→C, pathes {"C"}: R becomes
        /// Unchecked, then C Checked, then R is updated again at the end.
        /// </summary>
        public void SetNodeSelection(List<string> pathes, ImportNode selection, Func<ImportNode, string> key)
        {
            nodeKey = key;
            selectedPathes = pathes;
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add(selection);
            if (pathes.Contains(nodeKey(selection)))
            {
                selection.CheckState = CheckState.Checked;
                selection.UpdateStateOfRelatedNodes();
            }
            else
                selection.CheckState = CheckState.Unchecked;

            if (selection.Nodes != null)
                Setchecked(pathes, selection);

            topTreeNode = selection;
            // Runs once more on the root after all nodes have been set.
            topTreeNode.UpdateStateOfRelatedNodes();
        }

        private void Setchecked(ICollection<string> pathes, TreeNode node)
        {
            foreach (ImportNode childNode in node.Nodes)
            {
                if (pathes.Contains(nodeKey(childNode)))
                {
                    childNode.CheckState = CheckState.Checked;
                    childNode.UpdateStateOfRelatedNodes();
                }

                else
                    childNode.CheckState = CheckState.Unchecked;
                if (childNode.Nodes != null)
                    Setchecked(pathes, childNode);
            }
        }
        #region OK_Cancel Button Click

        private void OK_Click(object sender, EventArgs e)
        {
             // Setting DialogResult closes a form shown with ShowDialog.
             this.DialogResult = DialogResult.OK;
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion

        #region TreeView1
        /// <summary>
        /// Toggles between the designer layout and an enlarged one. The enlarged group box is 570
        /// high, more than the 486 client height, and is brought to the front so it covers the add,
        /// OK and Cancel buttons.
        /// </summary>
        private void treeView1_DoubleClick(object sender, MouseEventArgs e)
        {
            
            if (isBig)
            {
                groupBox1.Location = new System.Drawing.Point(7, 7);
                groupBox1.Size = new System.Drawing.Size(299, 399);
                treeView1.Location = new System.Drawing.Point(14, 19);
                treeView1.Size = new System.Drawing.Size(276, 374);
                isBig = false;
            }
            else
            {
                groupBox1.Location = new System.Drawing.Point(0, 0);
                groupBox1.Size = new System.Drawing.Size(309, 570);
                treeView1.Location = new System.Drawing.Point(7, 7);
                treeView1.Size = new System.Drawing.Size(302, 563);
                groupBox1.BringToFront();
                isBig = true;
            }
        }

        #endregion
        #region AddButton

        private void button1_Click(object sender, System.EventArgs e)
        {
            // An empty tag asks the caller for nothing.
            if (string.IsNullOrEmpty(newTag.Text))
                return;
            ImportNode addedtreeNode = callbackentry(newTag.Text);

            // A null from the callback leaves the shown tree unchanged.
            if (addedtreeNode != null)
            {
                // Only after SetNodeSelection has stored keys is the new tree shown.
                if (selectedPathes != null)
                {
                    // The clone keeps the caller's node out of this tree; the client's filter
                    // given to SetNodeSelection decides which nodes start checked.
                    SetNodeSelection(selectedPathes, addedtreeNode.Clone() as ImportNode, nodeKey);
                }
            }
        }

        #endregion

    }
}
