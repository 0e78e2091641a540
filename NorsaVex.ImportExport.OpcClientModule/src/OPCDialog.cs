/*
 * Lets the user pick an OPC host and server and type Compass connection details, then exposes the
 * choices as read-only properties. The host list starts with the local machine. Browse Network
 * replaces it with enumerated computers. Browse OPC Servers fills the server list for the host now
 * in the host box. Each property reads the control text at call time, so callers read them after
 * the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using OPCDA.NET;
using OPC.Common;

namespace NorsaVex.ImportExport.OpcClientModule

{
    public partial class OPCDialog : Form
    {
        /// <summary>
        /// Static, so the last fetched host and server arrays are shared by all instances and kept
        /// between clicks.
        /// </summary>
        static String[] hosts;
        static String[] servers;
        private OPCDA.NET.OpcServer opcServer;
        public OPCDialog()
        {
            InitializeComponent();
            // Seeds the list with the local machine so a host is selected before any browse.
            hostList.Items.Add(Environment.MachineName);
            hostList.SelectedIndex = hostList.Items.Count > 0 ? 0 : -1;
        }
        
        public String OpcHost
        {
            get { return hostList.Text; }
        }
        
        public String OpcServer
        {
            get { return opcList.Text; }
        }

        public String CVM
        {
            get { return cvm.Text; }
        }

        public String Database
        {
            get { return db.Text; }
        }

        void BrowsehostsClick(object sender, EventArgs e)
        {
            try
            {
                hosts = ComApi.EnumComputers();
            }
            catch (Exception ex)
            {
                // If enumeration throws, hosts keeps what an earlier browse stored, and the steps
                // below refill the list from it.
                MessageBox.Show(ex.Message);
                hostList.Items.Clear();
            }
            hostList.Items.Clear();
            hostList.Text = string.Empty;
            if (hosts != null && hosts.Length > 0)
                hostList.Items.AddRange(hosts);

            hostList.SelectedIndex = hostList.Items.Count > 0 ? 0 : -1;
        }

        void BrowseOpcClick(object sender, EventArgs e)
        {
            // With no host text the click does nothing, and the previous server list stays.
            if (!String.IsNullOrEmpty(hostList.Text))
                {
                    opcList.Items.Clear();
                    opcList.Text = string.Empty;
                    OPC.OpcServerBrowser opcServerBrowser = null;
                    try
                    {
                        opcServerBrowser = new OPC.OpcServerBrowser(hostList.Text);
                    }
                    catch (OPC.OPCException ex)
                    {
                        MessageBox.Show(ex.Message);
                        opcList.Items.Clear();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                       opcList.Items.Clear();
                    }

                    // Null here means construction threw, so the server list stays empty.
                    if (opcServerBrowser != null)
                    {
                        opcServerBrowser.GetServerList(out servers);
                        // The copy is sorted for display while the static array keeps the order
                        // the browser returned; no list gives an empty copy.
                        List<String> serversList = new List<string>(servers ?? new String[0]);
                        serversList.Sort();
                        opcList.Items.Clear();
                        if (servers != null && servers.Length > 0)
                            opcList.Items.AddRange(serversList.ToArray());

                        opcList.SelectedIndex = opcList.Items.Count > 0 ? 0 : -1;
                    }
                }
        }

         void HostListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return adds typed non-empty text without a duplicate check, then selects the
                // first entry equal to it.
                if (hostList.Text != String.Empty)
                    hostList.Items.Add(hostList.Text);

                hostList.SelectedIndex = hostList.Items.IndexOf(hostList.Text);
            }
            else
            {
                e.Handled = true;
            }
        }
        
        void OkbuttonClick(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, so ShowDialog returns OK.
            this.DialogResult = DialogResult.OK;
        }
        
        void CanButtonClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
