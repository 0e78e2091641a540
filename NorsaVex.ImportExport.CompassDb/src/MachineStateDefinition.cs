using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

using NorsaVex.Compass;
using NorsaVex.ImportExport.CompassDb.Setup;

namespace NorsaVex.ImportExport.CompassDb
{
 /// <summary>
/// Explain the data structure of one machinestate.
/// </summary>
#pragma warning disable 1591
   public class MachineStateDefinition
   {
      /// <summary>
      /// Unique number to identfy the machinestate.
      /// </summary>
      public int MachineStateId;

      /// <summary>
      /// The name of the machinestate.
      /// </summary>
      public string MachineStateName;
   }

   /// <summary>
   /// Class wrapper around the available machine states.
   /// </summary>
   public class MachineState
   {
      /// <summary>
      /// The url used when fetching the machine state config file from a XG
      /// After the IP the string is appened.
      /// </summary>
      private static string MstateUrl = "/Xplorer/config/mstates";
      /// <summary>
      /// NameCount covers the nine states XPSTOPPED through XPTEMPORARYSTATE;
      /// GetGlobalMachineStateNames and GetUserDefinedNames both produce exactly this many entries.
      /// </summary>
      const int NameCount = 9;
      /// <summary>
      /// Each instance builds its own tables, so creating a new MachineState keeps the names
      /// another instance loaded from a server.
      /// </summary>
      Hashtable UserDefinedNames;
      Hashtable UserShortNames;

      /// <summary>
      /// Instanciate a machine state. It will initialize the enumartion etc.
      /// </summary>
      public MachineState()
      {
	 Initialize();
      }

      /// <summary>
      /// Indexer to get info about a machine state with an int index.
      /// </summary>
      /// <param name="index">number of the machinestate</param>
      /// <returns>A MachineStateDefition object with information about the machine state.</returns>
      public MachineStateDefinition this[int index] 
      {
	 get 
	 { 
	    // An index that is rejected keeps XPINVALIDSTATE, so the returned name becomes "(Invalid)"
	    // instead of an empty string.
	    Setup.MachineState msenum=Setup.MachineState.XPINVALIDSTATE;
	    MachineStateDefinition msdef=new MachineStateDefinition();
	    msdef.MachineStateId=index;
	    msdef.MachineStateName="";
	    if (!illegal(index))
	       msenum=(Setup.MachineState) Enum.Parse(typeof(Setup.MachineState),
		  index.ToString());
	    
	    // Names are looked up by enum value, so any index that parses to a value absent from the
	    // table yields a null name.
	    msdef.MachineStateName=(string) UserDefinedNames[msenum];  
	    return msdef;
	 }
      }
      
      /// <summary>
      /// Access the enumeration of all possible global machine states and
      /// return them as an array. The position in the arrya is the value
      /// of the machine state and not the lenght. Position 0 are the first 
      /// machine state
      /// </summary>
      /// <returns>Information about all global machine states</returns>
      public MachineStateDefinition[] GetGlobalMachineStateNames()
      { 	 
	 // The array position equals the machine state value, so entry i describes state i.
	 MachineStateDefinition[] array=new MachineStateDefinition[NameCount];
	 for (int i=0;i<NameCount;i++)
	 {
	    array[i]=this[i];
	 }
	 return array;
      }


