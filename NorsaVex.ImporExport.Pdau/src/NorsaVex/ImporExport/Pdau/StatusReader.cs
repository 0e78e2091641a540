using System;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace NorsaVex.ImporExport.Pdau
{
    public class StatusReader
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(StatusReader));

        private readonly string ip;
        private readonly string name;
        private readonly int port;

        private readonly LORVOTRO.XDAU.XMLSetup.DDAUSetup objectModel;

        private const string Service = "vicstatus";
        private readonly string request;

        /// <summary>
        /// Holds the text of the last page read; it is empty before the first request and after a
        /// failed read.
        /// </summary>
        private string response;

        /// <summary>
        /// Milliseconds, as WebRequest.Timeout expects, so a unit has five seconds to answer.
        /// </summary>
        private const int Timeout = 5000;
        /// <summary>
        /// Non-greedy, so each match ends at the first closing &lt;/td&gt;; group 1 is the cell
        /// text.
        /// </summary>
        private const string TdPattern = "<td.*?>(.*?)</td>";

        public StatusReader(PdauClient client)
        {
            ip = client.IP;
            name = client.Name;
            port = client.Port;
            request = "http://" + ip + ":" + port + "/" + Service;
        }

        /// <summary>
        /// Any failure is logged. A unit that does not answer (timeout, unreachable) throws the
        /// WebException on; an unexpected page yields a DeviceObject with empty ModelId and Date,
        /// so callers must treat empty as unknown.
        /// </summary>
        public DeviceObject DoStatusRequest()
        {
            try
            {
                return DoRequest();
            }
            catch(Exception e)
            {
                log.Error("Error reading status from VDAU... : " + e.Message);
                if (e is WebException) throw;
                return new DeviceObject { ModelId = string.Empty, Date = string.Empty };
            }
        }

        private DeviceObject DoRequest()
        {


            WebRequest req = WebRequest.Create(request);
            req.Timeout = Timeout;

            response = string.Empty;
            // The response is closed also when reading it fails, so its connection is released.
            using (WebResponse resp = req.GetResponse())
            {
                Stream answer = resp.GetResponseStream();
                // ASCII decoding turns any byte above 127 into '?'.
                response = new StreamReader(answer, Encoding.ASCII).ReadToEnd();
            }

            List<string> tableContents = GetContents(response, TdPattern);

            return Parseresponse(tableContents);
            
        }

        /// <summary>
        /// Returns whole matches including the td tags, not group 1, so Parseresponse applies the
        /// pattern again to get the text. Singleline lets a cell span several lines here.
        /// </summary>
        private static List<string> GetContents(string input, string pattern)
        {
            MatchCollection matches = Regex.Matches(input, pattern, RegexOptions.Singleline);

            List<string> result = new List<string>();
            foreach (Match m in matches) result.Add(m.Value);
            return result;
        }

        private DeviceObject Parseresponse(IList<string> tableContents)
        {
            DeviceObject dev = new DeviceObject();
            dev.ModelId = string.Empty;
            dev.Date = string.Empty;
            // Reads cells 0/1 and 2/3 as key/value pairs; cells 0, ABC, 1, D give ModelId ABC and
            // Date D, and a key other than 0 or 1 is skipped. A page with fewer than four cells
            // throws ArgumentOutOfRangeException outside the inner try, which DoStatusRequest
            // turns into an empty DeviceObject.
            for (int i = 0; i < 4; i += 2)
            {

                    // This match runs without Singleline, so a key cell spanning lines yields an
                    // empty group. int.Parse then throws, the error is logged at debug level, and
                    // that pair is left unused.
                    Match match = Regex.Match(tableContents[i], TdPattern);
                    string key = match.Groups[1].Value;

                    Match matchId = Regex.Match(tableContents[i + 1], TdPattern);
                    string id = matchId.Groups[1].Value;

                    try
                    {
                        int itemNo = int.Parse(key);

                        try
                        {
                            if (itemNo == 0) dev.ModelId = id;
                            if (itemNo == 1) dev.Date = id;
                        }
                        catch (Exception e)
                        {
                            log.Debug(e.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Debug(e.Message);
                    }
                
            }

            return dev;
        }

        

    }

    

    public class DeviceObject
    {
        //VDAU Id of loaded Parameters
        public string ModelId;

        //Date of loading the Paramerters into VDAU
        public string Date;
    }
   
}
