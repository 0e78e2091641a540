using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// Asks for a new Modbus client's device name, address, port, CVM and database.
    /// </summary>
    public class ModbusDialog : Form
    {
        private readonly TextBox deviceName = new TextBox {Name = "deviceName"};
        private readonly TextBox ip = new TextBox {Name = "ip", Text = "127.0.0.1"};
        private readonly TextBox port = new TextBox {Name = "port", Text = "502"};
        private readonly TextBox cvm = new TextBox {Name = "cvm"};
        private readonly TextBox db = new TextBox {Name = "db"};

        public ModbusDialog()
        {
            Text = "New Modbus device";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(330, 200);
            var labels = new[] {"Device name", "IP address", "Port", "CVM", "Database"};
            var boxes = new[] {deviceName, ip, port, cvm, db};
            // The two arrays are paired by index. Row i sits at y = 10 + 28i, so the database box
            // lands at y = 122, above the buttons at 160.
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label {Text = labels[i], Location = new Point(10, 13 + 28*i), AutoSize = true});
                boxes[i].SetBounds(110, 10 + 28*i, 210, 20);
                Controls.Add(boxes[i]);
            }
            // Enter and Escape act through AcceptButton and CancelButton, and each button closes
            // the dialog with its result.
            var okbutton = new Button {Text = "Ok", Location = new Point(60, 160), DialogResult = DialogResult.OK};
            var canButton = new Button {Text = "Cancel", Location = new Point(190, 160), DialogResult = DialogResult.Cancel};
            Controls.Add(okbutton);
            Controls.Add(canButton);
            AcceptButton = okbutton;
            CancelButton = canButton;
        }

        public String DeviceName
        {
            get { return deviceName.Text; }
        }

        public String Ip
        {
            get { return ip.Text; }
        }

        /// <summary>
        /// 502, the Modbus TCP port, when the text is not a number.
        /// </summary>
        public int Port
        {
            get
            {
                int value;
                // TryParse accepts surrounding spaces and a sign: " 1502 " gives 1502, while
                // "15o2" or an empty box gives 502.
                return int.TryParse(port.Text, out value) ? value : 502;
            }
        }

        public String CVM
        {
            get { return cvm.Text; }
        }

        public String Database
        {
            get { return db.Text; }
        }
    }
}
