namespace NorsaVex.ImportExport.OpcClientModule
{
    partial class OPCDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.okbutton = new System.Windows.Forms.Button();
            this.CanButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.opcList = new System.Windows.Forms.ComboBox();
            this.browseOPC = new System.Windows.Forms.Button();
            this.hostList = new System.Windows.Forms.ComboBox();
            this.browsehosts = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.db = new System.Windows.Forms.TextBox();
            this.cvm = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // okbutton
            // 
            this.okbutton.Location = new System.Drawing.Point(64, 187);
            this.okbutton.Name = "okbutton";
            this.okbutton.Size = new System.Drawing.Size(92, 23);
            this.okbutton.TabIndex = 0;
            this.okbutton.Text = "Ok";
            this.okbutton.UseVisualStyleBackColor = true;
            this.okbutton.Click += new System.EventHandler(this.OkbuttonClick);
            // 
            // CanButton
            // 
            this.CanButton.Location = new System.Drawing.Point(270, 187);
            this.CanButton.Name = "CanButton";
            this.CanButton.Size = new System.Drawing.Size(95, 23);
            this.CanButton.TabIndex = 1;
            this.CanButton.Text = "Cancel";
            this.CanButton.UseVisualStyleBackColor = true;
            this.CanButton.Click += new System.EventHandler(this.CanButtonClick);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.opcList);
            this.groupBox1.Controls.Add(this.browseOPC);
            this.groupBox1.Controls.Add(this.hostList);
            this.groupBox1.Controls.Add(this.browsehosts);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(416, 97);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "OPC Server";
            // 
            // opcList
            // 
            this.opcList.FormattingEnabled = true;
            this.opcList.Location = new System.Drawing.Point(219, 54);
            this.opcList.Name = "opcList";
            this.opcList.Size = new System.Drawing.Size(185, 21);
            this.opcList.TabIndex = 3;
            // 
            // browseOPC
            // 
            this.browseOPC.Location = new System.Drawing.Point(6, 53);
            this.browseOPC.Name = "browseOPC";
            this.browseOPC.Size = new System.Drawing.Size(194, 21);
            this.browseOPC.TabIndex = 2;
            this.browseOPC.Text = "Browse OPC Servers";
            this.browseOPC.UseVisualStyleBackColor = true;
            this.browseOPC.Click += new System.EventHandler(this.BrowseOpcClick);
            // 
            // hostList
            // 
            this.hostList.FormattingEnabled = true;
            this.hostList.Location = new System.Drawing.Point(219, 22);
            this.hostList.Name = "hostList";
            this.hostList.Size = new System.Drawing.Size(185, 21);
            this.hostList.TabIndex = 1;
            // 
            // browsehosts
            // 
            this.browsehosts.Location = new System.Drawing.Point(6, 19);
            this.browsehosts.Name = "browsehosts";
            this.browsehosts.Size = new System.Drawing.Size(194, 24);
            this.browsehosts.TabIndex = 0;
            this.browsehosts.Text = "Browse Network";
            this.browsehosts.UseVisualStyleBackColor = true;
            this.browsehosts.Click += new System.EventHandler(this.BrowsehostsClick);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.db);
            this.groupBox2.Controls.Add(this.cvm);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(8, 109);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(416, 70);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Compass Server";
            // 
            // db
            // 
            this.db.Location = new System.Drawing.Point(219, 39);
            this.db.Name = "db";
            this.db.Size = new System.Drawing.Size(185, 20);
            this.db.TabIndex = 6;
            // 
            // cvm
            // 
            this.cvm.Location = new System.Drawing.Point(6, 39);
            this.cvm.Name = "cvm";
            this.cvm.Size = new System.Drawing.Size(197, 20);
            this.cvm.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(216, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Database:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "CVM Name:";
            // 
            // OPCDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(430, 216);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.CanButton);
            this.Controls.Add(this.okbutton);
            this.Name = "OPCDialog";
            this.Text = "Opc Client ";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button okbutton;
        private System.Windows.Forms.Button CanButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox opcList;
        private System.Windows.Forms.Button browseOPC;
        private System.Windows.Forms.ComboBox hostList;
        private System.Windows.Forms.Button browsehosts;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox db;
        private System.Windows.Forms.TextBox cvm;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
    }
}
