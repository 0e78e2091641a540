using System;
using System.Linq;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Tree node with a check state of three values: Checked, Unchecked or Indeterminate (some children checked).
    /// </summary>
    [Serializable]
    public class ThreeStateTreeNode : TreeNode
    {
        private CheckState checkState = CheckState.Unchecked;

        public ThreeStateTreeNode(string text)
            : base(text)
        {
        }

        public CheckState CheckState
        {
            get { return checkState; }
            set
            {
                checkState = value;
                Checked = value == CheckState.Checked;
            }
        }

        /// <summary>
        /// passes the state of this node to all its descendants, then sets each ancestor from its children
        /// </summary>
        public void UpdateStateOfRelatedNodes()
        {
            SetChildren(this);
            for (ThreeStateTreeNode parent = Parent as ThreeStateTreeNode; parent != null; parent = parent.Parent as ThreeStateTreeNode)
            {
                bool anyChecked = false, anyUnchecked = false;
                foreach (ThreeStateTreeNode child in parent.Nodes.OfType<ThreeStateTreeNode>())
                {
                    anyChecked |= child.CheckState != CheckState.Unchecked;
                    anyUnchecked |= child.CheckState != CheckState.Checked;
                }
                parent.CheckState = anyChecked && anyUnchecked ? CheckState.Indeterminate : (anyChecked ? CheckState.Checked : CheckState.Unchecked);
            }
        }

        private static void SetChildren(ThreeStateTreeNode node)
        {
            if (node.CheckState == CheckState.Indeterminate)
                return;
            foreach (ThreeStateTreeNode child in node.Nodes.OfType<ThreeStateTreeNode>())
            {
                child.CheckState = node.CheckState;
                SetChildren(child);
            }
        }
    }

    /// <summary>
    /// Tree view whose check boxes a user click sets to Checked or Unchecked, passing the state on to the related nodes.
    /// </summary>
    public class ThreeStateTreeView : TreeView
    {
        private bool updating;

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            ThreeStateTreeNode node = e.Node as ThreeStateTreeNode;
            if (updating || node == null || e.Action == TreeViewAction.Unknown)
                return;
            updating = true;
            try
            {
                node.CheckState = node.Checked ? CheckState.Checked : CheckState.Unchecked;
                node.UpdateStateOfRelatedNodes();
            }
            finally
            {
                updating = false;
            }
        }
    }
}
