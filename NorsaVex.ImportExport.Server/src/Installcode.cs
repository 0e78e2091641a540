using IWshRuntimeLibrary;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.Server
{
    [RunInstaller(true)]
    public class Installcode : Installer
    {
        // Shell folder id of the desktop shared by all users
        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;

        #region UIHandler
        // Declare the SHGetFolderPath external function.
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder pszPath);
        #endregion
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            ManageConf.InsertModules(Context, Assembly.GetExecutingAssembly().Location + ".config");
        }

        public override void Commit(IDictionary mySavedState)
        {
            // The shortcut is only created at commit, after all install steps have succeeded, so a
            // rolled-back install has none to clean up unless an earlier one made it.
            base.Commit(mySavedState);

            // Create Windows Desktop to directory Shortcuts
            create("GenericTemplate.xltx");
        }

        private System.ComponentModel.Container components = null;
        public Installcode()
        {
            // This call is required by the Windows.Forms Component Designer.
            InitializeComponent();
        }
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            // Remove Windows Desktop to directory Shortcuts
            remove("GenericTemplate.xltx");
        }

        public override void Rollback(IDictionary savedState)
        {
            // A shortcut may already be present from an earlier install, so rollback also removes
            // it.
            base.Rollback(savedState);

            //usefull it seems for Rollback too
            remove("GenericTemplate.xltx");

        }


        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates Windows Shortcuts (LNK) and uses WSH ActiveX to find paths
        /// </summary>
        private void create(string templateFileName)
        {
            //Shortcut goes to the common desktop
            FileInfo fileI = new FileInfo(templateFileName);
            // The shortcut name is fixed to ConfigTemplate.lnk whatever file is passed in, so
            // remove() can find it without the template name.
            String ShortFile = SpecialFolderPath(CSIDL_COMMON_DESKTOPDIRECTORY) + @"\ConfigTemplate.lnk";

            //Source path is linked to service
            FileInfo linkI = new FileInfo(ShortFile);
            string service = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            //Exit if Link already exists
            if (linkI.Exists == true) return;

            try
            {
                //WSH Activex interop
                WshShellClass wshSC = new WshShellClass();
                IWshShortcut iws = (IWshShortcut)wshSC.CreateShortcut(linkI.FullName);
                iws.TargetPath = Path.Combine(service, fileI.Name);
                iws.IconLocation = Path.Combine(service, "imex_config.ico");
                iws.Save();
            }
            catch (Exception e)
            {
                MessageBox.Show("Problems Creating Excel Shortcut: " + linkI.FullName + ".." + e.Message);
            }
        }

        /// <summary>
        /// Delete the windows shortcuts
        /// </summary>
        private void remove(string templateFileName)
        {
            String ShortFile = SpecialFolderPath(CSIDL_COMMON_DESKTOPDIRECTORY) + @"\ConfigTemplate.lnk";
            FileInfo linkI = new FileInfo(ShortFile);

            // A missing shortcut is not an error, so uninstall and rollback can both run safely
            // after it is gone.
            if (linkI.Exists == false) return;

            linkI.Delete();
        }

        /// <summary>
        /// Uses shell32.dll interop for rellaible default path API
        /// </summary>
        public static string SpecialFolderPath(int specialFolder)
        {
            Int32 flags = 0;

            IntPtr handle = IntPtr.Zero;
            // 260 characters is the MAX_PATH buffer SHGetFolderPath expects.
            StringBuilder SB = new StringBuilder(260);

            // The return code is ignored; on failure the buffer stays empty and callers get a path
            // starting with a backslash.
            SHGetFolderPath(handle, specialFolder, handle, flags, SB);
            return SB.ToString();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
