using System;
using System.Diagnostics;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;

namespace NorsaVex.ImportExport.OpcClientModule
{
#pragma warning disable 618,612
    class OleRegistryHandler
    {
        public static void GetAllOlekeys()
        {
        }
        public static void GetOleKey(string paramKey)
        {
            // The key is opened read-only, which any account that may read HKLM can do.
            string Key = "SOFTWARE\\Microsoft\\Ole";
            Microsoft.Win32.RegistryKey registrykey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Key, false);
            Byte[] value = registrykey != null ? (Byte[])registrykey.GetValue(paramKey) : null;
        }

        /// <summary>
        /// data must be a self-relative security descriptor starting at offset 0. Only CommonAce
        /// entries are listed; other ACE kinds are skipped.
        /// </summary>
        private static void ListSecuritySettings(byte[] data)
        {
            //
            // The RawSecurityDescriptor class internally uses the RawAcl object to 
            // manipulate the ACL entries
            // 

            RawSecurityDescriptor securityDescriptor = new RawSecurityDescriptor(data, 0);

            //
            // Enumerate the DACL and list the SIDs
            //

            AceEnumerator enumerator = securityDescriptor.DiscretionaryAcl.GetEnumerator();
            while (enumerator.MoveNext())
            {
                GenericAce ace = enumerator.Current;
                CommonAce commonAce = ace as CommonAce;
                if (commonAce == null)
                    continue;

                Debug.Write(commonAce.SecurityIdentifier.Value + " : ");

                //
                // Retrieve associated account name 
                //

                try
                {
                    IdentityReference identityReference =
                        commonAce.SecurityIdentifier.Translate(typeof(NTAccount));
                    Debug.WriteLine(identityReference.Value);
                }
                catch
                {
                    Debug.WriteLine("Locally defined user: Unknown from this scope");
                }

                //
                // Extract the access mask for each ACE in the DACL. The interpretation 
                // of this access mask varies based on the ObjectType GUID. 
                // 

                if ((commonAce.AccessMask & (int)ComRights.ExecuteLocal) != 0) Debug.WriteLine(ComRights.ExecuteLocal);
                if ((commonAce.AccessMask & (int)ComRights.ExecuteRemote) != 0) Debug.WriteLine(ComRights.ExecuteRemote);
                if ((commonAce.AccessMask & (int)ComRights.ActivateLocal) != 0) Debug.WriteLine(ComRights.ActivateLocal);
                if ((commonAce.AccessMask & (int)ComRights.ActivateRemote) != 0) Debug.WriteLine(ComRights.ActivateRemote);
            }
        }
        /// <summary>
        /// Reads the named value under HKLM\SOFTWARE\Microsoft\Ole on hostname through WMI
        /// StdRegProv using the given credentials; returns null if it cannot be read.
        /// </summary>
        public static object Stat(string hostname, string username, string password, string parameter  )
        {

           
            //Get a value from host::

            ConnectionOptions conn = new ConnectionOptions();
            conn.Impersonation = ImpersonationLevel.Impersonate;
            conn.EnablePrivileges = true;
            conn.Username = username;
            conn.Password = password;

            //store it in object

            ManagementScope Scope = new ManagementScope("\\\\" + hostname + "\\root\\default", conn);
            ManagementPath Path = new ManagementPath("StdRegProv");
            ManagementClass stdRegProv;
            stdRegProv = new ManagementClass(Scope, Path, null);



            return GetValue(stdRegProv, RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Ole", parameter);
        }

        /// <summary>
        /// Reads the value type first and then calls the matching StdRegProv getter. Returns null
        /// on a nonzero ReturnValue or for a type with no case here.
        /// </summary>
        public static object GetValue(ManagementClass mc, RegHive hDefKey, string sSubKeyName, string sValueName)
        {
            // We don't know the type of the value, so we need to try all possible methods
            RegType regType = GetValueType(mc, hDefKey, sSubKeyName, sValueName);

            // Set up what we want to read
            ManagementBaseObject inParams = mc.GetMethodParameters("GetStringValue");
            inParams["hDefKey"] = hDefKey;
            inParams["sSubKeyName"] = sSubKeyName;
            inParams["sValueName"] = sValueName;

