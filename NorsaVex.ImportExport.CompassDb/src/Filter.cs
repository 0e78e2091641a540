/*
 * Runs a modal filter dialog. The dialog gathers a tree of checked tag nodes, a set of machine
 * states 0–7, a list of measurement types, a measurement-id choice and two primary/adapted flags.
 * The constructor gets the state labels and the classic flag, and starts with every measurement
 * type and machine state checked. The caller then loads the tree through SelectAll or
 * SetNodeSelection, may preset the other choices through the property setters, shows the dialog,
 * and reads the result back through GetSelectedNodes and the properties. AdjustDesignerCode moves
 * the measurement checkboxes into one of two group boxes depending on the classic flag, but the
 * properties read each checkbox whether it is shown or not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.CompassDb
{
    /// <summary>
    /// Allow filtering the data by meas. Type, meas id and machine state
    /// </summary>
    public class Filter : Form
    {
        /// <summary>
        /// Root of the tag tree. Only SelectAll and SetNodeSelection assign it, so one of them must
        /// run before GetSelectedNodes, or that call will throw a NullReferenceException.
        /// </summary>
        private DBTreeNode topTreeNode;
        /// <summary>
        /// True while the tag tree is enlarged to cover the form. Each double-click on the tree
        /// flips it.
        /// </summary>
        private bool isBig;
        /// <summary>
        /// Chooses the classic layout. It also makes the CM checkbox map to XPCV instead of XPCM.
        /// It is fixed for the dialog's lifetime.
        /// </summary>
        private readonly bool isClassic;

        private GroupBox groupBox1;
        private GroupBox groupBox3;
        private CheckBox ms7;
        private CheckBox ms6;
        private CheckBox ms5;
        private CheckBox ms4;
        private CheckBox ms3;
        private CheckBox ms2;
        private CheckBox ms1;
        private CheckBox ms0;
        private Button noneMeas;
        private Button allMeas;
        private CheckBox dcMeas;
        private CheckBox cydcMeas;
        private CheckBox roMeas;
        private CheckBox rpmMeas;
        private CheckBox bpMeas;
        private CheckBox smaxMeas;
        private CheckBox minMeas;
        private CheckBox rmsMeas;
        private CheckBox resMeas;
        private CheckBox maxxyMeas;
        private CheckBox rdaMeas;
        private CheckBox maxMeas;
        private CheckBox lvMeas;
        private CheckBox csMeas;
        private CheckBox cyppMeas;
        private ThreeStateTreeView treeView1;
        private Button ok;
        private Button cancel;
        private GroupBox groupBox2;
        private CheckBox magnMeas;
        private CheckBox phaseMeas;
        private Button noneMS;
        private Button allMS;
        private CheckBox adapted;
        private CheckBox primary;
        private CheckBox svsMeas;
        private CheckBox msMeas;
        private GroupBox groupBox4;
        private GroupBox groupBox5;
        private Label label4;
        private NumericUpDown measurementIDCount;
        private RadioButton singleNo;
        private RadioButton allNo;
        private CheckBox apMeas;
        private CheckBox kiMeas;
        private CheckBox imMeas;
        private CheckBox diMeas;
        private CheckBox cmMeas;
        private CheckBox lpMeas;
        private CheckBox svMeas;
        private CheckBox bcuMeas;
        /// <summary>
        /// Never assigned, so Dispose skips it and the controls are disposed only through the
        /// form's own Controls collection.
        /// </summary>
        private readonly IContainer components = null;

        /// <summary>
        /// isClassic is set first because AdjustDesignerCode reads it. InitializeComponent must run
        /// before anything touches a control.
        /// </summary>
        public Filter(MachineState ms, bool classic)
        {
            isClassic = classic;
            InitializeComponent();
            // Moves the measurement checkboxes between groupBox3 and groupBox5, so it must come
            // after InitializeComponent has created both boxes.
            AdjustDesignerCode();
            // Defaults to everything selected. Property setters called after construction clear
            // these defaults before they apply their own values.
            AllMeas_Click(this, EventArgs.Empty);
            AllMS_Click(this, EventArgs.Empty);
            // Overwrites the designer's "MS n" captions with the caller's labels for states 0 to
            // 7. Each checkbox index matches the number that MachineStates returns.
            ms0.Text = ms.AsString(0);
            ms1.Text = ms.AsString(1);
            ms2.Text = ms.AsString(2);
            ms3.Text = ms.AsString(3);
            ms4.Text = ms.AsString(4);
            ms5.Text = ms.AsString(5);
            ms6.Text = ms.AsString(6);
            ms7.Text = ms.AsString(7);
        }

        /// <summary>
        /// Returns NodeKey for every node in CheckState.Checked, in pre-order (a parent before its
        /// children). Indeterminate nodes and nodes with an empty key are left out. An unchecked
        /// parent still has its checked descendants returned.
        /// </summary>
        public List<string> GetSelectedNodes()
        {
            List<string> list = new List<string>();
            // The root is tested on its own because Getchecked only looks at children.
            if (topTreeNode.CheckState == CheckState.Checked && topTreeNode.NodeKey != string.Empty)
                list.Add(topTreeNode.NodeKey);
            if (topTreeNode.Nodes != null)
                list.AddRange(Getchecked(topTreeNode));
            return list;
        }
        
        /// <summary>
        /// Walks the tree depth-first from a node's children and gathers the keys of fully checked,
        /// non-empty-key nodes. It uses the same rule as the root test in GetSelectedNodes.
        /// </summary>
        private static List<string> Getchecked(TreeNode node)
        {
            List<string> list = new List<string>();
            // The foreach casts each child to DBTreeNode, so a child of any other TreeNode type
            // throws InvalidCastException.
            foreach (DBTreeNode n in node.Nodes)
            {
                if (n.CheckState == CheckState.Checked && n.NodeKey != string.Empty)
                    list.Add(n.NodeKey);
                if (n.Nodes != null)
                    list.AddRange(Getchecked(n));
            }
            return list;
        }

        /// <summary>
        /// Replaces the tree contents with the given node, makes it the root, expands it and checks
        /// it. UpdateStateOfRelatedNodes is called after the state change.
        /// </summary>
        public void SelectAll(DBTreeNode selection)
        {
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add(selection);
            topTreeNode = selection;
            topTreeNode.Expand();
            topTreeNode.CheckState = CheckState.Checked;
            topTreeNode.UpdateStateOfRelatedNodes();
        }
        /// <summary>
        /// Rebuilds the tree from a saved list of keys. Every node whose NodeKey is in the list is
        /// checked and every other node is unchecked. For example, with keys {"A/B"}, only the node
        /// keyed "A/B" starts out checked.
        /// </summary>
        public void SetNodeSelection(List<string> pathes, DBTreeNode selection)
        {
            treeView1.Nodes.Clear();
            treeView1.Nodes.Add(selection);
            // List.Contains scans the whole list, so the walk costs about nodes × keys
            // comparisons.
            if (pathes.Contains(selection.NodeKey))
            {
                selection.CheckState = CheckState.Checked;
                selection.UpdateStateOfRelatedNodes();
            }
            else selection.CheckState = CheckState.Unchecked;
            if (selection.Nodes != null)
                Setchecked(pathes, selection);
            topTreeNode = selection;
            // Called on the root once more after every node has been given its explicit state.
            topTreeNode.UpdateStateOfRelatedNodes();
        }
        /// <summary>
        /// Same rule as the root in SetNodeSelection, applied recursively in pre-order, so a
        /// parent's state is set before its children's.
        /// </summary>
        private static void Setchecked(ICollection<string> pathes, TreeNode node)
        {
            foreach (DBTreeNode n in node.Nodes)
            {
                if (pathes.Contains(n.NodeKey))
                {
                    n.CheckState = CheckState.Checked;
                    n.UpdateStateOfRelatedNodes();
                }
                else n.CheckState = CheckState.Unchecked;
                if (n.Nodes != null)
                    Setchecked(pathes, n);
            }
        }

        /// <summary>
        /// Turns the checked boxes into database measurement names. Several boxes stand for whole
        /// groups, so the list can be much longer than the number of checked boxes.
        /// </summary>
        public List<MeasName> MeasNames
        {
            get
            {
                List<MeasName> l = new List<MeasName>();
                // Magnitude expands to 13 names and Phase to 12. Checking only Magn. and RMS gives
                // a 14-entry list.
                if (magnMeas.Checked)
                    l.AddRange(new[] {
                                    MeasName.XPXH2MA, MeasName.XPX1MA, MeasName.XPX2MA , MeasName.XPX3MA , MeasName.XPX4MA ,
                                    MeasName.XPX5MA , MeasName.XPX6MA , MeasName.XPX7MA , MeasName.XPX8MA , MeasName.XPX9MA ,
                                    MeasName.XPX10MA ,MeasName.XPXXMA ,MeasName.XPXYMA
                                  });
                if (phaseMeas.Checked)
                    l.AddRange(new[]
                                   {
                                       MeasName.XPX1PH, MeasName.XPX2PH , MeasName.XPX3PH , MeasName.XPX4PH , MeasName.XPX5PH ,
                                       MeasName.XPX6PH , MeasName.XPX7PH , MeasName.XPX8PH , MeasName.XPX9PH , MeasName.XPX10PH,
                                       MeasName.XPXXPH , MeasName.XPXYPH
                                   });
                if (smaxMeas.Checked)
                    l.Add(MeasName.XPSMAX);
                if (msMeas.Checked)
                    l.Add(MeasName.XPMS);
                if (svsMeas.Checked)
                    l.Add(MeasName.XPSVS);
                if (minMeas.Checked)
                    l.Add(MeasName.XPMINMEAS);
                if (maxMeas.Checked)
                    l.Add(MeasName.XPMAXMEAS);
                if (rmsMeas.Checked)
                    l.Add(MeasName.XPRMSMEAS);
                if (resMeas.Checked)
                    l.Add(MeasName.XPRESIDUAL);
                if (maxxyMeas.Checked)
                    l.Add(MeasName.XPMAXXY);
                if (rdaMeas.Checked)
                    l.Add(MeasName.XPRDA);
                if (lvMeas.Checked)
                    l.Add(MeasName.XPDDC);
                if (csMeas.Checked)
                    l.Add(MeasName.XPCYLP);
                if (cyppMeas.Checked)
                    l.Add(MeasName.XPCYPP);
                if (cydcMeas.Checked)
                    l.Add(MeasName.XPCYDC);
                if (roMeas.Checked)
                    l.Add(MeasName.XPRO);
                if (rpmMeas.Checked)
                    l.Add(MeasName.XPRPM);
                if (bpMeas.Checked)
                    l.Add(MeasName.XPBP);
                if (dcMeas.Checked)
                    l.Add(MeasName.XPDC);
                if (apMeas.Checked)
                    l.Add(MeasName.XPAP);
                if (imMeas.Checked)
                    l.Add(MeasName.XPIV);
                // The same checkbox yields XPCV in classic mode and XPCM otherwise.
                if (cmMeas.Checked)
                    l.Add(isClassic ? MeasName.XPCV : MeasName.XPCM);
                if (diMeas.Checked)
                    l.Add(MeasName.XPDI);
                if (lpMeas.Checked)
                    l.Add(MeasName.XPLP);
                if (kiMeas.Checked)
                    l.Add(MeasName.XPKI);
                if (svMeas.Checked)
                    l.Add(MeasName.XPPHONE);
                if (bcuMeas.Checked)
                    l.Add(MeasName.XPKURTH);
                return l;
            }
            // Clears every measurement box, then checks the box for each name. Names with no case
            // in ApplyMeas are ignored, and duplicates are harmless. Group names do not round-trip
            // one by one: setting [XPX3MA] checks Magn., and the getter then returns all 13
            // magnitude names.
            set
            {
                // Passing null as the sender is fine because NoneMeas_Click never reads its
                // arguments.
                NoneMeas_Click(null, EventArgs.Empty);
                foreach (MeasName mn in value)
                    ApplyMeas(mn);
            }
        }
        /// <summary>
        /// Returns the indexes of the checked state boxes in ascending order, from 0 to 7.
        /// </summary>
        public List<int> MachineStates
        {
            get
            {
                List<int> list = new List<int>();
                if (ms0.Checked) list.Add(0);
                if (ms1.Checked) list.Add(1);
                if (ms2.Checked) list.Add(2);
                if (ms3.Checked) list.Add(3);
                if (ms4.Checked) list.Add(4);
                if (ms5.Checked) list.Add(5);
                if (ms6.Checked) list.Add(6);
                if (ms7.Checked) list.Add(7);
                return list;
            }
            set
            {
                // Clears all eight boxes first, so states left out of the list end up unchecked.
                // Values outside 0–7 fall through the switch and are ignored.
                NoneMS_Click(null, EventArgs.Empty);
                foreach (int i in value)
                    switch (i)
                    {
                        case 0: ms0.Checked = true;
                            break;
                        case 1: ms1.Checked = true;
                            break;
                        case 2: ms2.Checked = true;
                            break;
                        case 3: ms3.Checked = true;
                            break;
                        case 4: ms4.Checked = true;
                            break;
                        case 5: ms5.Checked = true;
                            break;
                        case 6: ms6.Checked = true;
                            break;
                        case 7: ms7.Checked = true;
                            break;
                    }
            }
        }

        /// <summary>
        /// The spinner's Minimum is 1, so the getter is at least 1. Setting a value outside the
        /// spinner's Minimum..Maximum range throws ArgumentOutOfRangeException from
        /// NumericUpDown.Value.
        /// </summary>
        public int MeasurementIdSelection
        {
            get { return Convert.ToInt32(measurementIDCount.Value); }
            // The int converts to decimal exactly, so no rounding happens here.
            set { measurementIDCount.Value = Convert.ToDecimal(value); }
        }
        /// <summary>
        /// The designer checks neither radio button, so this reads false and the spinner stays
        /// enabled until the setter runs or the user picks one.
        /// </summary>
        public bool AllMeasurement
        {
            get { return allNo.Checked; }
            set
            {
                // Both buttons are set explicitly. Changing allNo raises AllNo_CheckedChanged,
                // which enables or disables the id spinner.
                allNo.Checked = value;
                singleNo.Checked = !value;
            }
        }
        /// <summary>
        /// In classic mode this box and the adapted box are removed from every container. They are
        /// not shown, but these properties still read and write them.
        /// </summary>
        public bool PrimaryMeas
        {
            get { return primary.Checked; }
            set { primary.Checked = value; }
        }
        public bool AdaptedMeas
        {
            get { return adapted.Checked; }
            set { adapted.Checked = value; }
        }

        //called from MeasNames
        private void ApplyMeas(MeasName mn)
        {
            // Maps one name to the checkbox that stands for it, the reverse of the MeasNames
            // getter. There is no default case, so an unknown name changes nothing.
            switch (mn)
            {
                case MeasName.XPRO: roMeas.Checked = true;
                    break;
                case MeasName.XPDDC: lvMeas.Checked = true;
                    break;
                case MeasName.XPRPM: rpmMeas.Checked = true;
                    break;
                case MeasName.XPMAXMEAS: maxMeas.Checked = true;
                    break;
                case MeasName.XPRDA: rdaMeas.Checked = true;
                    break;
                case MeasName.XPMAXXY: maxxyMeas.Checked = true;
                    break;
                case MeasName.XPRESIDUAL: resMeas.Checked = true;
                    break;
                case MeasName.XPRMSMEAS: rmsMeas.Checked = true;
                    break;
                case MeasName.XPMINMEAS: minMeas.Checked = true;
                    break;
                case MeasName.XPBP: bpMeas.Checked = true;
                    break;
                case MeasName.XPDC: dcMeas.Checked = true;
                    break;
                case MeasName.XPCYDC: cydcMeas.Checked = true;
                    break;
                case MeasName.XPCYPP: cyppMeas.Checked = true;
                    break;
                case MeasName.XPSMAX: smaxMeas.Checked = true;
                    break;
                case MeasName.XPSVS: svsMeas.Checked = true;
                    break;
                case MeasName.XPMS: msMeas.Checked = true;
                    break;
                case MeasName.XPCYLP: csMeas.Checked = true;
                    break;
                case MeasName.XPXH2MA:
                case MeasName.XPX1MA:
                case MeasName.XPX2MA:
                case MeasName.XPX3MA:
                case MeasName.XPX4MA:
                case MeasName.XPX5MA:
                case MeasName.XPX6MA:
                case MeasName.XPX7MA:
                case MeasName.XPX8MA:
                case MeasName.XPX9MA:
                case MeasName.XPX10MA:
                case MeasName.XPXXMA:
                // Any single magnitude harmonic checks the whole Magn. box.
                case MeasName.XPXYMA: magnMeas.Checked = true;
                    break;
                case MeasName.XPX1PH: 
                case MeasName.XPX2PH:
                case MeasName.XPX3PH:
                case MeasName.XPX4PH:
                case MeasName.XPX5PH:
                case MeasName.XPX6PH:
                case MeasName.XPX7PH:
                case MeasName.XPX8PH:
                case MeasName.XPX9PH:
                case MeasName.XPX10PH:
                case MeasName.XPXXPH:
                case MeasName.XPXYPH: phaseMeas.Checked = true;
                    break;
                case MeasName.XPAP: apMeas.Checked = true;
                    break;
                case MeasName.XPIV: imMeas.Checked = true;
                    break;
                case MeasName.XPCV: 
                // Both database variants share the CM checkbox, so a preset from either mode
                // restores the same box.
                case MeasName.XPCM: cmMeas.Checked = true;
                    break;
                case MeasName.XPDI: diMeas.Checked = true;
                    break;
                case MeasName.XPLP: lpMeas.Checked = true;
                    break;
                case MeasName.XPKI: kiMeas.Checked = true;
                    break;
                case MeasName.XPPHONE: svMeas.Checked = true;
                    break;
                case MeasName.XPKURTH: bcuMeas.Checked = true;
                    break;
            }
        }

        #region Events Handlers
        /// <summary>
        /// Checks every measurement box, including those hidden by the current layout, so the
        /// MeasNames getter right after construction also returns the hidden types.
        /// </summary>
        private void AllMeas_Click(object sender, EventArgs e)
        {
            magnMeas.Checked = true;
            phaseMeas.Checked= true;
            smaxMeas.Checked = true;
            msMeas.Checked = true;
            minMeas.Checked = true;
            maxMeas.Checked = true;
            rmsMeas.Checked = true;
            resMeas.Checked = true;
            maxxyMeas.Checked = true;
            rdaMeas.Checked = true;
            lvMeas.Checked = true;
            csMeas.Checked = true;
            cyppMeas.Checked = true;
            cydcMeas.Checked = true;
            roMeas.Checked = true;
            rpmMeas.Checked = true;
            bpMeas.Checked = true;
            dcMeas.Checked = true;
            svsMeas.Checked = true;
            apMeas.Checked = true;
            cmMeas.Checked = true;
            imMeas.Checked = true;
            kiMeas.Checked = true;
            lpMeas.Checked = true;
            diMeas.Checked = true;
            svMeas.Checked = true;
            bcuMeas.Checked = true;
        }
        /// <summary>
        /// ms6 and ms7 are invisible in the designer, but this still checks them, so MachineStates
        /// includes 6 and 7 by default.
        /// </summary>
        private void AllMS_Click(object sender, EventArgs e)
        {
            ms0.Checked = true;
            ms1.Checked = true;
            ms2.Checked = true;
            ms3.Checked = true;
            ms4.Checked = true;
            ms5.Checked = true;
            ms6.Checked = true;
            ms7.Checked = true;
        }
        private void NoneMS_Click(object sender, EventArgs e)
        {
            ms0.Checked = false;
            ms1.Checked = false;
            ms2.Checked = false;
            ms3.Checked = false;
            ms4.Checked = false;
            ms5.Checked = false;
            ms6.Checked = false;
            ms7.Checked = false;
        }
        private void NoneMeas_Click(object sender, EventArgs e)
        {
            magnMeas.Checked = false;
            phaseMeas.Checked = false;
            smaxMeas.Checked = false;
            msMeas.Checked = false;
            minMeas.Checked = false;
            maxMeas.Checked = false;
            rmsMeas.Checked = false;
            resMeas.Checked = false;
            maxxyMeas.Checked = false;
            rdaMeas.Checked = false;
            lvMeas.Checked = false;
            csMeas.Checked = false;
            cyppMeas.Checked = false;
            cydcMeas.Checked = false;
            roMeas.Checked = false;
            rpmMeas.Checked = false;
            bpMeas.Checked = false;
            dcMeas.Checked = false;
            svsMeas.Checked = false;
            apMeas.Checked = false;
            cmMeas.Checked = false;
            imMeas.Checked = false;
            kiMeas.Checked = false;
            lpMeas.Checked = false;
            diMeas.Checked = false;
            svMeas.Checked = false;
            bcuMeas.Checked = false;
        }
        /// <summary>
        /// The OK button has no DialogResult property of its own. Setting the form's DialogResult
        /// here ends a ShowDialog call with OK.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Closing after setting Cancel ends the dialog with that result.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// Double-clicking the tree toggles between the designer size and an enlarged view that
        /// covers the form.
        /// </summary>
        private void treeView1_DoubleClick(object sender, MouseEventArgs e)
        {
            if (isBig)
            {
                // These restore values must match the designer layout of groupBox1 and treeView1.
                groupBox1.Location = new Point(7, 7);
                groupBox1.Size = new Size(307, 140);
                treeView1.Location = new Point(14, 19);
                treeView1.Size = new Size(276, 115);
                isBig = false;
            }
            else
            {
                // The enlarged box is 309×570, taller than the 484-pixel client area, so its lower
                // part falls outside the visible form.
                groupBox1.Location = new Point(0, 0);
                groupBox1.Size = new Size(309, 570);
                treeView1.Location = new Point(7, 7);
                treeView1.Size = new Size(302, 563);
                // Needed so the enlarged box draws over the other group boxes. The restore branch
                // does not reset the z-order, which is harmless once the box is small again.
                groupBox1.BringToFront();
                isBig = true;
            }
        }
        #endregion

        /// <summary>
        /// InitializeComponent parents every measurement checkbox to groupBox5. This method shows
        /// one box and hides the other, then re-parents a subset of checkboxes into the shown box
        /// and repositions some of them.
        /// </summary>
        private void AdjustDesignerCode()
        {
            // Exactly one of the two measurement group boxes is visible.
            groupBox3.Visible = !isClassic;
            groupBox5.Visible = isClassic;
            if (!isClassic)
            {
                // Adding a control here removes it from groupBox5. After this branch, groupBox5
                // keeps only lpMeas, kiMeas, imMeas, diMeas and apMeas, and it stays hidden.
                groupBox3.Controls.Clear();
                groupBox3.Controls.Add(msMeas);
                groupBox3.Controls.Add(svsMeas);
                groupBox3.Controls.Add(rdaMeas);
                groupBox3.Controls.Add(lvMeas);
                groupBox3.Controls.Add(adapted);
                groupBox3.Controls.Add(primary);
                groupBox3.Controls.Add(phaseMeas);
                groupBox3.Controls.Add(minMeas);
                groupBox3.Controls.Add(maxxyMeas);
                groupBox3.Controls.Add(maxMeas);
                groupBox3.Controls.Add(magnMeas);
                groupBox3.Controls.Add(smaxMeas);
                groupBox3.Controls.Add(rpmMeas);
                groupBox3.Controls.Add(roMeas);
                groupBox3.Controls.Add(rmsMeas);
                groupBox3.Controls.Add(resMeas);
                groupBox3.Controls.Add(dcMeas);
                groupBox3.Controls.Add(cyppMeas);
                groupBox3.Controls.Add(cydcMeas);
                groupBox3.Controls.Add(csMeas);
                groupBox3.Controls.Add(bpMeas);
                groupBox3.Controls.Add(svMeas);
                groupBox3.Controls.Add(bcuMeas);
                groupBox3.Controls.Add(cmMeas);
                groupBox3.Controls.Add(noneMeas);
                groupBox3.Controls.Add(allMeas);
                groupBox3.Location = new Point(7, 264);
                groupBox3.Name = "groupBox3";
                groupBox3.Size = new Size(306, 130);
                groupBox3.TabIndex = 2;
                groupBox3.TabStop = false;
                groupBox3.Text = "MeasurementType Selection";

                // These three boxes carry groupBox5 coordinates from the designer, so they are
                // moved into a fourth column at x=190, on the same rows as RES, RMS and RO.
                svMeas.Location = new Point(190, resMeas.Top);
                bcuMeas.Location = new Point(190, rmsMeas.Top);
                cmMeas.Location = new Point(190, roMeas.Top+1);
            }
            else
            {
                // Clearing groupBox5 detaches every checkbox. Those not added back, such as MIN,
                // MAX, RMS, RES, CS and BCU, have no parent and are not shown at all in classic
                // mode.
                groupBox5.Controls.Clear();
                groupBox5.Controls.Add(msMeas);
                groupBox5.Controls.Add(apMeas);
                groupBox5.Controls.Add(lpMeas);
                groupBox5.Controls.Add(diMeas);
                groupBox5.Controls.Add(imMeas);
                groupBox5.Controls.Add(cmMeas);
                groupBox5.Controls.Add(kiMeas);
                groupBox5.Controls.Add(svMeas);
                groupBox5.Controls.Add(phaseMeas);
                groupBox5.Controls.Add(magnMeas);
                groupBox5.Controls.Add(smaxMeas);
                groupBox5.Controls.Add(rpmMeas);
                groupBox5.Controls.Add(roMeas);
                groupBox5.Controls.Add(dcMeas);
                groupBox5.Controls.Add(bpMeas);
                groupBox5.Controls.Add(noneMeas);
                groupBox5.Controls.Add(allMeas);
                groupBox5.Location = new Point(7, 264);
                groupBox5.Name = "groupBox5";
                groupBox5.Size = new Size(297, 130);
                groupBox5.TabIndex = 2;
                groupBox5.TabStop = false;
                groupBox5.Text = "MeasurementType Selection (Classic Db)";

                // Lays out a fixed three-column grid, at x=14, 127 and 230, for the classic
                // subset. This replaces the designer positions.
                apMeas.Location = new Point(14, 17);
                bpMeas.Location = new Point(14, 32);
                cmMeas.Location = new Point(14, 48);
                dcMeas.Location = new Point(14, 63);
                diMeas.Location = new Point(14, 79);
                imMeas.Location = new Point(14, 95);
                msMeas.Location = new Point(14, 110);

                kiMeas.Location = new Point(127, 18);
                lpMeas.Location = new Point(127, 33);
                magnMeas.Location = new Point(127, 49);
                phaseMeas.Location = new Point(127, 64);
                roMeas.Location = new Point(127, 80);
                rpmMeas.Location = new Point(127, 95);

                smaxMeas.Location = new Point(230, 77);
                svMeas.Location = new Point(230, 92);
            }
        }

        /// <summary>
        /// The spinner is disabled while "All" is selected, because a single id only matters for
        /// the "Single" choice.
        /// </summary>
        private void AllNo_CheckedChanged(object sender, EventArgs e)
        {
            measurementIDCount.Enabled = !allNo.Checked;
        }

        /// <summary>
        /// Only disposes components when it exists. The base Form disposes the controls that are
        /// still in its Controls tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the controls with every measurement checkbox inside groupBox5, which starts
        /// hidden. Positions and parents set here for those checkboxes can be overridden by
        /// AdjustDesignerCode.
        /// </summary>
        private void InitializeComponent()
        {
            treeView1 = new ThreeStateTreeView();
            groupBox1 = new GroupBox();
            groupBox2 = new GroupBox();
            ms7 = new CheckBox();
            ms6 = new CheckBox();
            ms5 = new CheckBox();
            ms4 = new CheckBox();
            ms3 = new CheckBox();
            ms2 = new CheckBox();
            ms1 = new CheckBox();
            ms0 = new CheckBox();
            noneMS = new Button();
            allMS = new Button();
            groupBox3 = new GroupBox();
            msMeas = new CheckBox();
            svsMeas = new CheckBox();
            rdaMeas = new CheckBox();
            lvMeas = new CheckBox();
            adapted = new CheckBox();
            primary = new CheckBox();
            phaseMeas = new CheckBox();
            minMeas = new CheckBox();
            maxxyMeas = new CheckBox();
            maxMeas = new CheckBox();
            magnMeas = new CheckBox();
            smaxMeas = new CheckBox();
            rpmMeas = new CheckBox();
            roMeas = new CheckBox();
            rmsMeas = new CheckBox();
            resMeas = new CheckBox();
            dcMeas = new CheckBox();
            cyppMeas = new CheckBox();
            cydcMeas = new CheckBox();
            csMeas = new CheckBox();
            bpMeas = new CheckBox();
            noneMeas = new Button();
            allMeas = new Button();
            ok = new Button();
            cancel = new Button();
            groupBox4 = new GroupBox();
            label4 = new Label();
            measurementIDCount = new NumericUpDown();
            singleNo = new RadioButton();
            allNo = new RadioButton();
            groupBox5 = new GroupBox();
            svMeas = new CheckBox();
            lpMeas = new CheckBox();
            kiMeas = new CheckBox();
            imMeas = new CheckBox();
            diMeas = new CheckBox();
            cmMeas = new CheckBox();
            apMeas = new CheckBox();
            bcuMeas = new CheckBox();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox4.SuspendLayout();
            ((ISupportInitialize)measurementIDCount).BeginInit();
            groupBox5.SuspendLayout();
            SuspendLayout();
            // 
            // treeView1
            // 
            treeView1.CheckBoxes = true;
            treeView1.Location = new Point(14, 19);
            treeView1.Name = "treeView1";
            treeView1.Size = new Size(276, 115);
            treeView1.TabIndex = 0;
            treeView1.MouseDoubleClick += treeView1_DoubleClick;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(treeView1);
            groupBox1.Location = new Point(7, 7);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(307, 140);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Tagname Selection ";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(ms7);
            groupBox2.Controls.Add(ms6);
            groupBox2.Controls.Add(ms5);
            groupBox2.Controls.Add(ms4);
            groupBox2.Controls.Add(ms3);
            groupBox2.Controls.Add(ms2);
            groupBox2.Controls.Add(ms1);
            groupBox2.Controls.Add(ms0);
            groupBox2.Controls.Add(noneMS);
            groupBox2.Controls.Add(allMS);
            groupBox2.Location = new Point(7, 153);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(306, 106);
            groupBox2.TabIndex = 1;
            groupBox2.TabStop = false;
            groupBox2.Text = "Machine State Selection";
            // 
            // ms7
            // 
            ms7.AutoSize = true;
            ms7.Location = new Point(127, 78);
            ms7.Name = "ms7";
            ms7.Size = new Size(51, 17);
            ms7.TabIndex = 10;
            ms7.Text = "MS 7";
            ms7.UseVisualStyleBackColor = true;
            ms7.Visible = false;
            // 
            // ms6
            // 
            ms6.AutoSize = true;
            ms6.Location = new Point(127, 60);
            ms6.Name = "ms6";
            ms6.Size = new Size(51, 17);
            ms6.TabIndex = 9;
            ms6.Text = "MS 6";
            ms6.UseVisualStyleBackColor = true;
            ms6.Visible = false;
            // 
            // ms5
            // 
            ms5.AutoSize = true;
            ms5.Location = new Point(127, 42);
            ms5.Name = "ms5";
            ms5.Size = new Size(51, 17);
            ms5.TabIndex = 8;
            ms5.Text = "MS 5";
            ms5.UseVisualStyleBackColor = true;
            // 
            // ms4
            // 
            ms4.AutoSize = true;
            ms4.Location = new Point(127, 24);
            ms4.Name = "ms4";
            ms4.Size = new Size(51, 17);
            ms4.TabIndex = 7;
            ms4.Text = "MS 4";
            ms4.UseVisualStyleBackColor = true;
            // 
            // ms3
            // 
            ms3.AutoSize = true;
            ms3.Location = new Point(14, 78);
            ms3.Name = "ms3";
            ms3.Size = new Size(51, 17);
            ms3.TabIndex = 6;
            ms3.Text = "MS 3";
            ms3.UseVisualStyleBackColor = true;
            // 
            // ms2
            // 
            ms2.AutoSize = true;
            ms2.Location = new Point(14, 60);
            ms2.Name = "ms2";
            ms2.Size = new Size(51, 17);
            ms2.TabIndex = 5;
            ms2.Text = "MS 2";
            ms2.UseVisualStyleBackColor = true;
            // 
            // ms1
            // 
            ms1.AutoSize = true;
            ms1.Location = new Point(14, 42);
            ms1.Name = "ms1";
            ms1.Size = new Size(51, 17);
            ms1.TabIndex = 4;
            ms1.Text = "MS 1";
            ms1.UseVisualStyleBackColor = true;
            // 
            // ms0
            // 
            ms0.AutoSize = true;
            ms0.Location = new Point(14, 24);
            ms0.Name = "ms0";
            ms0.Size = new Size(51, 17);
            ms0.TabIndex = 3;
            ms0.Text = "MS 0";
            ms0.UseVisualStyleBackColor = true;
            // 
            // noneMS
            // 
            noneMS.Location = new Point(226, 63);
            noneMS.Name = "noneMS";
            noneMS.Size = new Size(64, 19);
            noneMS.TabIndex = 1;
            noneMS.Text = "None";
            noneMS.UseVisualStyleBackColor = true;
            noneMS.Click += NoneMS_Click;
            // 
            // allMS
            // 
            allMS.Location = new Point(226, 37);
            allMS.Name = "allMS";
            allMS.Size = new Size(64, 20);
            allMS.TabIndex = 0;
            allMS.Text = "All";
            allMS.UseVisualStyleBackColor = true;
            allMS.Click += AllMS_Click;
            // 
            // groupBox3
            // 
            groupBox3.Location = new Point(7, 264);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(306, 130);
            groupBox3.TabIndex = 2;
            groupBox3.TabStop = false;
            groupBox3.Text = "MeasurementType Selection";
            // 
            // msMeas
            // 
            msMeas.AutoSize = true;
            msMeas.Location = new Point(14, 109);
            msMeas.Name = "msMeas";
            msMeas.Size = new Size(162, 17);
            msMeas.TabIndex = 29;
            msMeas.Text = "Machine State Measurement";
            msMeas.UseVisualStyleBackColor = true;
            // 
            // svsMeas
            // 
            svsMeas.AutoSize = true;
            svsMeas.Location = new Point(141, 95);
            svsMeas.Name = "svsMeas";
            svsMeas.Size = new Size(47, 17);
            svsMeas.TabIndex = 28;
            svsMeas.Text = "SVS";
            svsMeas.UseVisualStyleBackColor = true;
            // 
            // rdaMeas
            // 
            rdaMeas.AutoSize = true;
            rdaMeas.Location = new Point(76, 94);
            rdaMeas.Name = "rdaMeas";
            rdaMeas.Size = new Size(49, 17);
            rdaMeas.TabIndex = 17;
            rdaMeas.Text = "RDA";
            rdaMeas.UseVisualStyleBackColor = true;
            // 
            // lvMeas
            // 
            lvMeas.AutoSize = true;
            lvMeas.Location = new Point(14, 94);
            lvMeas.Name = "lvMeas";
            lvMeas.Size = new Size(39, 17);
            lvMeas.TabIndex = 15;
            lvMeas.Text = "LV";
            lvMeas.UseVisualStyleBackColor = true;
            // 
            // adapted
            // 
            adapted.AutoSize = true;
            adapted.Location = new Point(237, 89);
            adapted.Name = "adapted";
            adapted.Size = new Size(66, 17);
            adapted.TabIndex = 27;
            adapted.Text = "Adapted";
            adapted.UseVisualStyleBackColor = true;
            // 
            // primary
            // 
            primary.AutoSize = true;
            primary.Location = new Point(237, 73);
            primary.Name = "primary";
            primary.Size = new Size(60, 17);
            primary.TabIndex = 26;
            primary.Text = "Primary";
            primary.UseVisualStyleBackColor = true;
            // 
            // phaseMeas
            // 
            phaseMeas.AutoSize = true;
            phaseMeas.Location = new Point(76, 79);
            phaseMeas.Name = "phaseMeas";
            phaseMeas.Size = new Size(56, 17);
            phaseMeas.TabIndex = 25;
            phaseMeas.Text = "Phase";
            phaseMeas.UseVisualStyleBackColor = true;
            // 
            // minMeas
            // 
            minMeas.AutoSize = true;
            minMeas.Location = new Point(76, 64);
            minMeas.Name = "minMeas";
            minMeas.Size = new Size(46, 17);
            minMeas.TabIndex = 21;
            minMeas.Text = "MIN";
            minMeas.UseVisualStyleBackColor = true;
            // 
            // maxxyMeas
            // 
            maxxyMeas.AutoSize = true;
            maxxyMeas.Location = new Point(76, 49);
            maxxyMeas.Name = "maxxyMeas";
            maxxyMeas.Size = new Size(63, 17);
            maxxyMeas.TabIndex = 18;
            maxxyMeas.Text = "MAXXY";
            maxxyMeas.UseVisualStyleBackColor = true;
            // 
            // maxMeas
            // 
            maxMeas.AutoSize = true;
            maxMeas.Location = new Point(76, 34);
            maxMeas.Name = "maxMeas";
            maxMeas.Size = new Size(49, 17);
            maxMeas.TabIndex = 16;
            maxMeas.Text = "MAX";
            maxMeas.UseVisualStyleBackColor = true;
            // 
            // magnMeas
            // 
            magnMeas.AutoSize = true;
            magnMeas.Location = new Point(76, 19);
            magnMeas.Name = "magnMeas";
            magnMeas.Size = new Size(56, 17);
            magnMeas.TabIndex = 24;
            magnMeas.Text = "Magn.";
            magnMeas.UseVisualStyleBackColor = true;
            // 
            // smaxMeas
            // 
            smaxMeas.AutoSize = true;
            smaxMeas.Location = new Point(141, 80);
            smaxMeas.Name = "smaxMeas";
            smaxMeas.Size = new Size(56, 17);
            smaxMeas.TabIndex = 22;
            smaxMeas.Text = "SMAX";
            smaxMeas.UseVisualStyleBackColor = true;
            // 
            // rpmMeas
            // 
            rpmMeas.AutoSize = true;
            rpmMeas.Location = new Point(141, 65);
            rpmMeas.Name = "rpmMeas";
            rpmMeas.Size = new Size(50, 17);
            rpmMeas.TabIndex = 9;
            rpmMeas.Text = "RPM";
            rpmMeas.UseVisualStyleBackColor = true;
            // 
            // roMeas
            // 
            roMeas.AutoSize = true;
            roMeas.Location = new Point(141, 50);
            roMeas.Name = "roMeas";
            roMeas.Size = new Size(42, 17);
            roMeas.TabIndex = 11;
            roMeas.Text = "RO";
            roMeas.UseVisualStyleBackColor = true;
            // 
            // rmsMeas
            // 
            rmsMeas.AutoSize = true;
            rmsMeas.Location = new Point(141, 35);
            rmsMeas.Name = "rmsMeas";
            rmsMeas.Size = new Size(50, 17);
            rmsMeas.TabIndex = 20;
            rmsMeas.Text = "RMS";
            rmsMeas.UseVisualStyleBackColor = true;
            // 
            // resMeas
            // 
            resMeas.AutoSize = true;
            resMeas.Location = new Point(141, 19);
            resMeas.Name = "resMeas";
            resMeas.Size = new Size(48, 17);
            resMeas.TabIndex = 19;
            resMeas.Text = "RES";
            resMeas.UseVisualStyleBackColor = true;
            // 
            // dcMeas
            // 
            dcMeas.AutoSize = true;
            dcMeas.Location = new Point(14, 79);
            dcMeas.Name = "dcMeas";
            dcMeas.Size = new Size(41, 17);
            dcMeas.TabIndex = 0;
            dcMeas.Text = "DC";
            dcMeas.UseVisualStyleBackColor = true;
            // 
            // cyppMeas
            // 
            cyppMeas.AutoSize = true;
            cyppMeas.Location = new Point(14, 64);
            cyppMeas.Name = "cyppMeas";
            cyppMeas.Size = new Size(54, 17);
            cyppMeas.TabIndex = 13;
            cyppMeas.Text = "CYPP";
            cyppMeas.UseVisualStyleBackColor = true;
            // 
            // cydcMeas
            // 
            cydcMeas.AutoSize = true;
            cydcMeas.Location = new Point(14, 49);
            cydcMeas.Name = "cydcMeas";
            cydcMeas.Size = new Size(55, 17);
            cydcMeas.TabIndex = 12;
            cydcMeas.Text = "CYDC";
            cydcMeas.UseVisualStyleBackColor = true;
            // 
            // csMeas
            // 
            csMeas.AutoSize = true;
            csMeas.Location = new Point(14, 34);
            csMeas.Name = "csMeas";
            csMeas.Size = new Size(40, 17);
            csMeas.TabIndex = 14;
            csMeas.Text = "CS";
            csMeas.UseVisualStyleBackColor = true;
            // 
            // bpMeas
            // 
            bpMeas.AutoSize = true;
            bpMeas.Location = new Point(14, 19);
            bpMeas.Name = "bpMeas";
            bpMeas.Size = new Size(40, 17);
            bpMeas.TabIndex = 7;
            bpMeas.Text = "BP";
            bpMeas.UseVisualStyleBackColor = true;
            // 
            // noneMeas
            // 
            noneMeas.Location = new Point(237, 46);
            noneMeas.Name = "noneMeas";
            noneMeas.Size = new Size(64, 19);
            noneMeas.TabIndex = 4;
            noneMeas.Text = "None";
            noneMeas.UseVisualStyleBackColor = true;
            noneMeas.Click += NoneMeas_Click;
            // 
            // allMeas
            // 
            allMeas.Location = new Point(237, 20);
            allMeas.Name = "allMeas";
            allMeas.Size = new Size(64, 20);
            allMeas.TabIndex = 3;
            allMeas.Text = "All";
            allMeas.UseVisualStyleBackColor = true;
            allMeas.Click += AllMeas_Click;
            // 
            // ok
            // 
            ok.Location = new Point(21, 454);
            ok.Name = "ok";
            ok.Size = new Size(90, 26);
            ok.TabIndex = 4;
            ok.Text = "OK";
            ok.UseVisualStyleBackColor = true;
            ok.Click += OK_Click;
            // 
            // cancel
            // 
            cancel.Location = new Point(207, 454);
            cancel.Name = "cancel";
            cancel.Size = new Size(90, 26);
            cancel.TabIndex = 5;
            cancel.Text = "Cancel";
            cancel.UseVisualStyleBackColor = true;
            cancel.Click += Cancel_Click;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(label4);
            groupBox4.Controls.Add(measurementIDCount);
            groupBox4.Controls.Add(singleNo);
            groupBox4.Controls.Add(allNo);
            groupBox4.Location = new Point(7, 400);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(304, 47);
            groupBox4.TabIndex = 6;
            groupBox4.TabStop = false;
            groupBox4.Text = "Measurement Id Selection";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 19);
            label4.Name = "label4";
            label4.Size = new Size(86, 13);
            label4.TabIndex = 37;
            label4.Text = "Measurement Id:";
            label4.TextAlign = ContentAlignment.BottomCenter;
            // 
            // measurementIDCount
            // 
            measurementIDCount.Location = new Point(104, 16);
            measurementIDCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            measurementIDCount.Name = "measurementIDCount";
            measurementIDCount.Size = new Size(51, 20);
            measurementIDCount.TabIndex = 36;
            measurementIDCount.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // singleNo
            // 
            singleNo.AutoSize = true;
            singleNo.Location = new Point(175, 19);
            singleNo.Name = "singleNo";
            singleNo.Size = new Size(54, 17);
            singleNo.TabIndex = 35;
            singleNo.TabStop = true;
            singleNo.Text = "Single";
            singleNo.UseVisualStyleBackColor = true;
            // 
            // allNo
            // 
            allNo.AutoSize = true;
            allNo.Location = new Point(235, 19);
            allNo.Name = "allNo";
            allNo.Size = new Size(36, 17);
            allNo.TabIndex = 34;
            allNo.TabStop = true;
            allNo.Text = "All";
            allNo.UseVisualStyleBackColor = true;
            allNo.CheckedChanged += AllNo_CheckedChanged;
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(bcuMeas);
            groupBox5.Controls.Add(svMeas);
            groupBox5.Controls.Add(lpMeas);
            groupBox5.Controls.Add(kiMeas);
            groupBox5.Controls.Add(imMeas);
            groupBox5.Controls.Add(diMeas);
            groupBox5.Controls.Add(cmMeas);
            groupBox5.Controls.Add(apMeas);
            groupBox5.Controls.Add(msMeas);
            groupBox5.Controls.Add(svsMeas);
            groupBox5.Controls.Add(rdaMeas);
            groupBox5.Controls.Add(lvMeas);
            groupBox5.Controls.Add(adapted);
            groupBox5.Controls.Add(primary);
            groupBox5.Controls.Add(phaseMeas);
            groupBox5.Controls.Add(minMeas);
            groupBox5.Controls.Add(maxxyMeas);
            groupBox5.Controls.Add(maxMeas);
            groupBox5.Controls.Add(magnMeas);
            groupBox5.Controls.Add(smaxMeas);
            groupBox5.Controls.Add(rpmMeas);
            groupBox5.Controls.Add(roMeas);
            groupBox5.Controls.Add(rmsMeas);
            groupBox5.Controls.Add(resMeas);
            groupBox5.Controls.Add(dcMeas);
            groupBox5.Controls.Add(cyppMeas);
            groupBox5.Controls.Add(cydcMeas);
            groupBox5.Controls.Add(csMeas);
            groupBox5.Controls.Add(bpMeas);
            groupBox5.Controls.Add(noneMeas);
            groupBox5.Controls.Add(allMeas);
            groupBox5.Location = new Point(7, 264);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(305, 130);
            groupBox5.TabIndex = 2;
            groupBox5.TabStop = false;
            groupBox5.Text = "MeasurementType Selection (Classic Db)";
            groupBox5.Visible = false;
            // 
            // svMeas
            // 
            svMeas.AutoSize = true;
            svMeas.Location = new Point(227, 111);
            svMeas.Name = "svMeas";
            svMeas.Size = new Size(40, 17);
            svMeas.TabIndex = 36;
            svMeas.Text = "SV";
            svMeas.UseVisualStyleBackColor = true;
            // 
            // lpMeas
            // 
            lpMeas.AutoSize = true;
            lpMeas.Location = new Point(189, 22);
            lpMeas.Name = "lpMeas";
            lpMeas.Size = new Size(39, 17);
            lpMeas.TabIndex = 35;
            lpMeas.Text = "LP";
            lpMeas.UseVisualStyleBackColor = true;
            // 
            // kiMeas
            // 
            kiMeas.AutoSize = true;
            kiMeas.Location = new Point(189, 39);
            kiMeas.Name = "kiMeas";
            kiMeas.Size = new Size(36, 17);
            kiMeas.TabIndex = 34;
            kiMeas.Text = "KI";
            kiMeas.UseVisualStyleBackColor = true;
            // 
            // imMeas
            // 
            imMeas.AutoSize = true;
            imMeas.Location = new Point(189, 56);
            imMeas.Name = "imMeas";
            imMeas.Size = new Size(38, 17);
            imMeas.TabIndex = 33;
            imMeas.Text = "IM";
            imMeas.UseVisualStyleBackColor = true;
            // 
            // diMeas
            // 
            diMeas.AutoSize = true;
            diMeas.Location = new Point(189, 74);
            diMeas.Name = "diMeas";
            diMeas.Size = new Size(37, 17);
            diMeas.TabIndex = 32;
            diMeas.Text = "DI";
            diMeas.UseVisualStyleBackColor = true;
            // 
            // cmMeas
            // 
            cmMeas.AutoSize = true;
            cmMeas.Location = new Point(189, 92);
            cmMeas.Name = "cmMeas";
            cmMeas.Size = new Size(42, 17);
            cmMeas.TabIndex = 31;
            cmMeas.Text = "CM";
            cmMeas.UseVisualStyleBackColor = true;
            // 
            // apMeas
            // 
            apMeas.AutoSize = true;
            apMeas.Location = new Point(189, 109);
            apMeas.Name = "apMeas";
            apMeas.Size = new Size(40, 17);
            apMeas.TabIndex = 30;
            apMeas.Text = "AP";
            apMeas.UseVisualStyleBackColor = true;
            // 
            // bcuMeas
            // 
            bcuMeas.AutoSize = true;
            bcuMeas.Location = new Point(262, 111);
            bcuMeas.Name = "bcuMeas";
            bcuMeas.Size = new Size(48, 17);
            bcuMeas.TabIndex = 37;
            bcuMeas.Text = "BCU";
            bcuMeas.UseVisualStyleBackColor = true;
            // 
            // Filter
            // 
            ClientSize = new Size(317, 484);
            Controls.Add(groupBox4);
            Controls.Add(cancel);
            Controls.Add(ok);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(groupBox5);
            Controls.Add(groupBox3);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Filter";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Data Filter ";
            groupBox1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            ((ISupportInitialize)measurementIDCount).EndInit();
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            ResumeLayout(false);
        }
        #endregion
    }
}
