namespace NorsaVex.ImportExport.CompassDb.Data {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(TypeName="event-kind", Namespace="http://norsavex.com/plot")]
    public enum eventkind {
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-SCALAR")]
        SOAPSCALAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-COMP-SCALAR")]
        SOAPCOMPSCALAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-PROFILE")]
        SOAPPROFILE,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-ARRAY")]
        SOAPARRAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-DIGITAL")]
        SOAPDIGITAL,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-MACHINE-STATE")]
        SOAPMACHINESTATE,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-MIN-MAX-ARRAY")]
        SOAPMINMAXARRAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-RU-ARRAY")]
        SOAPRUARRAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-CD-ARRAY")]
        SOAPCDARRAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-DUT")]
        SOAPDUT,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-TF")]
        SOAPTF,
        
        SOAPSEG,
        
        [System.Xml.Serialization.SoapEnumAttribute("SOAP-NO-OF-EVENT-KINDS")]
        SOAPNOOFEVENTKINDS,
    }
}
