/*
 * Plain data classes that describe a nested OPC acquisition setup: a CompassHost holds a list of
 * Server entries, each Server holds a list of Group entries, and each Group holds a list of OPCTag
 * entries. The classes carry no behaviour of their own. Their constructors leave every list null,
 * so code that builds or walks the tree must create or null-check Servers, Groups and Tags itself.
 * NodeName and SetupNumber appear on the host, on each server and on each tag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;

namespace NorsaVex.ImportExport.IOCore
{
    public class OPCTag
    {
        #region Properties
        public string TagName {get; set;}
        public string NodeName {get; set;}
        public int SetupNumber {get; set;}            
        #endregion
    }

    public class CompassHost
    {
        #region Properties
        public string Url {get; set;}
        public string Database { get; set; }
        public int KeepAliveInterval { get; set; }
        public int CheckServerStatusInterval { get; set; }
        public int DataBufferRetentionTime { get; set; }
        public int AlarmBufferRetentionTime { get; set; }
        public string NodeName { get; set; }
        public int MaxSendSize { get; set; }
        public int MaxAlarmSendSize { get; set; }
        public int SetupNumber { get; set; }            
        #endregion

        #region Constructor
        public CompassHost()
        {
        }
        #endregion

        #region Components
        /// <summary>
        /// Null after construction; assign a list here before adding servers, and check for null
        /// before iterating.
        /// </summary>
        public List<Server> Servers { get; set; }	
        #endregion
    }

    public class Server
    {
        #region Properties
        public string OPCName { get; set; }
        public string PCName { get; set; }
        public string NodeName { get; set; }
        public int SetupNumber { get; set; }            
        #endregion

        #region constructor
        public Server()
        {
        }
        #endregion

        #region Components
        public List<Group> Groups { get; set; }	
        #endregion
    }

    public class Group
    {
        #region Properties
        public string Name {get; set;}
        public int ReqUpdateRate { get; set; }
        public float PercentDeadband { get; set; }
        #endregion

        #region constructor
        public Group()
        {
        }
	
        #endregion
        #region Components
        public List<OPCTag> Tags { get; set; }	
        #endregion
    }
}
