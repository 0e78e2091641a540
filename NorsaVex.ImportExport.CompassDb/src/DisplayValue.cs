/*
 * Turns one NodeDetails record plus a key into display data for a measurement node: its physical
 * parameter, unit, detector suffix, digital state texts, logic value strings and several flags.
 * Units and parameters take one of two paths, chosen by the node line. XPCMM and XPWEBIMP nodes
 * return the computed strings stored in details. Other nodes go through transducer-by-integration
 * tables to a PhysParam or a PhysParamClass; the class picks a PhysUnit from one of three
 * detector-specific arrays, and measUnitTable can override the result. Display texts come from
 * TextRepository.Instance, keyed by enum member names. GetAnyUnit and GetAnyPhysParam write to
 * details.integration, and GetAnyUnit refreshes the isDbUnit field, so the order in which getters
 * run can change what later getters return.
 */
using System;

using NorsaVex.Compass;
using NorsaVex.ImportExport;
using NorsaVex.ImportExport.CompassDb.Setup;

namespace NorsaVex.ImportExport.CompassDb
{
    /// <summary>
    /// A read-mostly view over a NodeDetails instance. Nearly every property is computed on each
    /// access and is not cached.
    /// </summary>
    [Serializable]
    public class DisplayValue
    {
        #region Properties

                /// <summary>
                /// Members after None take consecutive values in declaration order, so Acceleration
                /// is 1 and CmmComputedMeasurement is 14.
                /// </summary>
                public enum ParameterClass {None = 0, Acceleration, Velocity, Displacement, Vibration, Position, Phase, Temperature, Pressure, RotationalSpeed, UserText,
            ComputedMeasurement, PrimaryMeasurement, AdaptedMeasurement, CmmComputedMeasurement};

        public  MeasName            MeasEnum         { get { return (details.MeasEnum);           } }
        /// <summary>
        /// Splits MeasurementKey on '/' and parses the fourth segment as an integer. For example,
        /// "a/b/c/7" gives 7. A key with fewer than four segments, or a fourth segment that is not
        /// a valid Int32, gives -1.
        /// </summary>
        public  int                 MachineStateIndex {get {
                int index = -1;
                string[] splitList = MeasurementKey.Split( new Char[]{'/'});
                if (splitList.Length >= 4)
                {
                    try
                    {
                        // Int32.Parse throws on text that is not numeric or that overflows. The
                        // empty catch swallows that exception and leaves index at -1.
                        index = Int32.Parse(splitList[3]); 
                    }
                    catch
                    {}
                }
                    return(index);
        } }
        public  string              NodeName         { get { return (details.NodeName);           } }
        public  string              NodeNameExtended { get { return (details.NodeNameEx);         } }
        /// <summary>
        /// Returns the key given to the constructor, which is separate from MeasurementKey in
        /// details.
        /// </summary>
        public  string              KeyIdentifier    { get { return (Key); } }
        public  string              MeasurementKey   { 
            get { 
                return (details.MeasNodeKey);         
            } 
        }
        /// <summary>
        /// IsAdapted and IsPrimary are exact complements, and both read details.Continuous.
        /// </summary>
        public bool IsAdapted   { get { return(!details.Continuous); } }
        public bool IsPrimary { get { return(details.Continuous); } }
        public bool IsComputed { get { return(details.nodeLine == NodeLine.XPCOMPUTED); } }
        public  string              MeasurementName     { get { return (details.MeasurementName); } }
        /// <summary>
        /// Only Active and Passive produce text, and that text is a fixed literal rather than a
        /// TextRepository lookup. Delayed and Invalid states give string.Empty.
        /// </summary>
        public string               GetLogicValue( double value)
        {
            switch (getState(value))
            {
                case State.Active:
                    return("Active");
                case State.Passive:
                    return("Passive");
            }
            return(string.Empty);
        }
        /// <summary>
        /// Decodes a numeric logic value into a State. XPCMM nodes use a two-state code (0/1);
        /// every other node line uses the three-state code 0/1/2, which matches the State enum
        /// values.
        /// </summary>
        private State getState(double value)
        {
            // Math.Round defaults to round-half-to-even, so 1.5 becomes 2 and 2.5 also becomes 2.
            // For a non-CMM node, 1.5 therefore decodes as Active, not Delayed.
            int ival = (int)(Math.Round(value));
            // In the CMM code, 1 means Active and 2 is Invalid. For example, GetLogicValue(2.0)
            // returns "Active" on an online node but an empty string on a CMM node.
            if (details.nodeLine == NodeLine.XPCMM)
            {
                if (ival == 0)
                    return(State.Passive);
                else if (ival == 1)
                    return(State.Active);
                else
                    return(State.Invalid);
            }
            else
            {
                if (ival == 0)
                    return (State.Passive);
                else if (ival == 1)
                    return (State.Delayed);
                else if (ival == 2)
                    return (State.Active);
                else
                    return (State.Invalid);
            }
        }

