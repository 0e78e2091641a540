namespace NorsaVex.ImportExport.WebImpExport.Webimp {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Xml;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="impServer", Namespace="http://norsavex.com/compass")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(alarm))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(scalar))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(errreturn))]
    public class impServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback infoOperationCompleted;
        
        private System.Threading.SendOrPostCallback keepaliveOperationCompleted;
        
        private System.Threading.SendOrPostCallback scalarimportOperationCompleted;
        
        private System.Threading.SendOrPostCallback scalarimportLimitcheckOperationCompleted;
        
        private System.Threading.SendOrPostCallback alarmimportOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public impServer() {
            this.Url = global::NorsaVex.ImportExport.WebImpExport.Properties.Settings.Default.WebImpExportModule_Webimp_webimpServer;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event infoCompletedEventHandler infoCompleted;
        
        /// <remarks/>
        public event keepaliveCompletedEventHandler keepaliveCompleted;
        
        /// <remarks/>
        public event scalarimportCompletedEventHandler scalarimportCompleted;
        
        /// <remarks/>
        public event scalarimportLimitcheckCompletedEventHandler scalarimportLimitcheckCompleted;
        
        /// <remarks/>
        public event alarmimportCompletedEventHandler alarmimportCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/IImportServer/info", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("interface-version")]
        public int info(id id) {
            object[] results = this.Invoke("info", new object[] {
                        id});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void infoAsync(id id) {
            this.infoAsync(id, null);
        }
        
        /// <remarks/>
        public void infoAsync(id id, object userState) {
            if ((this.infoOperationCompleted == null)) {
                this.infoOperationCompleted = new System.Threading.SendOrPostCallback(this.OninfoOperationCompleted);
            }
            this.InvokeAsync("info", new object[] {
                        id}, this.infoOperationCompleted, userState);
        }
        
        private void OninfoOperationCompleted(object arg) {
            if ((this.infoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.infoCompleted(this, new infoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/IImportServer/keepalive", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public errreturn[] keepalive(id id) {
            object[] results = this.Invoke("keepalive", new object[] {
                        id});
            return ((errreturn[])(results[0]));
        }
        
        /// <remarks/>
        public void keepaliveAsync(id id) {
            this.keepaliveAsync(id, null);
        }
        
        /// <remarks/>
        public void keepaliveAsync(id id, object userState) {
            if ((this.keepaliveOperationCompleted == null)) {
                this.keepaliveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnkeepaliveOperationCompleted);
            }
            this.InvokeAsync("keepalive", new object[] {
                        id}, this.keepaliveOperationCompleted, userState);
        }
        
        private void OnkeepaliveOperationCompleted(object arg) {
            if ((this.keepaliveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.keepaliveCompleted(this, new keepaliveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/IImportServer/scalarimport", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public errreturn[] scalarimport(id id, scalar[] sa) {
            object[] results = this.Invoke("scalarimport", new object[] {
                        id,
                        sa});
            return ((errreturn[])(results[0]));
        }
        
        /// <remarks/>
        public void scalarimportAsync(id id, scalar[] sa) {
            this.scalarimportAsync(id, sa, null);
        }
        
        /// <remarks/>
        public void scalarimportAsync(id id, scalar[] sa, object userState) {
            if ((this.scalarimportOperationCompleted == null)) {
                this.scalarimportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscalarimportOperationCompleted);
            }
            this.InvokeAsync("scalarimport", new object[] {
                        id,
                        sa}, this.scalarimportOperationCompleted, userState);
        }
        
        private void OnscalarimportOperationCompleted(object arg) {
            if ((this.scalarimportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scalarimportCompleted(this, new scalarimportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/IImportServer/scalarimportLimitcheck", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public errreturn[] scalarimportLimitcheck(id id, scalar[] sa) {
            object[] results = this.Invoke("scalarimportLimitcheck", new object[] {
                        id,
                        sa});
            return ((errreturn[])(results[0]));
        }
        
        /// <remarks/>
        public void scalarimportLimitcheckAsync(id id, scalar[] sa) {
            this.scalarimportLimitcheckAsync(id, sa, null);
        }
        
        /// <remarks/>
        public void scalarimportLimitcheckAsync(id id, scalar[] sa, object userState) {
            if ((this.scalarimportLimitcheckOperationCompleted == null)) {
                this.scalarimportLimitcheckOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscalarimportLimitcheckOperationCompleted);
            }
            this.InvokeAsync("scalarimportLimitcheck", new object[] {
                        id,
                        sa}, this.scalarimportLimitcheckOperationCompleted, userState);
        }
        
        private void OnscalarimportLimitcheckOperationCompleted(object arg) {
            if ((this.scalarimportLimitcheckCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scalarimportLimitcheckCompleted(this, new scalarimportLimitcheckCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/IImportServer/alarmimport", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("earr")]
        public errreturn[] alarmimport(id id, alarm[] aa) {
            object[] results = this.Invoke("alarmimport", new object[] {
                        id,
                        aa});
            return ((errreturn[])(results[0]));
        }
        
        /// <remarks/>
        public void alarmimportAsync(id id, alarm[] aa) {
            this.alarmimportAsync(id, aa, null);
        }
        
        /// <remarks/>
        public void alarmimportAsync(id id, alarm[] aa, object userState) {
            if ((this.alarmimportOperationCompleted == null)) {
                this.alarmimportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnalarmimportOperationCompleted);
            }
            this.InvokeAsync("alarmimport", new object[] {
                        id,
                        aa}, this.alarmimportOperationCompleted, userState);
        }
        
        private void OnalarmimportOperationCompleted(object arg) {
            if ((this.alarmimportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.alarmimportCompleted(this, new alarmimportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class id {
        
        private string timestampField;
        
        private string requesteridField;
        
        private string databaseField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string timestamp {
            get {
                return this.timestampField;
            }
            set {
                this.timestampField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute("requester-id", IsNullable=true)]
        public string requesterid {
            get {
                return this.requesteridField;
            }
            set {
                this.requesteridField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string database {
            get {
                return this.databaseField;
            }
            set {
                this.databaseField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class alarm {
        
        private string keyField;
        
        private string stampField;
        
        private alarmenum alcodeField;
        
        private alarmsetenum flagField;
        
        private string messageField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string stamp {
            get {
                return this.stampField;
            }
            set {
                this.stampField = value;
            }
        }
        
        /// <remarks/>
        public alarmenum alcode {
            get {
                return this.alcodeField;
            }
            set {
                this.alcodeField = value;
            }
        }
        
        /// <remarks/>
        public alarmsetenum flag {
            get {
                return this.flagField;
            }
            set {
                this.flagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class scalar {
        
        private string keyField;
        
        private string stampField;
        
        private double valField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string stamp {
            get {
                return this.stampField;
            }
            set {
                this.stampField = value;
            }
        }
        
        /// <remarks/>
        public double val {
            get {
                return this.valField;
            }
            set {
                this.valField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(TypeName="err-return", Namespace="http://norsavex.com/compass")]
    public class errreturn {
        
        private int inxField;
        
        private errenum errField;
        
        private string errstrField;
        
        private string keyField;
        
        /// <remarks/>
        public int inx {
            get {
                return this.inxField;
            }
            set {
                this.inxField = value;
            }
        }
        
        /// <remarks/>
        public errenum err {
            get {
                return this.errField;
            }
            set {
                this.errField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute("err-str", IsNullable=true)]
        public string errstr {
            get {
                return this.errstrField;
            }
            set {
                this.errstrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void alarmimportCompletedEventHandler(object sender, alarmimportCompletedEventArgs e);
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class infoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal infoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class keepaliveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal keepaliveCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public errreturn[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((errreturn[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class scalarimportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal scalarimportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public errreturn[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((errreturn[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class scalarimportLimitcheckCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal scalarimportLimitcheckCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public errreturn[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((errreturn[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class alarmimportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal alarmimportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public errreturn[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((errreturn[])(this.results[0]));
            }
        }
    }
}