            object value = null;
            ManagementBaseObject outParams= null ;
            switch (regType)
            {
                case RegType.REG_SZ:
                    outParams = mc.InvokeMethod("GetStringValue", inParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        value = outParams["sValue"];
                    }
                    else
                    {
                        //unable to read string  value
                    }
                    break;
                case RegType.REG_EXPAND_SZ:
                    outParams = mc.InvokeMethod("GetExpandedStringValue", inParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        value = outParams["sValue"];
                    }
                    else
                    {
                        //unable to read expanded string  value
                    }
                    break;
                case RegType.REG_MULTI_SZ:
                    outParams = mc.InvokeMethod("GetMultiStringValue", inParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        value = outParams["sValue"];
                    }
                    else
                    {
                        //unable to read multi string  value
                    }
                    break;
                case RegType.REG_DWORD:
                    outParams = mc.InvokeMethod("GetDWORDValue", inParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        value = outParams["uValue"];
                    }
                    else
                    {
                        //unable to read dword string  value
                    }
                    break;
                case RegType.REG_BINARY:
                    outParams = mc.InvokeMethod("GetBinaryValue", inParams, null);
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        // Binary data comes back in uValue as a byte array, like DWORD, rather
                        // than in sValue.
                        value = outParams["uValue"] as Byte[];
                    }
                    else
                    {
                        //unable to read binary string  value
                    }
                    break;
            }
            return value;
        }


        /// <summary>
        /// Enumerates the value names underneath the given registry key and retrieves the value type 
        /// belonging to the given reg key value.
        /// </summary>
        /// <param name="mc">A ManagementClass object pointing to the ROOT\DEFAULT:StdRegProv class.</param>
        /// <param name="hDefKey">One of the ManagementRegistry.RegistryHives values specifying the root key.</param>
        /// <param name="sSubKeyName">Address of the registry subkey that contains the  value to query.</param>
        /// <param name="sValueName">Name of the registry value to query.</param>
        /// <returns>A RegType value specifying the type of the value named by sValueName, or 
        /// RegType.REG_SZ if an error occured while querying</returns>
        public static RegType GetValueType(ManagementClass mc, RegHive hDefKey,
               string sSubKeyName, string sValueName)
        {
            // Set up what we want to read
            ManagementBaseObject inParams = mc.GetMethodParameters("EnumValues");
            inParams["hDefKey"] = hDefKey;
            inParams["sSubKeyName"] = sSubKeyName;

            // Execute the WMI method
            ManagementBaseObject outParams = mc.InvokeMethod("EnumValues", inParams, null);

            // ReturnValue 0 means success; any other value falls through to the REG_SZ default.
            if (Convert.ToUInt32(outParams["ReturnValue"]) == 0) // Success!
            {
                // Enumerate the value names
                string[] names = outParams["sNames"] as string[];

                // Also get the value types to know what to look for
                int[] types = outParams["Types"] as int[];

                // Search them until we find the one we're interested in.
                // A key without values gives no name array, and so no match.
                for (int i = 0; names != null && i < names.Length; i++)
                {
                    // The name comparison is ordinal and case-sensitive, but registry names are
                    // not, so a differently cased name falls through to REG_SZ.
                    if (names[i] == sValueName)
                    {
                        return (RegType)types[i];
                    }
                }
            }
            else
            {
                // Unable to enumerate subkey much less value names
            }

            // It doesn't matter what we return here GetValue will handle it
            return RegType.REG_SZ;
        }

        /// <summary>
        /// Reads the OLE default access permission from the registry of the given host.
        /// </summary>
        public static void ConnectToRegistry(string servername)
        {

            // localhost uses the current account; any other host uses the fixed credentials.
            ConnectionOptions conn =
                 servername == "localhost" ?
                 new ConnectionOptions() :
                 new ConnectionOptions() { Username = "<username>", Password = "<password>" };

            string Key = "SOFTWARE\\Microsoft\\Ole";
            string Value = "DefaultAccessPermission";

            //store it in object
            var Scope = new ManagementScope();
            Scope.Path = new ManagementPath(@"\\" + servername + @"\root\DEFAULT:StdRegProv");
            Scope.Options = conn;
            try
            {

                // A failed connect is swallowed, so connection errors only surface later when the
                // class or method is used.
                Scope.Connect();
            }
            catch
            {
            }
            ManagementClass stdRegProv = new ManagementClass(Scope,
                      new ManagementPath("DEFAULT:StdRegProv"),
                      new ObjectGetOptions());

            object result = null;

            ManagementBaseObject StatusParameters =
                      stdRegProv.GetMethodParameters("GetStringValue");
            // StdRegProv takes the full HKEY_LOCAL_MACHINE handle as hDefKey.
            StatusParameters["hDefKey"] = (uint)RegHive.HKEY_LOCAL_MACHINE;
          
            StatusParameters["sSubKeyName"] = Key;
            StatusParameters["sValueName"] = Value;
ManagementBaseObject StatusReturn =
                stdRegProv.InvokeMethod("GetBinaryValue", StatusParameters, null);

            
            StatusReturn =
                stdRegProv.InvokeMethod("GetBinaryValue", StatusParameters, null);




            // The read result is kept only in a local and is not returned.
            if (Convert.ToUInt32(StatusReturn["ReturnValue"]) == 0)
            {
                result = StatusReturn["uValue"] as Byte[];
            }

            else
            {
                //unable to read string value
            }


        }