        /// <summary>
        /// Each read calls GetAnyUnit again. That call can rewrite details.integration and
        /// isDbUnit.
        /// </summary>
        public  string      Unit           { get { return GetAnyUnit();                                   } }
        /// <summary>
        /// The space is always appended, so a measurement whose GetDetectorType result is empty
        /// ends with a trailing space, e.g. "mm/s ".
        /// </summary>
        public  string      UnitExtended   { get { return GetAnyUnit() + " " + GetDetectorType();         } }
        public  string      PhysicalParameter { get { return(GetAnyPhysParam()); } }
        /// <summary>
        /// isDbUnit is set only as a side effect of the unit methods, so this property runs
        /// GetAnyUnit and discards the string before reading the field.
        /// </summary>
        public bool IsDbUnit       { get { GetAnyUnit(); return (isDbUnit); } }
        public bool IsHanning      { get { return(details.weighting == Weighting.XPHANNING);                  } }
        /// <summary>
        /// XPWEBIMP and XPCMM nodes get fixed passive/active texts with no delayed text. This
        /// matches getState, which has no Delayed code for XPCMM.
        /// </summary>
        public DigitalStates DigitalInput { get { 
            return(details.nodeLine == NodeLine.XPWEBIMP ||
                   details.nodeLine == NodeLine.XPCMM)? GetSimsLogicStates() : GetDigitalStates();
        } }
        public bool IsLogScale     { get { return(details.scale == AmplitudeScale.XPLOGARITHMIC);             } }
        /// <summary>
        /// Only XPONLINE nodes can report a relay. For any other node line this is false, whatever
        /// the transducer.
        /// </summary>
        public bool IsCompassRelay {
            get
            {
                if (details.nodeLine == NodeLine.XPONLINE)
                    return((details.transducer == Transducer.XPTRIPRELAY)   ||
                           (details.transducer == Transducer.XPDANGERRELAY) ||
                           (details.transducer == Transducer.XPALERTRELAY));
                else
                    return(false);
            }
        }
        /// <summary>
        /// Unlike IsCompassRelay, this ignores the node line and treats the danger relay as a trip
        /// relay.
        /// </summary>
        public bool IsTripRelay    {
            get
            {
                return((details.transducer == Transducer.XPTRIPRELAY) ||
                       (details.transducer == Transducer.XPDANGERRELAY));
            }
        }
        public bool IsAlertRelay   { get { return(details.transducer == Transducer.XPALERTRELAY);             } }

        /// <summary>
        /// Covers the twelve phase measurement names. XPXXPH and XPXYPH are not in measUnitTable,
        /// so the degree unit in GetUnit is fixed only for the ten XPXnPH names.
        /// </summary>
        public bool IsPhaseMeasurement  {
            get
            {
                switch(details.measName)
                {
                    case MeasName.XPX1PH:
                    case MeasName.XPX2PH:
                    case MeasName.XPX3PH:
                    case MeasName.XPX4PH:
                    case MeasName.XPX5PH:
                    case MeasName.XPX6PH:
                    case MeasName.XPX7PH:
                    case MeasName.XPX8PH:
                    case MeasName.XPX9PH:
                    case MeasName.XPX10PH:
                    case MeasName.XPXXPH:
                    case MeasName.XPXYPH:
                        return(true);
                    default:
                        return(false);
                }
            }
        }
        public bool IsOnActive     { get { return(details.onActive);                          } }
        public int  LinesOfSpectrum    { get { return (details.SpectrumLines);                      } }
        public bool IsSpectrumTracking { get { return (details.SpectrumTracking);                   } }
        #endregion

        #region Construction
        /// <summary>
        /// Stores details as given. The unit and parameter getters later assign to its integration
        /// field, so callers that share the same NodeDetails see those assignments.
        /// </summary>
        public DisplayValue(NodeDetails details, string key)
        {
            this.details = details;
            Key = key;
        }
        #endregion

        #region Physical parameter
        /// <summary>
        /// XPCMM and XPWEBIMP nodes return the computed text directly. All other nodes choose by
        /// transducer between a blank, computed, user-defined or table-derived parameter.
        /// </summary>
        private string GetAnyPhysParam()
        {
            if (details.nodeLine == NodeLine.XPCMM ||
                details.nodeLine == NodeLine.XPWEBIMP)
                return(GetCompPhysParam());
            else
            {
                // A DC measurement has its integration cleared. GetPhysParam then falls to column
                // 1, and GetUserPhysParam falls to its default userPhysParam. The assignment stays
                // on details after this call returns.
                if(details.measName == MeasName.XPDC)
                    details.integration = Integration.NOINTEGRATIONDEFINED;

                // NOTRANSDUCERDEFINED gives an empty string. Transducers not listed here go to the
                // table lookup in GetPhysParam.
                switch(details.transducer)
                {
                    case Transducer.NOTRANSDUCERDEFINED:
                        return("");
                    case Transducer.XPUSERTEXTCOMPUTED:
                        return(GetCompPhysParam());
                    case Transducer.XPUSERTEXTAC:
                    case Transducer.XPUSERTEXTDCAC:
                    case Transducer.XPUSERTEXTDC:
                    case Transducer.XPUSERTEXTDI:
                    case Transducer.XPUSERTEXTKI:
                        return(GetUserPhysParam());
                    default:
                        return(GetPhysParam());
                }
            }
        }