      /// <summary>
      /// Intialise all lists holding strings for global machinestates
      /// </summary>
      void Initialize()
      {
	 // Fresh tables are created here, so any later lookup only sees the defaults until
	 // GetUserDefinedNames overwrites entries.
	 UserDefinedNames=new Hashtable();
	 UserShortNames=new Hashtable();
	 UserDefinedNames[Setup.MachineState.XPSTOPPED]    = TextRepository.Instance.GetText("MachineState.XPSTOPPED.Text");
	 UserDefinedNames[Setup.MachineState.XPTURNING]    = TextRepository.Instance.GetText("MachineState.XPTURNING.Text");
	 UserDefinedNames[Setup.MachineState.XPRUNUP]      = TextRepository.Instance.GetText("MachineState.XPRUNUP.Text");
	 UserDefinedNames[Setup.MachineState.XPRUNNING]    = TextRepository.Instance.GetText("MachineState.XPRUNNING.Text");
	 UserDefinedNames[Setup.MachineState.XPCOASTDOWN]  = TextRepository.Instance.GetText("MachineState.XPCOASTDOWN.Text");
	 UserDefinedNames[Setup.MachineState.XPOTHERW]     = TextRepository.Instance.GetText("MachineState.XPOTHERW.Text");
	 // The last three states are not read from the text repository; they keep fixed labels that
	 // the server file can only replace for digits 6 and up, and the regex below admits only 0 to
	 // 6.
	 UserDefinedNames[Setup.MachineState.XPALLSTATES]  = "(na)";
	 UserDefinedNames[Setup.MachineState.XPINVALIDSTATE]   = "(Invalid)";
	 UserDefinedNames[Setup.MachineState.XPTEMPORARYSTATE] = "(Primary)";

	 UserShortNames[Setup.MachineState.XPSTOPPED] = TextRepository.Instance.GetText("MachineState.XPSTOPPED.Short.Text");
	 UserShortNames[Setup.MachineState.XPTURNING] = TextRepository.Instance.GetText("MachineState.XPTURNING.Short.Text");
	 UserShortNames[Setup.MachineState.XPRUNUP]   = TextRepository.Instance.GetText("MachineState.XPRUNUP.Short.Text");
	 UserShortNames[Setup.MachineState.XPRUNNING] = TextRepository.Instance.GetText("MachineState.XPRUNNING.Short.Text");
	 UserShortNames[Setup.MachineState.XPCOASTDOWN] = TextRepository.Instance.GetText("MachineState.XPCOASTDOWN.Short.Text");
	 UserShortNames[Setup.MachineState.XPOTHERW] = TextRepository.Instance.GetText("MachineState.XPOTHERW.Short.Text");

	 // An empty short name for XPINVALIDSTATE means ShortName gives the same result for an invalid
	 // state as for an index out of range.
	 UserShortNames[Setup.MachineState.XPALLSTATES] = "-";
	 UserShortNames[Setup.MachineState.XPINVALIDSTATE] = "";
	 UserShortNames[Setup.MachineState.XPTEMPORARYSTATE] = "(P)";
      }

      /// <summary>
      /// Return information if the given machinestate index is illegal = true or not false
      /// </summary>
      /// <param name="index">Input machinestate id</param>
      /// <returns>returns true if the id is illegal otherwise return false</returns>
      bool illegal(int index)
      {
	 // The legal indexes are 0 to NameCount-1 (8).
	 return index<0 || index>=NameCount;
      }


      /// <summary>
      /// Given a index og a machinestate return a short name for the machinestate e.g. the symbol.
      /// </summary>
      /// <param name="index">the machinestate index</param>
      /// <returns>A (short) string holding the symbol for the machine state</returns>
      public string ShortName(int index)
      {
	 if(illegal(index))
	    return "";
	 return UserShortNames[AsEnum(index)] as string;
      }

      /// <summary>
      /// Check if the enumeration is illegal = true or is legal=false
      /// </summary>
      /// <param name="enu">The enumerated of machinestates</param>
      /// <returns>A boolean for the result</returns>
      public bool None(Setup.MachineState enu)
      {
	 // The enum is checked only by its numeric value, not by Enum.IsDefined.
	 return illegal(Convert.ToInt32(enu));
      }

      /// <summary>
      /// Check if the machinestate index is illegal = true or is legal=false
      /// </summary>
      /// <param name="index">The int value for an machinestate</param>
      /// <returns>A boolean for the result</returns>
      public bool None(int index)
      {
	 return illegal(index);
      }

      /// <summary>
      /// Given an int index value for a machinestate return the name
      /// </summary>
      /// <param name="index">The int value for an machinestate</param>
      /// <returns>The name for the machinestate</returns>
      public string AsString(int index)
      {
	 if (illegal(index))
	    return "";
	 return UserDefinedNames[AsEnum(index)] as string;
      }

      /// <summary>
      /// Given an enum value for a machinestate return the name as an string
      /// </summary>
      /// <param name="enu">The enuemration for an machinestate</param>
      /// <returns>The name for the enuemration machinestate</returns>
      public string AsString(Setup.MachineState enu)
      {
	 int index=-1;
	 // Undefined enum values keep index -1, so they are reported as illegal and yield an empty
	 // string.
	 if (Enum.IsDefined(typeof(Setup.MachineState),enu))
	    index=Convert.ToInt32(enu);
	 
	 if (illegal(index))
	    return "";
	 return UserDefinedNames[AsEnum(index)] as string;
      }
      
