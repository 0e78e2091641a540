/*
 * Enumerations shared by the module: registry hives and value types, worker commands, COM access
 * rights and worker states.
 */
using System;
using OPC.Common;
using OPCDA.NET;
using OPC.Data;
using log4net;
using Microsoft.Win32;


namespace NorsaVex.ImportExport.OpcClientModule
{
    public enum RegHive : uint
    {
        /// <summary>
        /// Values match the Windows predefined registry key handles.
        /// </summary>
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        HKEY_LOCAL_MACHINE = 0x80000002,
        HKEY_USERS = 0x80000003,
        HKEY_CURRENT_CONFIG = 0x80000005,
    }

    public enum RegType
    {
        /// <summary>
        /// Numbers match the Windows registry value type codes.
        /// </summary>
        REG_SZ = 1,
        REG_EXPAND_SZ = 2,
        REG_BINARY = 3,
        REG_DWORD = 4,
        REG_MULTI_SZ = 7
    }

    public enum Command
    {
        Connect = 0,
        CreateGroup = 1,
        ReadGroup = 2,
        Disconnect = 3
    }

    /// <summary>
    /// Members are distinct bits, so rights combine by OR; Execute | ActivateRemote is 17.
    /// </summary>
    [Flags]
    public enum ComRights
    {
        Execute = 1,
        ExecuteLocal = 2,
        ExecuteRemote = 4,
        ActivateLocal = 8,
        ActivateRemote = 16
    }

    public enum OPCWorkerState
    {
        Unknown = 0,
        Initialising = 1,
        Working = 2,
        ConfigurationError = 3,
        Failed = 4
    }
}
