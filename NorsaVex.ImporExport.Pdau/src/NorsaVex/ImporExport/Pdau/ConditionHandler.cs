/*
 * Manages named range conditions for PDAU tags. ConditionParameter is one named range check on a
 * channel and measurement pair, and GlobalCondition keeps one shared list of such conditions per
 * client name. ConditionHandler fills a ConditionDialog from that list for one PdauTag. When the
 * user confirms, it writes the chosen condition into the tag's Condition array and into its
 * Condition1Command or Condition2Command identifier, and it may add cloned tags to the client. The
 * handler's constructor wires the dialog's events, ShowDialog detaches them and closes the dialog,
 * and ClientConditionManager gathers the conditions that a client's tags carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImporExport.Pdau
{
 [Serializable]
    public class ConditionParameter
    {
        public string Name;
        public string Channel;
        public string Measurement;
        public int Vector;
        public float RangeLow;
        public float RangeHigh;

        /// <summary>
        /// Key built from channel and measurement: Channel "A" and Measurement "B" give "A/B", and
        /// a null part becomes an empty string.
        /// </summary>
        public string Handle
        {
            get { return Channel + "/" + Measurement; }
        }

        /// <summary>
        /// Returns one message per broken rule, or an empty list when the condition is valid.
        /// Comparisons with NaN are false, so RangeLow NaN with RangeHigh 10 passes the order
        /// check, and with both bounds NaN only the missing-range message appears. Equal bounds
        /// such as 5 and 5 fail the order check.
        /// </summary>
        public List<string> Validate()
        {
            List<string> result = new List<string>();

            if (string.IsNullOrEmpty(Name)) result.Add("     -- ConditionParameter: Name is missing !");

            if (string.IsNullOrEmpty(Channel)) result.Add(string.Format("     -- ConditionParameter: Channel is missing for {0}!",Name));

            if (string.IsNullOrEmpty(Measurement)) result.Add(string.Format("     -- ConditionParameter: Measurement is missing for {0}!",Name));

            if (float.IsNaN(RangeLow) && float.IsNaN(RangeHigh)) result.Add(string.Format("     -- ConditionParameter: Either RangeHigh or RangeLow must be specified ({0})!",Name));

            if (RangeLow >= RangeHigh) result.Add(string.Format("     -- ConditionParameter: RangeHigh must be higher than RangeLow ({0})!",Name));

            return result;
        }
        
    }

    public class ConditionHandler
    {
        /// <summary>
        /// Identifier that ShowDialog writes into the tag's condition command; it stays null until
        /// the user confirms the dialog.
        /// </summary>
        internal PdauIdentifier ActualConditionParameter;
        /// <summary>
        /// Working condition for a new name; ShowDialog replaces it with the stored object when the
        /// entered name already exists.
        /// </summary>
        internal ConditionParameter Condition = new ConditionParameter();
        private readonly PdauTag pdauTag;
        private readonly PdauClient pdauClient;
        private readonly bool isExtended;
        private readonly ConditionParameter[] tagCondition;
        private ConditionParameter otherCondition = null;
        private readonly ConditionDialog conditionDialog = new ConditionDialog();
        /// <summary>
        /// These fields keep their empty lists when the tag or client has the wrong type, so the
        /// loops in ShowDialog and in the event handlers then run over nothing.
        /// </summary>
        private readonly List<string> channels = new List<string>();
        private readonly List<string> conditions = new List<string>();
        private readonly List<ConditionParameter> parameters = new List<ConditionParameter>();

        public ConditionHandler(ImportClient client, MeasurementTag tag, object value)
        {
            //get relevant properties
            pdauTag = tag as PdauTag;
            pdauClient = client as PdauClient;
           
            // Beyond the field initializers, nothing is set up unless tag is a PdauTag and client
            // is a PdauClient.
            if (pdauTag != null && pdauClient != null)
            {
                tagCondition = pdauTag.Condition;
                isExtended = pdauTag.IsExtended;
                channels = PdauObjects.Instance.GetChannels(pdauClient.ObjectModel);
                // Shares the list held by GlobalCondition.
                parameters = GlobalCondition.Instance.Get(pdauClient) ?? new List<ConditionParameter>();
                // The selector lists distinct names in the order they are first seen.
                foreach(ConditionParameter param in parameters)
                {
                    if (!conditions.Contains(param.Name)) conditions.Add(param.Name);
                }

                //set actual state into condition dialog
                conditionDialog.SetChannelItems(channels);
                conditionDialog.SetSelectorItems(conditions);
                conditionDialog.ChannelChanged += ConditionDialogChannelChanged;
                conditionDialog.ConditionChanged += ConditionDialogConditionChanged;
                //if a condition exists and Value is a string
                if (value is string)
                {
                    // Preselects the stored condition whose name equals value; if several share
                    // that name, the last one fills the dialog. The range text keeps one to four
                    // decimals, so 2 shows as "2.0" and 1.23456 as "1.2346".
                    foreach(ConditionParameter con in parameters)
                    {
                        if (con.Name == (value as string))
                        {
                            conditionDialog.Selector = con.Name;
                            conditionDialog.Channel = con.Channel;
                            conditionDialog.Measurement = con.Measurement;
                            conditionDialog.ConditionName = con.Name;
                            conditionDialog.RangeHigh = con.RangeHigh.ToString("0.0###");
                            conditionDialog.RangeLow = con.RangeLow.ToString("0.0###");
                            
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// param 1 edits the first condition slot and any other value edits the second. The dialog
        /// events are detached and the dialog closed whatever the dialog result.
        /// </summary>
        public void ShowDialog(string value, int param)
        {
            //generate (actual) condition list for Pdau
            List<ConditionParameter> actualConditions = new List<ConditionParameter>(){Condition};
            foreach(ConditionParameter con in parameters)
            {
                if(con.Name == (param == 1 ? pdauTag.Condition1Command.IdValue : pdauTag.Condition2Command.IdValue))
                otherCondition = con.Name!="-"? con : null;
            }
            if(otherCondition != null) actualConditions.Add(otherCondition);
            if (conditionDialog.ShowDialog() == DialogResult.OK)
            {
                // Choosing "-" clears the slot: its command gets IdValue "-" and an enum type
                // built from the client's current condition names.
                if (conditionDialog.ConditionName == "-")
                {
                    //Condition is "-" -> no condition
                    ActualConditionParameter = new PdauIdentifier
                                                   {
                                                       IdName = param == 1 ? "Condition1Command": "Condition2Command",
                                                       IdType = GlobalCondition.Instance.GetEnumType(pdauClient),
                                                       IdQualifier = Qualifier.Normal,
                                                       Passthrough = true,
                                                       IdValue = "-"
                                                   };

                    if (param == 1)
                    {
                        ActualConditionParameter.CallBack = pdauTag.SetCondition1;
                        pdauTag.Condition1Command = ActualConditionParameter;
                    }
                    else
                    {
                        ActualConditionParameter.CallBack = pdauTag.SetCondition2;
                        pdauTag.Condition2Command = ActualConditionParameter;
                    }
                    // GetCondition reads the other slot, so the tag keeps only the other slot's
                    // stored condition, or gets no Condition array at all when that slot is "-" or
                    // names no stored condition.
                    var condition = GetCondition(pdauTag, param);
                    pdauTag.Condition = condition != null ? new[] {condition} : null;
                }
                else
                {
                    // If several stored conditions share the name, the last one is edited.
                    ConditionParameter storedCondition = null;
                    foreach (ConditionParameter con in parameters)
                    {
                        if (con.Name == conditionDialog.ConditionName) storedCondition = con;
                    }
                    // A stored condition of the same name is edited in place, so every tag that holds
                    // it takes the change.
                    if (storedCondition != null) Condition = storedCondition;
                    // When the name is new, Condition remains the handler's own object and is not
                    // added to the shared list here.
                    Condition.Name = conditionDialog.ConditionName;
                    Condition.Channel = conditionDialog.Channel;
                    Condition.Measurement = conditionDialog.Measurement;
                    // float.Parse follows the current culture, so the decimal separator entered
                    // must match it.
                    try
                    {
                    // An empty or unparsable value leaves that side unbounded (NaN, the unset bound
                    // of ConditionParameter.Validate) and says so.
                    Condition.RangeHigh = float.Parse(conditionDialog.RangeHigh);
                            
                    }
                    catch
                    {
                        Condition.RangeHigh = float.NaN;
                        MessageBox.Show(string.Format("Range high \"{0}\" is not a number: condition {1} has no high bound.", conditionDialog.RangeHigh, Condition.Name));
                    }
                    try
                    {
                        Condition.RangeLow = float.Parse(conditionDialog.RangeLow);

                    }
                    catch
                    {
                        Condition.RangeLow = float.NaN;
                        MessageBox.Show(string.Format("Range low \"{0}\" is not a number: condition {1} has no low bound.", conditionDialog.RangeLow, Condition.Name));
                    }
                    // Vector is looked up again from the object model on every confirm, so it
                    // follows edits to the channel or measurement.
                    Condition.Vector = PdauObjects.Instance.GetVector(pdauClient.ObjectModel, Condition.Channel,
                                                                      Condition.Measurement);

                    var condition = GetCondition(pdauTag, param);
                    // The other slot's condition comes first, then this one: editing slot 2 while
                    // slot 1 names stored condition X gives [X, Condition].
                    pdauTag.Condition = condition!= null ? new[] { condition, Condition } : new[] { Condition };


                    // The command is created with IdValue "-" and only takes the condition's name
                    // after the client's tags have been rebuilt.
                    ActualConditionParameter = new PdauIdentifier
                    {
                        IdName = param == 1 ? "Condition1Command" : "Condition2Command",
                        IdType = GlobalCondition.Instance.GetEnumType(pdauClient),
                        IdQualifier = Qualifier.Normal,
                        Passthrough = true,
                        IdValue = "-"
                    };

                    if (param == 1)
                    {
                        ActualConditionParameter.CallBack = pdauTag.SetCondition1;
                        pdauTag.Condition1Command = ActualConditionParameter;
                    }
                    else
                    {
                        ActualConditionParameter.CallBack = pdauTag.SetCondition2;
                        pdauTag.Condition2Command = ActualConditionParameter;
                    }
                    //create new expanded tag if not exists
 
                    if (pdauClient.Tags != null)
                    {
                        List<PdauTag> tList = new List<PdauTag>();
                        foreach (PdauTag tag in pdauClient.Tags)
                        {

                            tList.Add(tag);
                            if (tag.PDauChannel == pdauTag.PDauChannel &&
                                tag.PDauMeasurement == pdauTag.PDauMeasurement)
                            {
                                if (tag.Condition != null && tag.Condition.Length != 0 && !tag.IsExtended && conditionDialog.Expand)
                                {
                                    PdauTag newTag = (PdauTag) tag.Clone();
                                    tList.Add(newTag);
                                    tag.IsExtended = true;



                                }
                            }

                        }
                        pdauClient.Tags = tList.ToArray();
                    }
                 
                    
                    
                    
                    
                    ActualConditionParameter.IdValue = Condition.Name;
                    ActualConditionParameter.Tag = pdauTag;

                }
            }
            // Detaching here stops the dialog from calling back into this handler after ShowDialog
            // returns.
            conditionDialog.ChannelChanged -= ConditionDialogChannelChanged;
            conditionDialog.ConditionChanged -= ConditionDialogConditionChanged;
            conditionDialog.Close();
        }

        /// <summary>
        /// Fills the dialog from the stored condition with the chosen name, the last match winning;
        /// ranges show one to five decimals here. A name that is not stored leaves the dialog
        /// unchanged.
        /// </summary>
        private void ConditionDialogConditionChanged(string conditionName)
        {
            foreach (ConditionParameter con in parameters)
            {
                if (con.Name == conditionName)
                {
                    conditionDialog.Selector = con.Name;
                    conditionDialog.Channel = con.Channel;
                    conditionDialog.Measurement = con.Measurement;
                    conditionDialog.ConditionName = con.Name;
                    conditionDialog.RangeHigh = con.RangeHigh.ToString("0.0####");
                    conditionDialog.RangeLow = con.RangeLow.ToString("0.0####");

                }
            }
        }

        /// <summary>
        /// Reloads the measurement choices for the newly chosen channel from the client's object
        /// model.
        /// </summary>
        private void ConditionDialogChannelChanged(string channelName)
        {
            conditionDialog.SetMeasurementItems(PdauObjects.Instance.GetMeasurements(pdauClient.ObjectModel, channelName));
        }

        /// <summary>
        /// Index 1 reads Condition2Command and any other index reads Condition1Command, which is
        /// the slot other than the one being edited. Returns the last stored condition with that
        /// name, or null when the name is "-" or not stored.
        /// </summary>
        internal ConditionParameter GetCondition(PdauTag tag, int index)
        {
            ConditionParameter condi = null;
            foreach (ConditionParameter con in parameters)
            {
                if (con.Name == (index == 1 ? tag.Condition2Command.IdValue : tag.Condition1Command.IdValue))
                    condi = con.Name != "-" ? con : null;
            }
            return condi;

        }
        


 
    }

    /// <summary>
    /// One shared instance holds one condition list per client, keyed by client name, so two
    /// clients with the same Name share a single list.
    /// </summary>
    public class GlobalCondition
    {
        private readonly Dictionary<string, List<ConditionParameter>> pdauConditions = new Dictionary<string, List<ConditionParameter>>();
        private static readonly GlobalCondition instance = new GlobalCondition();

        public static GlobalCondition Instance
        {
            get { return instance; }
        }


        /// <summary>
        /// Stores the given list itself, replacing any existing entry, so later changes the caller
        /// makes to that list show up in Get.
        /// </summary>
        public void Update(PdauClient client, List<ConditionParameter> conditionParameters)
        {
            if (pdauConditions.ContainsKey(client.Name)) pdauConditions[client.Name] = conditionParameters;
            else pdauConditions.Add(client.Name, conditionParameters);
            
        }

        /// <summary>
        /// Replaces a stored condition of the same name by removing it and appending the new one,
        /// so the replaced entry moves to the end of the list. When the client has no list yet, a
        /// new one-item list is created.
        /// </summary>
        public void Update(PdauClient client, ConditionParameter conditionParameter)
        {
            List<ConditionParameter> pParameters = null;
            if (pdauConditions.ContainsKey(client.Name)) pParameters = pdauConditions[client.Name];
            if(pParameters != null)
            {
                ConditionParameter cp = null;
                foreach(ConditionParameter cpParam in pParameters)
                {
                    if (cpParam.Name == conditionParameter.Name) cp = cpParam;
                }
                if(cp != null)
                {
                    pParameters.Remove(cp);
                    pParameters.Add(conditionParameter);
                }
                else pParameters.Add(conditionParameter);
            }
            else
            {
                pParameters = new List<ConditionParameter> {conditionParameter};
                pdauConditions.Add(client.Name, pParameters);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or null for an unknown client.
        /// </summary>
        public List<ConditionParameter> Get(PdauClient client)
        {
            if (pdauConditions.ContainsKey(client.Name)) return pdauConditions[client.Name];
            return null;
        }

        /// <summary>
        /// Builds an enum whose members are the client's distinct condition names plus "-", with a
        /// type name made from the client name (spaces replaced by underscores) and the member
        /// count. For client "Rig 1" with conditions X and Y, the members are X, Y and -, and the
        /// name ends in ConditionEnum_Rig_1_3. Without conditions it falls back to a one-member "-"
        /// enum named ConditionCommand.
        /// </summary>
        public Type GetEnumType(PdauClient client)
        {
            List<string> conditions = new List<string>();
            List<ConditionParameter> pdauConditions = Get(client);
            if(pdauConditions!=null)
            {
                foreach(ConditionParameter par in pdauConditions)
                {
                    if(!conditions.Contains(par.Name)) conditions.Add(par.Name);
                }
                if(conditions.Count > 0)
                {
                    conditions.Add("-");
                    string mapName = System.Text.RegularExpressions.Regex.Replace(client.Name, " ", "_");
                    return RuntimeEnumBuilder.CreatenewEnum(conditions, "NorsaVex.ImportExport.ConditionEnum_" + mapName + "_" + conditions.Count);
                }
            }
            return RuntimeEnumBuilder.CreatenewEnum(new List<string>{"-"}, "NorsaVex.ImportExport.ConditionCommand");
        }
       
        /// <summary>
        /// Each read builds the same one-member "-" enum that GetEnumType uses as its fallback.
        /// </summary>
        public Type DefaultType
        {
            get { return RuntimeEnumBuilder.CreatenewEnum(new List<string> { "-" }, "NorsaVex.ImportExport.ConditionCommand"); }
        }
    }

    /// <summary>
    /// Keeps a name-keyed dictionary of conditions through Update and Remove, and separately lists
    /// the conditions that the client's tags carry.
    /// </summary>
    public class ClientConditionManager
    {
        private readonly Dictionary<string, ConditionParameter> clientConditions = new Dictionary<string, ConditionParameter>();
        private readonly PdauClient client;

        public ClientConditionManager(PdauClient client)
        {
            this.client = client;
        }


        /// <summary>
        /// A name that is not present is ignored, and a null Name throws ArgumentNullException from
        /// the dictionary.
        /// </summary>
        public void Remove(ConditionParameter cond)
        {
            if (clientConditions.ContainsKey(cond.Name)) clientConditions.Remove(cond.Name);
        }

        /// <summary>
        /// Keyed by Name, so a second condition with a name already used replaces the first.
        /// </summary>
        public void Update(ConditionParameter cond)
        {
            if (clientConditions.ContainsKey(cond.Name)) 
                clientConditions[cond.Name] = cond;
            else
                clientConditions.Add(cond.Name,cond);
        }


        public void Restore()
        {
        }

        /// <summary>
        /// Collects the conditions of all tags in tag order without duplicates. ConditionParameter
        /// does not override Equals, so duplicates are judged by reference and two distinct objects
        /// with the same name both appear. Returns an empty list when the client has no tags.
        /// </summary>
        public List<ConditionParameter> GetConditionList()
        {
            List<ConditionParameter> conditions = new List<ConditionParameter>();
            if (client.Tags != null)
            {
                foreach (PdauTag tag in client.Tags)
                {
                    if (tag.Condition != null)
                    {
                        foreach (ConditionParameter cond in tag.Condition)
                            if (!conditions.Contains(cond)) conditions.Add(cond);
                    }
                }
            }
            return conditions;
        }
    }
}
