/*
 * Polls a device over HTTP and turns its reply into a dictionary of values keyed by vector number.
 * ReadAll calls DoRequest, which runs DoHttpRequest and turns any exception into a failure code.
 * ReadAll waits and tries once more only when retry is set. DoHttpRequest fetches the page as
 * ASCII, GetContents splits it into table cells, and Parseresponse pairs the cells into
 * vector/value items. A status word at vector 0 is also expanded into flag vectors 1001 to 1017,
 * and every item's ClientHandle is left as "NotUsed" for the caller to fill in.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LORVOTRO.XDAU.XMLSetup;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.IOCore;
using log4net;

#endregion

namespace NorsaVex.ImporExport.Pdau
{
    public class PDauScalarReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (PDauScalarReader));
        private readonly string ip;
        private readonly string name;
        private readonly NumberFormatInfo nfi;
        private readonly int port;
        private readonly DDAUSetup objectModel;
        /// <summary>
        /// Set only when RetryRequest is Yes and UpdateRate is above 600, which PdauServer treats
        /// as seconds, so the two-minute wait in ReadAll is shorter than one poll interval.
        /// </summary>
        private readonly bool retry;
        private readonly string request;
        private string response;
        private const string Service = "vic";
        private const int Timeout = 5000;
        private const string TdPattern = "<td.*?>(.*?)</td>";
        /// <summary>
        /// Null when the client has no object model; every flag vector then gets InvalidValue.
        /// </summary>
        private OkValue okValue;

        public PDauScalarReader(PdauClient pdauinstance)
        {
            ip = pdauinstance.IP;
            name = pdauinstance.Name;
            port = pdauinstance.Port;
            objectModel = pdauinstance.ObjectModel;
            retry = (pdauinstance.RetryRequest == YesNoType.Yes) && (pdauinstance.UpdateRate > 600);
            request = "http://" + ip + ":" + port + "/" + Service;
            // A fresh culture whose decimal separator is forced to '.', so "1.25" parses as 1.25
            // on any machine locale.
            nfi = (new CultureInfo(String.Empty, false)).NumberFormat;
            nfi.NumberDecimalSeparator = ".";
            if (objectModel != null)
                okValue = new OkValue(objectModel);
        }


        /// <summary>
        /// Returns 0 with the parsed values, or -1 with null after any exception from the request,
        /// the read or the parsing.
        /// </summary>
        private int DoRequest(out Dictionary<int, PdauVectorValue> values)
        {
            try
            {
                values = DoHttpRequest();
                return 0;
            }
            catch
            {
                values = null;
                return -1;
            }
        }

        /// <summary>
        /// Makes one attempt, and a second one two minutes later only when retry is set. A final
        /// failure throws WebException, which PdauServer's Poll turns into a disconnected state.
        /// </summary>
        public Dictionary<int, PdauVectorValue> ReadAll()
        {
            Dictionary<int, PdauVectorValue> values;
            int result = DoRequest(out values);

            if ((result != 0) && (retry))
            {
                Thread.Sleep(TimeSpan.FromMinutes(2));
                result = DoRequest(out values);
            }
            if (result != 0)
            {
                log.DebugFormat("Read from pdau {0} ", name);
                throw new WebException("No response from " + name);
            }
            return values;
        }

        private Dictionary<int, PdauVectorValue> DoHttpRequest()
        {
            WebRequest webRequest = WebRequest.Create(request);
            webRequest.Timeout = Timeout;
            response = String.Empty;
            // The response is closed also when reading it fails, so its connection is released.
            using (WebResponse webResponse = webRequest.GetResponse())
            {
                Stream dataStream = webResponse.GetResponseStream();
                var reader = new StreamReader(dataStream, Encoding.ASCII);
                response = reader.ReadToEnd();
            }
            List<string> contents = GetContents(response, TdPattern);
            return Parseresponse(contents);
        }

        /// <summary>
        /// Returns each whole match with its tags, e.g. "&lt;td class=x&gt;5&lt;/td&gt;";
        /// Singleline lets a cell span lines.
        /// </summary>
        private static List<string> GetContents(string input, string pattern)
        {
            var result = new List<string>();

            MatchCollection tables = Regex.Matches(input, pattern, RegexOptions.Singleline);
            foreach (Match t in tables)
                result.Add(t.Value);

            return result;
        }


        /// <summary>
        /// After the first two cells, which are skipped, cells come in pairs: cell i holds the
        /// vector number and cell i+1 its value. For "&lt;td&gt;5&lt;/td&gt;" and
        /// "&lt;td&gt;1.25&lt;/td&gt;" at indices 2 and 3, the result maps 5 to an item with Value
        /// 1.25.
        /// </summary>
        private Dictionary<int, PdauVectorValue> Parseresponse(IList<string> tableContents)
        {
            var retVal = new Dictionary<int, PdauVectorValue>();

            for (int i = 2; i < tableContents.Count; i += 2)
            {
                Match match = Regex.Match(tableContents[i], TdPattern);
                string vector = match.Groups[1].Value;

                Match matchVal = Regex.Match(tableContents[i + 1], TdPattern);
                string val = matchVal.Groups[1].Value;
                try
                {
                    // A vector that is not an integer throws here, and the outer catch logs it and
                    // drops the whole pair.
                    var iVector = Int32.Parse(vector);
                    if (iVector == 0)
                        // add the artifical flag vectors of the device
                    {
                        // Vector 0 is a status word. Flags 1 to 17 each become vector 1000 plus
                        // the flag, with the value okValue.SensorOk gives for that flag.
                        for (int reality = 1; reality < 18; reality++)
                        {
                            var addItem = new PdauVectorValue
                                              {
                                                  Data = new ScalarDataItem(),
                                                  PdauChannel = String.Empty,
                                                  PdauMeas = String.Empty
                                              };
                            addItem.Data.ClientHandle = "NotUsed";
                            int statusWord;
                            if (int.TryParse(val, out statusWord))
                            {
                                // Convert.ToUInt16 throws for a negative word or one above 65535.
                                // The outer catch then drops every flag and the vector-0 item
                                // itself.
                                addItem.Data.Value = okValue != null ? okValue.SensorOk(Convert.ToUInt16(val, nfi), reality) : MeasurementValue.InvalidValue;
                                addItem.Vector = 1000 + reality;
                                addItem.Data.Timestamp = DateTime.Now.ToUniversalTime();
                                retVal.Add(1000 + reality, addItem);
                            }
                        }
                    }

                    // DataAdding...
                    {
                        var item = new PdauVectorValue
                                       {
                                           Data = new ScalarDataItem(),
                                           PdauChannel = String.Empty,
                                           PdauMeas = String.Empty
                                       };
                        item.Data.ClientHandle = "NotUsed";
                        item.Data.Value = MeasurementValue.InvalidValue;
                        item.Vector = iVector;
                        if (val != "nan")
                        {
                            try
                            {
                                item.Data.Value = Convert.ToDouble(val, nfi);
                            }
                            catch (Exception ex)
                            {
                                log.Debug(ex.Message);
                            }
                        }
                        // The timestamp is the time of parsing, not a time sent by the device.
                        item.Data.Timestamp = DateTime.Now.ToUniversalTime();
                        // A repeated vector number makes Add throw, so the outer catch keeps only
                        // the first occurrence.
                        retVal.Add(iVector, item);
                    }
                }
                catch (Exception ex)
                {
                    log.Debug(ex.Message);
                }
            }
            return retVal;
        }
    }
}
