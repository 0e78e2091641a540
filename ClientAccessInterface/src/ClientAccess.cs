/*
 * Defines serializable request, status and value types and an abstract base that remote clients
 * call through .NET remoting. GetData takes a client id plus Options and returns ItemValue
 * records, each carrying TagValue samples. GetStatus returns a Response describing server state.
 */
using System;

namespace ClientAccessInterface
{
    [Serializable]
    public class Options
    {
        public SinceEnum Since;
        public int MaxValues;
    }
    [Serializable]
    public class Response
    {
        public string ClientId;
        public DateTime RequestTime;
        public DateTime ResponseTime;
        public ServerState State;
        public int ServerError;
        public string ExportServerVersion;
    }
    [Serializable]
    public class TagValue : ICloneable
    {
        public DateTime UtcTimeStamp;
        public object Value;
        public int Error;

        public object Clone()
        {
            // MemberwiseClone is shallow, so a boxed or reference Value stays shared with the
            // original.
            return MemberwiseClone();
        }

    }
    [Serializable]
    public class ItemValue : ICloneable
    {
        public string ServerName;
        public string Database;
        public string TagName;
        public string MachineState;
        public string MeasName;
        public int SetupNumber;
        public string Unit;
        public TagValue[] Data; 

        public string Key
        {
            get
            {
                // MeasName and Unit are left out, so server "S", database "D", tag "T", state "M"
                // and setup 3 give "S/D/T/M/3".
                return string.Format("{0}/{1}/{2}/{3}/{4}", ServerName, Database, TagName, MachineState, SetupNumber);
            }
        }
        public object Clone()
        {
            // The clone shares the same Data array instance.
            return MemberwiseClone();
        }
    }

    public enum ServerState
    {
        Running ,
        Stopped ,
        Unknown 
    }
    public enum SinceEnum
    {
        /// <summary>
        /// Being zero, this is the Since value of a freshly constructed Options.
        /// </summary>
        AllSinceLastRequest = 0x00,
        Snapshot,
        Configuration
    }
	public abstract class ClientAccess :MarshalByRefObject
	{
		/// <summary>
		/// Returning null gives the remoted object no lease, so remoting never expires it.
		/// </summary>
		public override object InitializeLifetimeService(){ return null;}
        public abstract ItemValue[] GetData(string clientId, Options option);
        public abstract Response GetStatus(string clientId);

	}
}