         /// <summary>
         /// Builds a self-relative descriptor owned by sid whose protected DACL allows sid full
         /// access (mask -1) and not Everyone.
         /// </summary>
         static byte[] GetSecurityDescriptor(SecurityIdentifier sid)
        {
            //
            // Prepare a common security descriptor for representing an SD outside of a namespace
            // Allow the specified SID all access to the object
            //

            CommonSecurityDescriptor sd = new CommonSecurityDescriptor(
                 false, false,
                 ControlFlags.None,
                 sid, null, null, null);
            // Protection is on and inheritance off, so no inherited entries can come back into the
            // DACL.
            sd.SetDiscretionaryAclProtection(true, false);

            //
            // Remove access for Everyone
            //

            SecurityIdentifier World = new SecurityIdentifier(
                WellKnownSidType.WorldSid, null);
            sd.DiscretionaryAcl.RemoveAccess(
                AccessControlType.Allow,
                World, -1,
                InheritanceFlags.None,
                PropagationFlags.None);
            sd.DiscretionaryAcl.AddAccess(
                AccessControlType.Allow,
                sid, -1,
                InheritanceFlags.None,
                PropagationFlags.None);

            byte[] binaryform = new byte[sd.BinaryLength];
            sd.GetBinaryForm(binaryform, 0);

            return binaryform;
        }

