/*
 * Contract that an export module implements. It supplies and validates its ExportClient
 * configuration, initializes from an ImportExportDefinition, and is started and stopped. It
 * receives scalar, alarm, object and connection-state data through handlers whose signatures match
 * the delegates declared alongside ConnectionState.
 */
using System;
using System.Collections.Generic;

namespace NorsaVex.ImportExport.IOCore
{
    public interface IExportService
    {
        #region Configuration
        ExportClient GetClentObject();
        ExportClient CreateNewInstance();
        #endregion

        #region Management
        List<string> Validate(ExportClient ex);
        bool Initialize(ImportExportDefinition ex);        
        void Cleanup();
        #endregion
        #region Control
        void Start();
        void Stop();
        #endregion

        #region Delegate Implementations
        void HandleScalar(ScalarDataItem[] item);
        void HandleAlarm(AlarmStateItem[] item);
        void HandleObject(DataObjectItem[] item);
        void HandleConnectionState(string server, string alarmnode, ConnectionState state);
        #endregion
    }

    public interface ICompassExportClient
    {
        string Host { get; set; }
        string Db{ get; set; }
    }
}