        /// <summary>
        /// A null computed parameter becomes an empty string, so callers never receive null from
        /// this path.
        /// </summary>
        private string GetCompPhysParam()
        {
            return((details.compPhysParam != null)? details.compPhysParam : "");
        }

        /// <summary>
        /// The integration picks one of four user texts. NOINTEGRATIONDEFINED and any other value
        /// fall to the generic userPhysParam. A null field gives "".
        /// </summary>
        private string GetUserPhysParam()
        {
            switch(details.integration)
                {
                    case Integration.XPINTEGRATION0:
                        return((details.userPhysParam0 != null)? details.userPhysParam0 : "");
                    case Integration.XPINTEGRATION1:
                        return((details.userPhysParam1 != null)? details.userPhysParam1 : "");
                    case Integration.XPINTEGRATION2:
                        return((details.userPhysParam2 != null)? details.userPhysParam2 : "");
                    default:
                        return((details.userPhysParam != null)? details.userPhysParam : "");
                }
        }

        private string GetPhysParam()
        {
            int i;
            // The integration value is used directly as the column index into a three-column
            // table, so it must be 0 to 2. With no integration, DC uses column 1 and every other
            // measurement uses column 0.
            if (details.integration != Integration.NOINTEGRATIONDEFINED)
                i = (int)details.integration;
            else if (details.measName == MeasName.XPDC)
                i = 1;
            else
                i = 0;

            // The row is the transducer's integer value, and the table has 28 rows. For example,
            // transducer value 0 on a DC node reads physParamTable[0,1] = PP_RADIAL_VEL and looks
            // up "PhysParam.PP_RADIAL_VEL.Text".
            return(TextRepository.Instance.GetText("PhysParam." + physParamTable[(int)details.transducer, i].ToString() + ".Text"));
        }
        #endregion

        #region Unit
        /// <summary>
        /// Mirrors GetAnyPhysParam's dispatch. Along the way it sets isDbUnit on every branch
        /// except the XPUSERTEXTDCAC phase branch, where the field keeps its previous value.
        /// </summary>
        string GetAnyUnit()
        {
            if (details.nodeLine == NodeLine.XPCMM ||
                details.nodeLine == NodeLine.XPWEBIMP)
                return(GetCompUnit());
            else
            {
                // This has the same DC reset as GetAnyPhysParam, so whichever of Unit or
                // PhysicalParameter runs first, details ends up the same.
                if(details.measName == MeasName.XPDC)
                    details.integration = Integration.NOINTEGRATIONDEFINED;

                switch(details.transducer)
                {
                    case Transducer.NOTRANSDUCERDEFINED:
                        isDbUnit = false;
                        return("");
                    case Transducer.XPUSERTEXTCOMPUTED:
                        return(GetCompUnit());
                    case Transducer.XPUSERTEXTDCAC:
                        // Forces integration 0 so GetUserUnit reads userUnit0. The assignment
                        // persists, so a later PhysicalParameter call on an XPUSERTEXTDCAC
                        // transducer reads userPhysParam0. It also overrides the DC reset made
                        // just above.
                        details.integration = Integration.XPINTEGRATION0;
                        // A phase measurement shows degrees regardless of the user unit texts.
                        return(IsPhaseMeasurement? 
                            TextRepository.Instance.GetText("PhysUnit.UNIT_DEGREE.Text") : 
                            GetUserUnit());
                    default:
                        // A user unit counts as defined whenever its field is non-null, even if it
                        // is empty, and in that case it takes precedence over the table unit.
                        if(userUnitDefined())
                            return(GetUserUnit());
                        else
                            return(GetUnit());
                }
            }
        }

        string GetCompUnit()
        {
            // Computed units are never treated as decibels.
            isDbUnit = false;
            return((details.compUnit != null)? details.compUnit : "");
        }