        /// <summary>
        /// Adds an allow ACE with mask 7 for SYSTEM unless the DACL already has an ACE for that
        /// SID; the match is on SID only, not on mask.
        /// </summary>
        static void AddSystemAceIfMissing(byte[] data)
        {
            byte[] securityDescriptor = new byte[data.Length];
            string accountName = "My User or Group";
            //
            // Add an ACE to the DACL only if it doesn't already exist
            //

            AceFlags aceFlags = AceFlags.None;

            //
            // Windows and WMI share common bit masks but have different values
            //

            int accessMask = 7; // TxE
            RawSecurityDescriptor descriptor =
                new RawSecurityDescriptor(data, 0);

            //
            // Retrieve the SID from an NT account
            //

            NTAccount ntAccount = new NTAccount("SYSTEM");
            IdentityReference identityReference =
                ntAccount.Translate(typeof(SecurityIdentifier));

            // The format has one placeholder, filled with accountName; the second message is thrown with
            // its placeholder unfilled.
            if (identityReference == null)
            {
                string msg = string.Format(
                    "The IdentityReference of NTAccount '{0}' is null.", accountName);
                throw new Exception(msg);
            }

            SecurityIdentifier sid =
                identityReference as SecurityIdentifier;

            if (sid == null)
            {
                string msg =
                     "The IdentityReference of NTAccount '{0}' is not an SecurityIdentifier.";
                throw new Exception(msg);
            }

            //
            // Enumerate the DACL and return if a matching ACE is found; otherwise,
            // add a new ACE to the end of the DACL.
            //

            AceEnumerator enumerator = descriptor.DiscretionaryAcl.GetEnumerator();
            while (enumerator.MoveNext())
            {
                GenericAce ace = enumerator.Current;
                CommonAce commonAce = ace as CommonAce;
                if (commonAce == null)
                    continue;

                //
                // Match the decoded SID
                //

                if (commonAce.SecurityIdentifier.Value.Equals(sid.Value,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return; // ACE already included in the DACL
                }
            }

            //
            // Allow access to the SE_COM_USER_NAME
            //

            CommonAce newAce = new CommonAce(
                aceFlags, AceQualifier.AccessAllowed, accessMask,
                sid, false, null);

            // Inserting at Count appends the ACE after all existing entries.
            descriptor.DiscretionaryAcl.InsertAce(
                descriptor.DiscretionaryAcl.Count, newAce);


            securityDescriptor = new byte[descriptor.BinaryLength];
            descriptor.GetBinaryForm(securityDescriptor, 0);
        }

        /// <summary>
        /// Builds a descriptor owned by Administrators that grants mask 11 to Administrators and
        /// interactive users.
        /// </summary>
        static void BuildOleAccessDescriptor()
        {
            //
            // Write ACL to an OLE SD that denies End-User Activation and access to various users   
            //

            int accessMask = 11; // T,Ex and A

            SecurityIdentifier Administrators = new SecurityIdentifier(
                WellKnownSidType.BuiltinAdministratorsSid, null);
            SecurityIdentifier EndUser = new SecurityIdentifier(
                WellKnownSidType.InteractiveSid, null);

            //
            // SE_DACL_DEFAULTED | SE_SACL_PRESENT
            //

            DiscretionaryAcl discretionaryAcl = new DiscretionaryAcl(false, false, 3);
            discretionaryAcl.AddAccess(
                AccessControlType.Allow,
                Administrators,
                accessMask,
                InheritanceFlags.None,
                PropagationFlags.None);

            discretionaryAcl.AddAccess(
                AccessControlType.Allow,
                EndUser,
                accessMask,
                InheritanceFlags.None,
                PropagationFlags.None);
            //
            // SE_OWNER_DEFAULTED | SE_DACL_PRESENT | SE_SELF_RELATIVE
            //

            CommonSecurityDescriptor descriptor = new CommonSecurityDescriptor(
                false, false,
                ControlFlags.DiscretionaryAclPresent |
                    ControlFlags.SelfRelative,
                Administrators, Administrators,
                null, discretionaryAcl);

            byte[] data = new byte[descriptor.BinaryLength];
            descriptor.GetBinaryForm(data, 0);
        }

        void SetupFirewall()
        {
        }
        #region Nested type: EditRemoteRegistry

        public class EditRemoteRegistry
        {
            public static void Main(string[] args)
            {
                ConnectionOptions Conn = new ConnectionOptions(); //ConnectionOptions object is used to hold all the required connection info to make a WMI connection.
                Conn.EnablePrivileges = true;
                Conn.Impersonation = ImpersonationLevel.Impersonate;
                Conn.Password = "password goes here";

                ManagementScope scope = new ManagementScope(@"\\arbitraryhost\root\default", Conn); //ManagementScope object has the root path and the connection information.
                scope.Connect(); //Make the connection                

                ManagementClass RegProv = new ManagementClass(scope, new ManagementPath("StdRegProv"), null); //ManagementClass is used to display the requested registry key values from the specified remote machine.
                //Create a Registry key
                ManagementBaseObject inParams = RegProv.GetMethodParameters("CreateKey");
                // 0x80000002 is the HKEY_LOCAL_MACHINE handle, the same as 2147483650.
                inParams["hDefKey"] = (uint)RegHive.HKEY_LOCAL_MACHINE;
                inParams["sSubKeyName"] = @"Software\Test";

                ManagementBaseObject outParams = RegProv.InvokeMethod("CreateKey", inParams, null);
                System.Console.WriteLine("CreateKey Method returned " + outParams["returnValue"]);//Display the output of the create key method 


                ManagementBaseObject getDWORDParams = RegProv.GetMethodParameters("GetDWORDValue");
                //Default value for HKEY_LOCAL_MACHINE is 2147483650
                getDWORDParams["hDefKey"] = (uint)RegHive.HKEY_LOCAL_MACHINE;
                getDWORDParams["sSubKeyName"] = @"Software\Test";
                getDWORDParams["sValueName"] = @"testDWORDvalue";
                ManagementBaseObject getDWORDoutParams = RegProv.InvokeMethod("GetDWORDValue", getDWORDParams, null); //To Get the DWORD value

                System.Console.WriteLine("GetDWORDValue returned " + (uint)getDWORDoutParams["returnValue"] + " ");
                // uValue is null, and so written as an empty line, if the value does not exist.
                System.Console.WriteLine(getDWORDoutParams["uValue"]);

                //Set the string value
                ManagementBaseObject setStringparams = RegProv.GetMethodParameters("SetStringValue");
                setStringparams["hDefKey"] = (uint)RegHive.HKEY_LOCAL_MACHINE;
                setStringparams["sSubKeyName"] = @"Software\Test";
                setStringparams["sValueName"] = @"TestStringValue";
                setStringparams["sValue"] = "Hello World!";
                ManagementBaseObject setStringOutParams = RegProv.InvokeMethod("SetStringValue", setStringparams, null); //To Set the string value

                System.Console.WriteLine("SetStringValue returned " + setStringOutParams["returnValue"]);

                System.Console.ReadKey();
            }
        }

        #endregion
    }
}
#pragma warning restore 618,612
