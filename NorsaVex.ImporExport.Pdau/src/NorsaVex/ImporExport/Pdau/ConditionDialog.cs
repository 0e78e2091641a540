/*
 * Lays out six labelled fields, a check box and OK/Cancel buttons in a fixed dialog, and exposes
 * each field as a string property. A caller fills the drop-down lists with the Set...Items
 * methods, presets values through the setters, shows the dialog and then reads the values back.
 * Picking a stored condition or a channel raises ConditionChanged or ChannelChanged with the new
 * text, so the caller can refill dependent lists, such as the measurements, while the dialog is
 * open. Fill a list before setting its property: the combo box setters only select a value already
 * in the list and otherwise leave the selection as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Edits one condition of a tag: pick a stored condition or name a new one ("-" for none),
    /// the channel and measurement it tests and the range its value must stay in. Expand asks
    /// for an extra tag row for the conditioned measurement.
    /// </summary>
    public class ConditionDialog : Form
    {
        private readonly ComboBox selector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox conditionName = new TextBox();
        private readonly ComboBox channel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox measurement = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox rangeLow = new TextBox();
        private readonly TextBox rangeHigh = new TextBox();
        private readonly CheckBox expand = new CheckBox { Text = "Add a tag row for the conditioned value", AutoSize = true };

        public event Action<string> ChannelChanged;
        public event Action<string> ConditionChanged;

        public ConditionDialog()
        {
            Text = "Condition";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(330, 280);
            // The labels are matched to the fields by position, so both arrays must keep the same
            // order and length.
            var labels = new[] { "Stored conditions", "Condition name", "Channel", "Measurement", "Range low", "Range high" };
            var row = 0;
            // Row r puts its field at y = 10 + 30r and its label 3 pixels lower. For example, row
            // 5 (Range high) sits at y = 160, above the check box at 190 and the buttons at 240.
            foreach (var field in new Control[] { selector, conditionName, channel, measurement, rangeLow, rangeHigh })
            {
                Controls.Add(new Label { Text = labels[row], Location = new Point(10, 13 + row * 30), AutoSize = true });
                field.SetBounds(120, 10 + row * 30, 200, 21);
                Controls.Add(field);
                row++;
            }
            expand.Location = new Point(10, 190);
            Controls.Add(expand);
            // SelectedIndexChanged fires for any change of index, including one made by the
            // Selector or Channel setter. The null check lets the dialog run with no subscriber.
            selector.SelectedIndexChanged += (s, e) => { if (ConditionChanged != null) ConditionChanged(Selector); };
            channel.SelectedIndexChanged += (s, e) => { if (ChannelChanged != null) ChannelChanged(Channel); };
            // A button with a DialogResult closes a modal dialog with that result, and
            // AcceptButton and CancelButton tie the Enter and Escape keys to the two buttons.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(160, 240) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 240) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void SetSelectorItems(List<string> items)
        {
            SetItems(selector, items);
        }

        public void SetChannelItems(List<string> items)
        {
            SetItems(channel, items);
        }

        public void SetMeasurementItems(List<string> items)
        {
            SetItems(measurement, items);
        }

        /// <summary>
        /// Clearing first makes each call replace the list rather than append to it, and it also
        /// drops the current selection.
        /// </summary>
        private static void SetItems(ComboBox box, List<string> items)
        {
            box.Items.Clear();
            box.Items.AddRange(items.ToArray());
        }

        /// <summary>
        /// The getter returns the displayed text, which is empty while nothing is selected.
        /// </summary>
        public string Selector
        {
            get { return selector.Text; }
            set { selector.SelectedItem = value; }
        }

        public string ConditionName
        {
            get { return conditionName.Text; }
            set { conditionName.Text = value; }
        }

        public string Channel
        {
            get { return channel.Text; }
            set { channel.SelectedItem = value; }
        }

        public string Measurement
        {
            get { return measurement.Text; }
            set { measurement.SelectedItem = value; }
        }

        /// <summary>
        /// The range values are handed over as typed text; nothing here parses them or checks that
        /// low is below high.
        /// </summary>
        public string RangeLow
        {
            get { return rangeLow.Text; }
            set { rangeLow.Text = value; }
        }

        public string RangeHigh
        {
            get { return rangeHigh.Text; }
            set { rangeHigh.Text = value; }
        }

        /// <summary>
        /// There is no setter, so every new dialog starts with the box unchecked.
        /// </summary>
        public bool Expand
        {
            get { return expand.Checked; }
        }
    }
}