        string GetUserUnit()
        {
            // Starts empty so that a null field in the selected branch yields "" rather than null.
            string s = "";
            switch(details.integration)
            {
                case Integration.XPINTEGRATION0:
                    if (details.userUnit0 != null)
                        s = details.userUnit0;
                    break;
                case Integration.XPINTEGRATION1:
                    if (details.userUnit1 != null)
                        s = details.userUnit1;
                    break;
                case Integration.XPINTEGRATION2:
                    if (details.userUnit2 != null)
                        s = details.userUnit2;
                    break;
                default:
                    if (details.userUnit != null)
                        s = details.userUnit;
                    break;
            }

            // Non-DC user units are reshaped by detector. A crest factor is dimensionless and
            // becomes empty; XPPEAKMULRMS squares the unit, so "mm/s" becomes "(mm/s)²"; XPESD
            // gives "(mm/s)²s²".
            if(details.measName != MeasName.XPDC)
            {
                        if(details.detector == Detector.XPPEAKDIVRMS)
                            s = "";
                        else if(details.detector == Detector.XPPEAKMULRMS)
                            s = "(" + s + ")²";
                        else if(details.detector == Detector.XPESD)
                            s = "(" + s + ")²s²";           
            }
            // The user unit text is left as it is, and the fixed-unit table only decides isDbUnit.
            // Only UNIT_DB counts here, so XPSP and XPCEP are the only measurements flagged as dB
            // on this path.
            isDbUnit = false;
            for ( int i = 0; i < measUnitTable.Length; i++)
            {
                if (details.measName ==  (measUnitTable[i].measName))
                {
                    isDbUnit = (measUnitTable[i].unitNo == PhysUnit.UNIT_DB);
                    break;
                }
            }
            return s;
        }

        /// <summary>
        /// Builds a unit in three steps: transducer and integration give a parameter class, the
        /// class and detector give a unit, and a fixed-unit measurement can then override that
        /// unit.
        /// </summary>
        string GetUnit()
        {
            int i;
            PhysParamClass ppcClass;
            PhysUnit unit;
            
            // The column rule is the same as in GetPhysParam, so the parameter and the unit come
            // from the same cell position in their two tables.
            if (details.integration != Integration.NOINTEGRATIONDEFINED)
                i = (int)details.integration;
            else if (details.measName == MeasName.XPDC)
                i = 1;
            else
                i = 0;

            ppcClass = physParamClassTable[(int)details.transducer, i];
            // A logarithmic scale swaps the linear acceleration and velocity classes for their LOG
            // variants. In the three unit arrays, each LOG class maps to the same unit as its LIN
            // class.
            if (details.scale == AmplitudeScale.XPLOGARITHMIC)
            {
                if (ppcClass == PhysParamClass.PP_CL_ACC_LIN)
                    ppcClass = PhysParamClass.PP_CL_ACC_LOG;
                else if (ppcClass == PhysParamClass.PP_CL_VEL_LIN)
                    ppcClass = PhysParamClass.PP_CL_VEL_LOG;
            }
            // DC ignores the detector. Otherwise, for example, an ACC_LIN class gives
            // UNIT_METER_S2 normally, UNIT_METER_S2_2 for XPPEAKMULRMS, UNIT_METER_S2_2_S2 for
            // XPESD and UNIT_NONE for a crest factor.
            if(details.measName == MeasName.XPDC)
                unit = currentUnit[(int)ppcClass];
            else if(details.detector == Detector.XPPEAKDIVRMS)
                unit = PhysUnit.UNIT_NONE;
            else if(details.detector == Detector.XPPEAKMULRMS)
                unit = currentUnitSq[(int)ppcClass];
            else if(details.detector == Detector.XPESD)
                unit = currentUnitSqS2[(int)ppcClass];
            else
                unit = currentUnit[(int)ppcClass];


            // A measurement listed in measUnitTable replaces the computed unit outright, so XPX1PH
            // always yields UNIT_DEGREE and XPKURTH yields UNIT_NONE. The loop reuses i, because
            // the column index is no longer needed.
            for ( i = 0; i < measUnitTable.Length; i++)
            {
                if (details.measName ==  (measUnitTable[i].measName))
                {
                    unit = measUnitTable[i].unitNo;
                    break;
                }
            }
            // Unlike GetUserUnit, this counts the ISO and USA decibel variants as dB too.
            isDbUnit = unit == PhysUnit.UNIT_DB || unit == PhysUnit.UNIT_DB_ISO || unit == PhysUnit.UNIT_DB_USA;
            // The text key is built from the enum member name, e.g. "PhysUnit.UNIT_METER_S.Text".
            return(TextRepository.Instance.GetText("PhysUnit." + unit.ToString() + ".Text"));
        }        
        #endregion

        #region Digital states
        /// <summary>
        /// Arguments follow the order used for the user texts below: passive, delayed, active. For
        /// drives, onActive decides whether "on" is the active or the passive text. Other
        /// transducers get three empty texts.
        /// </summary>
        private DigitalStates GetDigitalStates()
        {
            switch(details.transducer)
            {
                case Transducer.XPMACHINEDRIVE :
                case Transducer.XPTURNINGDRIVE:
                    string on = TextRepository.Instance.GetText("DigitalState.On.Text");
                    string off = TextRepository.Instance.GetText("DigitalState.Off.Text");
                    string delayed = TextRepository.Instance.GetText("DigitalState.Delayed.Text");
                    // When onActive is true, the active state shows "on"; when it is false, the
                    // active state shows "off".
                    return(details.onActive? new DigitalStates(off, delayed, on) : new DigitalStates(on, delayed, off));
                case Transducer.XPUSERTEXTDI:
                    return(new DigitalStates(details.passiveText, details.delayedText, details.activeText));
                default:
                    return(new DigitalStates("", "", ""));
            }
        }