      /// <summary>
      /// Given an int index value for a machinestate return the enum value for that machinestate
      /// </summary>
      /// <param name="index">The int value for an machinestate</param>
      /// <returns>An enumeration  machinestate</returns>
      public Setup.MachineState AsEnum(int index)
      {
	 Setup.MachineState enu=Setup.MachineState.XPINVALIDSTATE;
	 if (!illegal(index))
	 {
	    try
	    {
	       // Enum.Parse accepts any numeric string even without a matching member, so the catch
	       // only covers parse failures.
	       enu=(Setup.MachineState) Enum.Parse(typeof(Setup.MachineState),
		  index.ToString());
	    }
	    catch
	    {
	       // Do nothing
	    }
	 }
	 return enu;
      }

      /// <summary>
      /// Method that goes to xmservice and request the addres
      /// http://server/Xplorer/config/mstates to get local setting for the
      /// machinestates eg. names. And return a list of machine state names.
      /// The user can than use these names in compass.
      /// </summary>
      /// <param name="server">Server holding a xmservice</param>
      /// <returns>A list of all machine state names</returns>
      public List<string> GetUserDefinedNames(string server)
      {
	 int cnt=0;
	 List<string> result=new List<string>();
	 
	 //Generates deafult values first
	 for (int i=0;i<NameCount;i++)
	    result.Add(AsString(i));
	 // The server argument is put straight after the scheme, so it may carry a port, for example
	 // "host:8080".
	 string url="http://"+server+MstateUrl;
	 WebRequest request = WebRequest.Create(url);
	 WebResponse response;
	 try
	 {
	    response = request.GetResponse();
	    // The default names are dropped only once a response arrives; on a WebException the caller
	    // receives the defaults built above.
	    result.Clear();
	 }
	 catch (WebException )
	 {
	    // File does not exist - use default names
	    return result;
	 }
	 catch(Exception ex)
	 {
	    throw ex;
	 }

	 Stream resStream=response.GetResponseStream();
      
	 // Code page 1252 is requested, not ISO 8859-1; the two differ in the 0x80 to 0x9F range.
	 Encoding windows1252 = Encoding.GetEncoding(1252);

	 using (StreamReader reader = new StreamReader(resStream, windows1252))
	 {   
	    string line;
	    while((line=reader.ReadLine())!=null)
	    {
	       // cnt counts every line read, including comments, and is not used afterwards.
	       cnt++;
	       //Valid lines start with @ -> others are comments and should
	       // be ignored.
	       if (line.Length<=0 || line[0]!='@')
		  continue;

	       // Only digits 0 to 6 are accepted, so lines for the invalid and temporary states never
	       // match and keep their fixed labels.
	       Regex r= new Regex(
		  "(?<msnum>[0-6]): +\"(?<mslong>.+)\", +\"(?<msshort>(.*))\"");
	       MatchCollection mcol=r.Matches(line);
	       foreach (Match m in mcol)
	       {
		  if (m.Length==0)
		     continue;
		  string msLongName=m.Groups["mslong"].ToString();
		  string msShortName=m.Groups["msshort"].ToString();
		  // The digit is always 0 to 6 here because of the regex, so the XPRUNNING default case is
		  // not reached from this call.
		  Setup.MachineState ms=char2ms(m.Groups["msnum"].ToString()[0]);
		  // An empty long or short name leaves the existing default in place for that state.
		  if (msLongName.Length>0)
		  {
		     UserDefinedNames[ms]=msLongName;
		     result.Add(msLongName);
		  }
		  if (msShortName.Length>0)
		     UserShortNames[ms]=msShortName;
	       }	    
	    }
	    reader.Close();
	 }

	 // The list built while parsing is discarded; the result is rebuilt from the tables so it
	 // holds all nine states in index order, merged with the defaults.
	 List<string>re=new List<string>();
	 for (int n=0;n<NameCount;n++)
	    re.Add(this.AsString(n));
 
	 return re;
      }

      /// <summary>
      /// Maps a single state digit to its enum; any character outside 0 to 8 falls back to
      /// XPRUNNING.
      /// </summary>
      static Setup.MachineState char2ms(char c)
      {
	 switch(c)
	 {
	    case '0': return Setup.MachineState.XPSTOPPED;
	    case '1': return Setup.MachineState.XPTURNING;
	    case '2': return Setup.MachineState.XPRUNUP;
	    case '3': return Setup.MachineState.XPRUNNING;
	    case '4': return Setup.MachineState.XPCOASTDOWN;
	    case '5': return Setup.MachineState.XPOTHERW;
	    case '6': return Setup.MachineState.XPALLSTATES;
	    case '7': return Setup.MachineState.XPINVALIDSTATE;
	    case '8': return Setup.MachineState.XPTEMPORARYSTATE;
	    default: return Setup.MachineState.XPRUNNING;
	 }
      }
   }
}
