namespace NorsaVex.ImportExport.CompassDb.Setup {
    using System.Xml.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum ActiveAlarm {
        
        ActiveAlarm,
        
        InactiveAlarm,
        
        AllActiveAlarm,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Acknowledge {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AC-NACK")]
        XPACNACK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AC-ACKN")]
        XPACACKN,
        
        AllAcknowledge,
    }
}