        /// <summary>
        /// Has an empty delayed text because these node lines have only two logic states.
        /// </summary>
        private DigitalStates GetSimsLogicStates()
        {
            return(new DigitalStates(TextRepository.Instance.GetText("DigitalState.Passive.Text"), "",
                                     TextRepository.Instance.GetText("DigitalState.Active.Text")));
        }
        #endregion

        #region Detector type

        /// <summary>
        /// Only the measurement names listed below get a detector suffix; any other measurement
        /// returns "" before the detector is examined.
        /// </summary>
        string GetDetectorType()
        {
            switch(details.measName)
            {
                case MeasName.XPLP:
                case MeasName.XPBP:
                case MeasName.XPXH2MA:
                case MeasName.XPX1MA:
                case MeasName.XPX2MA:
                case MeasName.XPX3MA:
                case MeasName.XPX4MA:
                case MeasName.XPX5MA:
                case MeasName.XPX6MA:
                case MeasName.XPX7MA:
                case MeasName.XPX8MA:
                case MeasName.XPX9MA:
                case MeasName.XPX10MA:
                case MeasName.XPAP:
                case MeasName.XPAS:
                case MeasName.XPES:
                case MeasName.XPOCT1:
                case MeasName.XPOCT3:
                case MeasName.XPOCT12:
                case MeasName.XPCYLP:
                case MeasName.XPCYBP:
                case MeasName.XPCYAS:
                case MeasName.XPRUAS:
                case MeasName.XPCDAS:
                case MeasName.XPPHONE:
                case MeasName.XPSMAX:
                case MeasName.XPRESIDUAL:
                case MeasName.XPXXMA:
                case MeasName.XPXYMA:
                case MeasName.XPRMSMEAS:
                    break;
                default:
                    return("");
            }

            // XPRMSP and XPPEAK share the Peak text, and XPRMSPP and XPPEAKTOPEAK share PeakPeak.
            // For example, XPBP with XPRMS gives the RMS text, while any detector not listed gives
            // "".
            switch(details.detector)
            {
                case Detector.XPRMS:
                    return(TextRepository.Instance.GetText("Detector.RMS.Text"));
                case Detector.XPRMSP :
                case Detector.XPPEAK :
                    return(TextRepository.Instance.GetText("Detector.Peak.Text"));
                case Detector.XPRMSPP :
                case Detector.XPPEAKTOPEAK:
                    return(TextRepository.Instance.GetText("Detector.PeakPeak.Text"));
                case Detector.XPDSMAX :
                    return(TextRepository.Instance.GetText("Detector.Smax.Text"));
                case Detector.XPMAXXYP :
                    return(TextRepository.Instance.GetText("Detector.Maxxyp.Text"));
                case Detector.XPMAXXYPP :
                    return(TextRepository.Instance.GetText("Detector.Maxxypp.Text"));
                case Detector.XPMAXXYRMS:
                    return(TextRepository.Instance.GetText("Detector.Maxxyrms.Text"));
                case Detector.XPPEAKDIVRMS:
                    return(TextRepository.Instance.GetText("Detector.CrestFactor.Text"));
                default:
                    return("");
            }
        }
        #endregion

        #region utilitities
        /// <summary>
        /// Uses the same integration branches as GetUserUnit, so it tests exactly the field that
        /// GetUserUnit would read.
        /// </summary>
        private bool userUnitDefined()
        {
            switch(details.integration)
            {
                case Integration.XPINTEGRATION0:
                    return(details.userUnit0 != null);
                case Integration.XPINTEGRATION1:
                    return(details.userUnit1 != null);
                case Integration.XPINTEGRATION2:
                    return(details.userUnit2 != null);
                default:
                    return(details.userUnit != null);
            }
        }
        #endregion
        #region Data
        /// <summary>
        /// Returned by KeyIdentifier, and set once in the constructor.
        /// </summary>
        string      Key;
        public string MeasIdentyfier;
        public string DIValue;
        public string ROValue;
        public string LVValue;
        /// <summary>
        /// Holds the dB flag computed by the last unit lookup. It is meaningful only right after
        /// GetAnyUnit, which is why IsDbUnit calls that method first.
        /// </summary>
        bool isDbUnit;
        /// <summary>
        /// Source record for every property. GetAnyUnit and GetAnyPhysParam also write to its
        /// integration field.
        /// </summary>
        NodeDetails      details;

