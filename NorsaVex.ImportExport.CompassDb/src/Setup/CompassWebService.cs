namespace NorsaVex.ImportExport.CompassDb.Setup {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Xml.Schema;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Transducer {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RADIAL-ACCELEROMETER")]
        XPRADIALACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AXIAL-ACCELEROMETER")]
        XPAXIALACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X-ACCELEROMETER")]
        XPXACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Y-ACCELEROMETER")]
        XPYACCELEROMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-AC")]
        XPUSERTEXTAC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RADIAL-DISPL-TRANSDUCER")]
        XPRADIALDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AXIAL-DISPL-TRANSDUCER")]
        XPAXIALDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X-DISPL-TRANSDUCER")]
        XPXDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Y-DISPL-TRANSDUCER")]
        XPYDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-DC-AC")]
        XPUSERTEXTDCAC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PHASE-REF-TACHO")]
        XPPHASEREFTACHO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PULSE-DIV-TACHO")]
        XPPULSEDIVTACHO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-KEYBOARD-INPUT-TACHOMETER")]
        XPKEYBOARDINPUTTACHOMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ANALOG-TACHO")]
        XPANALOGTACHO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DC-AXIAL-DISPL-TRANSDUCER")]
        XPDCAXIALDISPLTRANSDUCER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-THERMOMETER")]
        XPTHERMOMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-DC")]
        XPUSERTEXTDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MACHINE-DRIVE")]
        XPMACHINEDRIVE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TURNING-DRIVE")]
        XPTURNINGDRIVE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-DI")]
        XPUSERTEXTDI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DANGER-RELAY")]
        XPDANGERRELAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ALERT-RELAY")]
        XPALERTRELAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MACHINE-STATE-RELAY")]
        XPMACHINESTATERELAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TRIP-RELAY")]
        XPTRIPRELAY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-KI")]
        XPUSERTEXTKI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MANOMETER")]
        XPMANOMETER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MEASUREMENT-TRIGGER")]
        XPMEASUREMENTTRIGGER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-USER-TEXT-COMPUTED")]
        XPUSERTEXTCOMPUTED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-TRANSDUCERS")]
        XPNOOFTRANSDUCERS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-TRANSDUCER-DEFINED")]
        NOTRANSDUCERDEFINED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Detector {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMS")]
        XPRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMS-P")]
        XPRMSP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMS-PP")]
        XPRMSPP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK")]
        XPPEAK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK-TO-PEAK")]
        XPPEAKTOPEAK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK-DIV-RMS")]
        XPPEAKDIVRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PEAK-MUL-RMS")]
        XPPEAKMULRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ORBIT-PEAK")]
        XPORBITPEAK,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ESD")]
        XPESD,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OLD-NO-OF-DETECTORS")]
        XPOLDNOOFDETECTORS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DSMAX")]
        XPDSMAX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY-RMS")]
        XPMAXXYRMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY-P")]
        XPMAXXYP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY-PP")]
        XPMAXXYPP,
        
        MinDetector,
        
        MaxDetector,
        
        AbsMaxDetector,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-DETECTORS")]
        XPNOOFDETECTORS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-DETECTOR-DEFINED")]
        NODETECTORDEFINED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Weighting {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RECTANGULAR")]
        XPRECTANGULAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-HANNING")]
        XPHANNING,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-WEIGHTING-MODES")]
        XPNOOFWEIGHTINGMODES,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-WEIGHTING-DEFINED")]
        NOWEIGHTINGDEFINED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Language {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-NOT-SET-YET")]
        XPDBLANGNOTSETYET,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-ENG")]
        XPDBLANGENG,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-GER")]
        XPDBLANGGER,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-FRA")]
        XPDBLANGFRA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-POR")]
        XPDBLANGPOR,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DB-LANG-RUS")]
        XPDBLANGRUS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-DB-LANG")]
        XPNOOFDBLANG,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AmplitudeScale {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LOGARITHMIC")]
        XPLOGARITHMIC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LINEAR")]
        XPLINEAR,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-SCALINGS")]
        XPNOOFSCALINGS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-AMPLITUDESCALE-DEFINED")]
        NOAMPLITUDESCALEDEFINED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum Integration {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INTEGRATION-0")]
        XPINTEGRATION0,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INTEGRATION-1")]
        XPINTEGRATION1,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INTEGRATION-2")]
        XPINTEGRATION2,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-NO-OF-INTEGRATIONS")]
        XPNOOFNOOFINTEGRATIONS,
        
        [System.Xml.Serialization.SoapEnumAttribute("NO-INTEGRATION-DEFINED")]
        NOINTEGRATIONDEFINED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum AlarmKind {
        
        YellowAlarm,
        
        RedAlarm,
        
        BlueAlarm,
        
        AllAlarmKind,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MachineState {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-STOPPED")]
        XPSTOPPED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TURNING")]
        XPTURNING,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RUN-UP")]
        XPRUNUP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RUNNING")]
        XPRUNNING,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-COAST-DOWN")]
        XPCOASTDOWN,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OTHERW")]
        XPOTHERW,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ALL-STATES")]
        XPALLSTATES,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-INVALID-STATE")]
        XPINVALIDSTATE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-TEMPORARY-STATE")]
        XPTEMPORARYSTATE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MACHINE-STATES")]
        XPNOOFMACHINESTATES,
        
        AllMachineState,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MonExt {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ME-CORRELATION")]
        XPMECORRELATION,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ME-RESTRICTED")]
        XPMERESTRICTED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ME-PROFILE")]
        XPMEPROFILE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MON-EXTS")]
        XPNOOFMONEXTS,
        
        AllMonExt,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NoteChangeAction {
        
        NewAction,
        
        EditAction,
        
        DeleteAction,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum MeasName {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-MON")]
        XPNOMON,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DC")]
        XPDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LP")]
        XPLP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-BP")]
        XPBP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XH2-MA")]
        XPXH2MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X1-MA")]
        XPX1MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X1-PH")]
        XPX1PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X2-MA")]
        XPX2MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X2-PH")]
        XPX2PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X3-MA")]
        XPX3MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X3-PH")]
        XPX3PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X4-MA")]
        XPX4MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X4-PH")]
        XPX4PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X5-MA")]
        XPX5MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X5-PH")]
        XPX5PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X6-MA")]
        XPX6MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X6-PH")]
        XPX6PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X7-MA")]
        XPX7MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X7-PH")]
        XPX7PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X8-MA")]
        XPX8MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X8-PH")]
        XPX8PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X9-MA")]
        XPX9MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X9-PH")]
        XPX9PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X10-MA")]
        XPX10MA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-X10-PH")]
        XPX10PH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AP")]
        XPAP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RPM")]
        XPRPM,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DI")]
        XPDI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RO")]
        XPRO,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-SP")]
        XPSP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AS")]
        XPAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CEP")]
        XPCEP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ES")]
        XPES,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OCT-1")]
        XPOCT1,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OCT-3")]
        XPOCT3,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OCT-12")]
        XPOCT12,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-KURTH")]
        XPKURTH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYDC")]
        XPCYDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYLP")]
        XPCYLP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYBP")]
        XPCYBP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYAS")]
        XPCYAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RUAS")]
        XPRUAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CDAS")]
        XPCDAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-LPT")]
        XPLPT,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DUT")]
        XPDUT,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ET")]
        XPET,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MS")]
        XPMS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-KI")]
        XPKI,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MC")]
        XPMC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-PHONE")]
        XPPHONE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-DDC")]
        XPDDC,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-SMAX")]
        XPSMAX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CV")]
        XPCV,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-IV")]
        XPIV,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MEAS-NAMES")]
        XPNOOFMEASNAMES,
        
        AllMeasName,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXMEAS")]
        XPMAXMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MAXXY")]
        XPMAXXY,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RDA")]
        XPRDA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-MINMEAS")]
        XPMINMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RESIDUAL")]
        XPRESIDUAL,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XXMA")]
        XPXXMA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XXPH")]
        XPXXPH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XYMA")]
        XPXYMA,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-XYPH")]
        XPXYPH,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-AUX")]
        XPAUX,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-SVS")]
        XPSVS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-RMSMEAS")]
        XPRMSMEAS,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CYPP")]
        XPCYPP,
        
        XPAG,
        
        XPMF,
        
        XPRT,
        
        XPRG,
        
        XPCM,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-NO-OF-MEAS-ENUM")]
        XPNOOFMEASENUM,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NodeLine {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-ONLINE")]
        XPONLINE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-OFFLINE")]
        XPOFFLINE,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-COMPUTED")]
        XPCOMPUTED,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-WEBIMP")]
        XPWEBIMP,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-CMM")]
        XPCMM,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-VIM")]
        XPVIM,
        
        AllNodeLine,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NodeAlarmState {
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Off")]
        XPOff,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-On")]
        XPOn,
        
        [System.Xml.Serialization.SoapEnumAttribute("XP-Blink")]
        XPBlink,
        
        AllNodeAlarmState,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public enum NodeType {
        
        Server,
        
        Plant,
        
        MachineGroup,
        
        Machine,
        
        MachinePart,
        
        Channel,
        
        MachineState,
        
        Measurement,
        
        DoNotExist,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass/encoded")]
    public enum RotationDirection {
        
        Undefined,
        
        Clockwise,
        
        CounterClockwise,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass/encoded")]
    public enum MeasurementSubType {
        
        None,
        
        AirGap,
        
        MagneticFlux,
        
        RotorTemp,
        
        RunnerGap,
        
        MinimumAirGap,
        
        MaximumAirGap,
        
        AverageAirGap,
        
        RotorRoundness,
        
        StatorRoundness,
        
        RotorOffsetMagn,
        
        RotorOffsetPhase,
        
        StatorOffsetMagn,
        
        StatorOffsetPhase,
    }
}
