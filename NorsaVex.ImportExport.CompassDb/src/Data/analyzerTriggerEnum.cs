namespace NorsaVex.ImportExport.CompassDb.Data {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public enum analyzerTriggerEnum {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TACHO-TRIGGER")]
        XPTACHOTRIGGER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-POS-TRIGGER-CHX")]
        XPPOSTRIGGERCHX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NEG-TRIGGER-CHX")]
        XPNEGTRIGGERCHX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-FREE-RUN")]
        XPFREERUN,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-POS-TRIGGER-CHY")]
        XPPOSTRIGGERCHY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NEG-TRIGGER-CHY")]
        XPNEGTRIGGERCHY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-START-MEAS")]
        XPSTARTMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-ANALYZER-TRIGGERS")]
        XPNOOFANALYZERTRIGGERS,
    }
}