        // Physical parameter per transducer (row) and integration (column)
        private static PhysParam[,] physParamTable = new PhysParam[,]
        {
            {PhysParam.PP_RADIAL_ACC,       PhysParam.PP_RADIAL_VEL,   PhysParam.PP_RADIAL_DISP},
            {PhysParam.PP_AXIAL_ACC,        PhysParam.PP_AXIAL_VEL,    PhysParam.PP_AXIAL_DISP},
            {PhysParam.PP_X_ACC,            PhysParam.PP_X_VEL,        PhysParam.PP_X_DISP},
            {PhysParam.PP_Y_ACC,            PhysParam.PP_Y_VEL,        PhysParam.PP_Y_DISP},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_RADIAL_VIB,       PhysParam.PP_RADIAL_POS,   PhysParam.PP_UNDEFINED},
            {PhysParam.PP_AXIAL_VIB,        PhysParam.PP_AXIAL_POS,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_X_VIB,            PhysParam.PP_X_POS,        PhysParam.PP_UNDEFINED},
            {PhysParam.PP_Y_VIB,            PhysParam.PP_Y_POS,        PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_AXIAL_VIB,        PhysParam.PP_AXIAL_POS,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_TEMPERATURE,  PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_MACHINE_DRIVE,    PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_TURNING_DRIVE,    PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_DANGER_RELAY_POS, PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_ALERT_RELAY_POS,  PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_MA_ST_RELAY_POS,  PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_TRIP_RELAY_POS,   PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_PRESSURE,         PhysParam.PP_PRESSURE,     PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED},
            {PhysParam.PP_UNDEFINED,        PhysParam.PP_UNDEFINED,    PhysParam.PP_UNDEFINED}
        };

        // Physical parameter class per transducer (row) and integration (column)
        private static PhysParamClass[,] physParamClassTable = new PhysParamClass[,]
        {
            {PhysParamClass.PP_CL_ACC_LIN,   PhysParamClass.PP_CL_VEL_LIN,   PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_ACC_LIN,   PhysParamClass.PP_CL_VEL_LIN,   PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_ACC_LIN,   PhysParamClass.PP_CL_VEL_LIN,   PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_ACC_LIN,   PhysParamClass.PP_CL_VEL_LIN,   PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB,       PhysParamClass.PP_CL_POS,       PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB,       PhysParamClass.PP_CL_POS,       PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB,       PhysParamClass.PP_CL_POS,       PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB,       PhysParamClass.PP_CL_POS,       PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT,       PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT,       PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT,       PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT,       PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB,       PhysParamClass.PP_CL_POS,       PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_TEMP,      PhysParamClass.PP_CL_TEMP,      PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE,      PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_PRESS,     PhysParamClass.PP_CL_PRESS,     PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED}
        };

        // Measurements with a fixed unit
        private static MeasUnit[] measUnitTable = new MeasUnit[]
        {
            new MeasUnit(MeasName.XPX1PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX2PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX3PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX4PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX5PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX6PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX7PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX8PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX9PH,  PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX10PH, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPSP,    PhysUnit.UNIT_DB),
            new MeasUnit(MeasName.XPCEP,   PhysUnit.UNIT_DB),
            new MeasUnit(MeasName.XPKURTH, PhysUnit.UNIT_NONE),
            new MeasUnit(MeasName.XPMS,    PhysUnit.UNIT_NONE)
        };

        // Unit per physical parameter class
        private static PhysUnit[] currentUnit = new PhysUnit[]
        {
            PhysUnit.UNIT_NONE,
            PhysUnit.UNIT_METER_S2,
            PhysUnit.UNIT_METER_S2,
            PhysUnit.UNIT_METER_S,
            PhysUnit.UNIT_METER_S,
            PhysUnit.UNIT_METER,
            PhysUnit.UNIT_METER,
            PhysUnit.UNIT_METER,
            PhysUnit.UNIT_CELCIUS,
            PhysUnit.UNIT_PASCAL,
            PhysUnit.UNIT_RPM,
            PhysUnit.UNIT_NONE
        };

        /// <summary>
        /// Indexed by PhysParamClass like currentUnit, and used for XPPEAKMULRMS. It must keep one
        /// entry per class, in the same order.
        /// </summary>
        private static PhysUnit[] currentUnitSq = new PhysUnit[]
        {
            PhysUnit.UNIT_NONE,
            PhysUnit.UNIT_METER_S2_2,
            PhysUnit.UNIT_METER_S2_2,
            PhysUnit.UNIT_METER_S_2,
            PhysUnit.UNIT_METER_S_2,
            PhysUnit.UNIT_METER_2,
            PhysUnit.UNIT_METER_2,
            PhysUnit.UNIT_METER_2,
            PhysUnit.UNIT_CELCIUS_2,
            PhysUnit.UNIT_PASCAL_2,
            PhysUnit.UNIT_RPM_2,
            PhysUnit.UNIT_NONE
        };

        /// <summary>
        /// The XPESD counterpart of currentUnitSq, again with one entry per PhysParamClass in enum
        /// order.
        /// </summary>
        private static PhysUnit[] currentUnitSqS2 = new PhysUnit[]
        {
            PhysUnit.UNIT_NONE,
            PhysUnit.UNIT_METER_S2_2_S2,
            PhysUnit.UNIT_METER_S2_2_S2,
            PhysUnit.UNIT_METER_S_2_S2,
            PhysUnit.UNIT_METER_S_2_S2,
            PhysUnit.UNIT_METER_2_S2,
            PhysUnit.UNIT_METER_2_S2,
            PhysUnit.UNIT_METER_2_S2,
            PhysUnit.UNIT_CELCIUS_2_S2,
            PhysUnit.UNIT_PASCAL_2_S2,
            PhysUnit.UNIT_RPM_2_S2,
            PhysUnit.UNIT_NONE
        };

