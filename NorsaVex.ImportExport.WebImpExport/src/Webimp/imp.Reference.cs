namespace NorsaVex.ImportExport.WebImpExport.Webimp {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void keepaliveCompletedEventHandler(object sender, keepaliveCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void infoCompletedEventHandler(object sender, infoCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void scalarimportLimitcheckCompletedEventHandler(object sender, scalarimportLimitcheckCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void scalarimportCompletedEventHandler(object sender, scalarimportCompletedEventArgs e);
}
