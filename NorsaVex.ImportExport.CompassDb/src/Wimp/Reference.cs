namespace NorsaVex.ImportExport.CompassDb.Wimp {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(TypeName="err-enum", Namespace="http://norsavex.com/compass")]
    public enum errenum {
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-ALL-OK")]
        EALLOK,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-TOO-MANY-ERRORS")]
        ETOOMANYERRORS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-DB-NOT-ALIVE")]
        EDBNOTALIVE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-CANT-OPEN-DB")]
        ECANTOPENDB,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-ID-ILLEGAL-DB")]
        EIDILLEGALDB,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-ID-ILLEGAL-ID")]
        EIDILLEGALID,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-ID-ILLEGAL-TSTAMP")]
        EIDILLEGALTSTAMP,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-DEMO-DATABASE")]
        EDEMODATABASE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-NOT-USED")]
        ENOTUSED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-WRONG-TSTAMP")]
        EWRONGTSTAMP,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-FUTURE-TSTAMP")]
        EFUTURETSTAMP,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-INVALID-NODE")]
        EINVALIDNODE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-KEY-PROBLEM")]
        EKEYPROBLEM,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-ENABLED")]
        EENABLED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-OUT-OF-MEMORY")]
        EOUTOFMEMORY,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-OVERLOAD")]
        EOVERLOAD,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-WRONG-ALCODE")]
        EWRONGALCODE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-WRONG-FLAG")]
        EWRONGFLAG,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-DATA-INVALID")]
        EDATAINVALID,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-INTERNAL-ERROR")]
        EINTERNALERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-NO-SUCH-MEAS")]
        ENOSUCHMEAS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-1")]
        EEXTRA1,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-2")]
        EEXTRA2,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-3")]
        EEXTRA3,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-4")]
        EEXTRA4,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-5")]
        EEXTRA5,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-6")]
        EEXTRA6,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-7")]
        EEXTRA7,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-8")]
        EEXTRA8,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-EXTRA-9")]
        EEXTRA9,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("E-NO-OF-ERRORS")]
        ENOOFERRORS,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(TypeName="alarm-enum", Namespace="http://norsavex.com/compass")]
    public enum alarmenum {
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-GONE-FISHING")]
        AWIGONEFISHING,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-HIGH")]
        AWIALERTHIGH,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-LOW")]
        AWIALERTLOW,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-LEAD")]
        AWIALERTLEAD,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-LAG")]
        AWIALERTLAG,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-ACT")]
        AWIALERTACT,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-DEL")]
        AWIALERTDEL,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-PAS")]
        AWIALERTPAS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-TREND")]
        AWIALERTTREND,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-RELAY-ALERT")]
        AWIRELAYALERT,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALERT-UNKNOWN")]
        AWIALERTUNKNOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-HIGH")]
        AWIDANGERHIGH,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-LOW")]
        AWIDANGERLOW,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-LEAD")]
        AWIDANGERLEAD,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-LAG")]
        AWIDANGERLAG,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-ACT")]
        AWIDANGERACT,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-DEL")]
        AWIDANGERDEL,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-PAS")]
        AWIDANGERPAS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-RELAY-DANGER")]
        AWIRELAYDANGER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DANGER-UNKNOWN")]
        AWIDANGERUNKNOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-OVERLOAD")]
        AWIOVERLOAD,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-TACHO-ERROR")]
        AWITACHOERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-SETUP-ERROR")]
        AWISETUPERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-RELAY-ERROR")]
        AWIRELAYERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-POWER-FAILED")]
        AWIPOWERFAILED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-PROGRAM-ERROR")]
        AWIPROGRAMERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-AD-DC-ERROR")]
        AWIADDCERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-LO-TEMPERATURE")]
        AWILOTEMPERATURE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-HI-TEMPERATURE")]
        AWIHITEMPERATURE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-THERMOMETER-ERROR")]
        AWITHERMOMETERERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ACCESS-ERROR")]
        AWIACCESSERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CONFIG-ERROR")]
        AWICONFIGERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-NO-SYS-ALARM")]
        AWINOSYSALARM,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CHECKSUM-ERROR")]
        AWICHECKSUMERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-RAM-CHECK-ERROR")]
        AWIRAMCHECKERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-NO-SETUP-EXISTS")]
        AWINOSETUPEXISTS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DIVISION-ZERO")]
        AWIDIVISIONZERO,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-VAL-NEG-OR-ZERO")]
        AWIVALNEGORZERO,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-NOT-A-NUMBER")]
        AWINOTANUMBER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-SYSTEM-UNKNOWN")]
        AWISYSTEMUNKNOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-START-SERVICE")]
        AWICANNOTSTARTSERVICE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-CONNECT-DA-SERVER")]
        AWICANNOTCONNECTDASERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-DISCONNECT-DA-SERVER")]
        AWICANNOTDISCONNECTDASERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-REFRESH-DA-SERVER")]
        AWICANNOTREFRESHDASERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DA-SERVER-SHUTDOWN")]
        AWIDASERVERSHUTDOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DA-SERVER-UNAVAILABLE")]
        AWIDASERVERUNAVAILABLE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-CONNECT-AE-SERVER")]
        AWICANNOTCONNECTAESERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-DISCONNECT-AE-SERVER")]
        AWICANNOTDISCONNECTAESERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-CANNOT-REFRESH-AE-SERVER")]
        AWICANNOTREFRESHAESERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-AE-SERVER-SHUTDOWN")]
        AWIAESERVERSHUTDOWN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-AE-SERVER-UNAVAILABLE")]
        AWIAESERVERUNAVAILABLE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-UNKNOWN-EVENT-ATTRIBUTES")]
        AWIUNKNOWNEVENTATTRIBUTES,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-HANDLE-EVENTS-ERROR")]
        AWIHANDLEEVENTSERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ACK-EVENTS-ERROR")]
        AWIACKEVENTSERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-HANDLE-ITEMS-ERROR")]
        AWIHANDLEITEMSERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-COMPASS-COMMUNICATION-ERROR")]
        AWICOMPASSCOMMUNICATIONERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-FAILED-TO-SUBSCRIBE-TO-ITEM")]
        AWIFAILEDTOSUBSCRIBETOITEM,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-DATA-BUFFER-OVERRUN")]
        AWIDATABUFFEROVERRUN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALARM-BUFFER-OVERRUN")]
        AWIALARMBUFFEROVERRUN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ILLEGAL-ALIAS-DEFINITION")]
        AWIILLEGALALIASDEFINITION,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ALIAS-RUNTIME-ERROR")]
        AWIALIASRUNTIMEERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-BAD-NO-DATA-AVAILABLE")]
        AWIBADNODATAAVAILABLE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-BAD-SENSOR-FAILURE")]
        AWIBADSENSORFAILURE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-UNCERTAIN-LOWER-LIMIT-EXCEEDED")]
        AWIUNCERTAINLOWERLIMITEXCEEDED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-UNCERTAIN-HIGHER-LIMIT-EXCEEDED")]
        AWIUNCERTAINHIGHERLIMITEXCEEDED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-UNCERTAIN-TRIGGER-TIMEOUT")]
        AWIUNCERTAINTRIGGERTIMEOUT,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-VECTOR-COMPANION-CHANNEL-SENSOR-OK-VIOLATION")]
        AWIVECTORCOMPANIONCHANNELSENSOROKVIOLATION,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ILLEGAL-PHASE")]
        AWIILLEGALPHASE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-ILLEGAL-AMPLITUDE")]
        AWIILLEGALAMPLITUDE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-BAD")]
        AWIBAD,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-UNCERTAIN")]
        AWIUNCERTAIN,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-UNKNOWN-ERROR-FROM-AE-SERVER")]
        AWIUNKNOWNERRORFROMAESERVER,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-NOT-USED")]
        AWINOTUSED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-PDAU-GONE")]
        AWIPDAUGONE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-PDAU-CHECKSUM-ERROR")]
        AWIPDAUCHECKSUMERROR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("AWI-NO-OF-ALARM-ENUMS")]
        AWINOOFALARMENUMS,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(TypeName="alarmset-enum", Namespace="http://norsavex.com/compass")]
    public enum alarmsetenum {
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-NOTUSED")]
        ALANOTUSED,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-SET")]
        ALASET,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-CLEAR")]
        ALACLEAR,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-SPIKE")]
        ALASPIKE,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-CLEAR-ALL-ALARMS")]
        ALACLEARALLALARMS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-CLEAR-SYS-ALARMS")]
        ALACLEARSYSALARMS,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("ALA-NO-OF-ALARMSET")]
        ALANOOFALARMSET,
    }
}