        /// <summary>
        /// Pairs a measurement name with its fixed unit for measUnitTable. GetUnit and GetUserUnit
        /// use the first matching entry.
        /// </summary>
        private struct MeasUnit
        {
            public MeasName     measName;
            public PhysUnit     unitNo;

        public MeasUnit(MeasName measName, PhysUnit unitNo)
        {
            this.measName = measName;
            this.unitNo = unitNo;
        }
        }

        // Data table for current physical parameter texts in:
        // |private_element_ini|db_data_ini| tables of database

        internal enum PhysParam
        {
            /// <summary>
            /// GetPhysParam turns member names into text keys with ToString, so renaming a member
            /// changes which text is looked up.
            /// </summary>
            PP_RADIAL_ACC,
            PP_RADIAL_VEL,
            PP_RADIAL_DISP,
            PP_AXIAL_ACC,
            PP_AXIAL_VEL,
            PP_AXIAL_DISP,
            PP_X_ACC,
            PP_X_VEL,
            PP_X_DISP,
            PP_Y_ACC,
            PP_Y_VEL,
            PP_Y_DISP,
            PP_RADIAL_POS,
            PP_RADIAL_VIB,
            PP_AXIAL_POS,
            PP_AXIAL_VIB,
            PP_X_POS,
            PP_X_VIB,
            PP_Y_POS,
            PP_Y_VIB,
            PP_ROTATIONAL_SPEED,
            PP_TEMPERATURE,
            PP_MACHINE_DRIVE,
            PP_TURNING_DRIVE,
            PP_MACHINE_STATE,
            PP_DANGER_RELAY_POS,
            PP_ALERT_RELAY_POS,
            PP_TRIP_RELAY_POS,
            PP_MA_ST_RELAY_POS,
            PP_PRESSURE,
            /// <summary>
            /// Table cells with no parameter for a transducer and integration resolve to this
            /// member's text.
            /// </summary>
            PP_UNDEFINED
        }

        // Data table for current physical parameter classes in:
        // |private_element_ini|db_data_ini| tables of database
        internal enum PhysParamClass
        {
            /// <summary>
            /// Each member's integer value indexes currentUnit, currentUnitSq and currentUnitSqS2.
            /// Inserting or reordering members shifts every mapping in all three arrays.
            /// </summary>
            PP_CL_NONE,
            PP_CL_ACC_LIN,
            PP_CL_ACC_LOG,
            PP_CL_VEL_LIN,
            PP_CL_VEL_LOG,
            PP_CL_DISPL,
            PP_CL_VIB,
            PP_CL_POS,
            PP_CL_TEMP,
            PP_CL_PRESS,
            PP_CL_ROT,
            /// <summary>
            /// Index 11, which maps to UNIT_NONE in all three unit arrays.
            /// </summary>
            PP_CL_UNDEFINED
        }

        // Data table for the physical units in:
        // |private_element_ini|db_data_ini| tables of database
        internal enum PhysUnit
        {
            UNIT_METER,              //-- primary parameters
            UNIT_GRAM,
            UNIT_SECOND,
            UNIT_AMPERE,
            UNIT_KELVIN,
            UNIT_CELCIUS,
            UNIT_CANDELA,
            UNIT_COULOMB_SECOND_M1,  //-- new dimensions with primary parameter
            UNIT_COULOMB_RPM,
            UNIT_COULOMB_CPM,
            UNIT_COULOMB,
            UNIT_FARAD,
            UNIT_HENRY,
            UNIT_VOLT,
            UNIT_OHM,
            UNIT_JOULE,
            UNIT_NEWTON,
            UNIT_HERTZ,
            UNIT_LUX,
            UNIT_LUMEN,
            UNIT_WEBER,
            UNIT_TESLA,
            UNIT_WATT,
            UNIT_PASCAL,
            UNIT_RADIAN,
            UNIT_COULOMB_GRAM_S,
            UNIT_COULOMB_METER_S,
            UNIT_COULOMB_MU_METER,
            UNIT_COULOMB_SECOND_M2,
            UNIT_COULOMB_GRAM_S2,
            UNIT_SECOND_M1,
            UNIT_RPM,
            UNIT_CPM,
            UNIT_GRAM_S,
            UNIT_METER_S,
            UNIT_VOLT_SECOND_M1,
            UNIT_VOLT_RPM,
            UNIT_VOLT_CPM,
            UNIT_VOLT_GRAM_S,
            UNIT_VOLT_METER_S,
            UNIT_AMPERE_SECOND_M1,
            UNIT_AMPERE_RPM,
            UNIT_AMPERE_CPM,
            UNIT_AMPERE_GRAM_S,
            UNIT_AMPERE_METER_S,
            UNIT_VOLT_MU_METER,
            UNIT_AMPERE_MU_METER,
            UNIT_COULOMB_METER_S2,
            UNIT_COULOMB_METER,
            UNIT_COULOMB_PASCAL,
            UNIT_SECOND_M2,
            UNIT_GRAM_S2,
            UNIT_METER_S2,
            UNIT_VOLT_SECOND_M2,
            UNIT_VOLT_GRAM_S2,
            UNIT_VOLT_METER_S2,
            UNIT_AMPERE_SECOND_M2,
            UNIT_AMPERE_GRAM_S2,
            UNIT_AMPERE_METER_S2,
            UNIT_COULOMB_CELCIUS,
            UNIT_ORDER,
            UNIT_RODER,
            /// <summary>
            /// The only unit that GetUserUnit treats as decibels.
            /// </summary>
            UNIT_DB,
            UNIT_COULOMB_INCH_S2,    //-- Units after the primary parameters
            UNIT_COULOMB_GRAV_ACC,   //   have been changed to another unit
            UNIT_COULOMB_INCH_S,
            UNIT_COULOMB_INCH,
            UNIT_COULOMB_MIL,
            UNIT_COULOMB_FAHRENHEIT,
            UNIT_PERCENT,
            UNIT_VOLT_METER,
            UNIT_VOLT_PASCAL,
            UNIT_VOLT_CELCIUS,
            UNIT_AMPERE_METER,
            UNIT_AMPERE_PASCAL,
            UNIT_AMPERE_CELCIUS,
            UNIT_NONE,               //-- Units for a Fahrenheit temp. parameter
            UNIT_FAHRENHEIT,         //   but the measurement in celcius
            UNIT_BAR,
            /// <summary>
            /// GetUnit counts UNIT_DB_ISO and UNIT_DB_USA as decibels alongside UNIT_DB.
            /// </summary>
            UNIT_DB_ISO,
            UNIT_DB_USA,
            /// <summary>
            /// Reached through measUnitTable for XPX1PH to XPX10PH, and by a direct
            /// "PhysUnit.UNIT_DEGREE.Text" lookup for XPUSERTEXTDCAC phase measurements.
            /// </summary>
            UNIT_DEGREE,
            UNIT_GRAV_ACC,
            UNIT_INCH,
            UNIT_INCH_S,
            UNIT_INCH_S2,
            UNIT_MIL,
            UNIT_PSI,
            UNIT_VOLT_INCH_S2,
            UNIT_VOLT_GRAV_ACC,
            UNIT_VOLT_INCH_S,
            UNIT_VOLT_INCH,
            UNIT_VOLT_MIL,
            UNIT_VOLT_FAHRENHEIT,
            UNIT_VOLT_BAR,
            UNIT_VOLT_PSI,
            UNIT_AMPERE_INCH_S2,
            UNIT_AMPERE_GRAV_ACC,
            UNIT_AMPERE_INCH_S,
            UNIT_AMPERE_INCH,
            UNIT_AMPERE_MIL,
            UNIT_AMPERE_FAHRENHEIT,
            UNIT_AMPERE_BAR,
            UNIT_AMPERE_PSI,
            UNIT_METER_S2_2,
            UNIT_INCH_S2_2,
            UNIT_GRAV_ACC_2,
            UNIT_METER_S_2,
            UNIT_INCH_S_2,
            UNIT_METER_2,
            UNIT_INCH_2,
            UNIT_MIL_2,
            UNIT_CELCIUS_2,
            UNIT_FAHRENHEIT_2,
            UNIT_PASCAL_2,
            UNIT_BAR_2,
            UNIT_PSI_2,
            UNIT_RPM_2,
            UNIT_METER_S2_2_S2,
            UNIT_INCH_S2_2_S2,
            UNIT_GRAV_ACC_2_S2,
            UNIT_METER_S_2_S2,
            UNIT_INCH_S_2_S2,
            UNIT_METER_2_S2,
            UNIT_INCH_2_S2,
            UNIT_MIL_2_S2,
            UNIT_CELCIUS_2_S2,
            UNIT_FAHRENHEIT_2_S2,
            UNIT_PASCAL_2_S2,
            UNIT_BAR_2_S2,
            UNIT_PSI_2_S2,
            UNIT_RPM_2_S2,
            UNIT_COULOMB_BAR,
            UNIT_COULOMB_PSI,
            UNIT_REVOLUTIONS,
            UNIT_UNDEFINED           //-- Unit Undefined
        }

        /// <summary>
        /// Passive, Delayed and Active equal the non-CMM integer codes 0, 1 and 2. Any other
        /// rounded value, including 3, decodes as Invalid.
        /// </summary>
        enum State
        {
            Passive = 0,
            Delayed = 1,
            Active = 2,
            Invalid = 3
        }
    
        #endregion

    }
}
