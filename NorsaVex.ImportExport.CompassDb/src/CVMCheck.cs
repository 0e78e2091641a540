/*
 * Probes a remote host over HTTP to learn what backend it runs and which interface version to use.
 * CheckCvm and BackendVersionFound fetch a version page and pass its text to RetrieveVersion,
 * which sets the static fields windowsCVM and versionId. Because those fields are static, every
 * instance shares them, and a later parse or a successful VerifyConnection overwrites what earlier
 * calls saw. VerifyConnection builds its service URL from the constructor's host and either an
 * explicit version or the shared versionId, so its result depends on what earlier calls left
 * there. ShouldBypass stands apart and only reports whether the host's index page is unreachable
 * or empty.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.CompassDb
{

    public class CVMCheck
    {
        /// <summary>
        /// Host name without scheme, given to the constructor; only VerifyConnection uses it, while
        /// the other checks take their host as a parameter.
        /// </summary>
        private readonly string gCvmUrl;
        private string serviceUrl;
        /// <summary>
        /// Set by RetrieveVersion and returned by CheckCvm, so a failed CheckCvm returns the value
        /// left by the last successful parse, or false if there was none.
        /// </summary>
        private static bool windowsCVM = false;        
        /// <summary>
        /// Seeded from the application setting when the type loads; the constructor,
        /// RetrieveVersion and VerifyConnection can replace it, and each change is seen by every
        /// instance.
        /// </summary>
        private static string versionId = Appreader.GetApplicationValue("SupportedInterfaceVersion");
        public string Version
        {
            get { return versionId;  }
        }    
        private readonly EventLogHandler logHandler = new EventLogHandler("CVMCheck");

        /// <summary>
        /// Each construction re-reads SupportedInterfaceVersion, so when the setting exists a new
        /// instance resets the shared versionId and discards any version parsed earlier.
        /// </summary>
        public CVMCheck(string cvmUrl)
        {
            LogInitializer.Init();
            gCvmUrl = cvmUrl;
            KeyValueConfigurationCollection applicationSettings = Appreader.ReadAppSettings();
            if (applicationSettings["SupportedInterfaceVersion"] != null)
                versionId = applicationSettings["SupportedInterfaceVersion"].Value;
        }

        public bool CheckCvm(string cvmUrl)
        {
            WebResponse response = null;
            var url = "http://" + cvmUrl + "/Xplorer//version.php";
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 20000;
                request.Method = "GET";
                // A timeout after 20 seconds or any other failure here is logged by the catch
                // below and leaves windowsCVM unchanged.
                response = request.GetResponse();

                Stream receiveStream = response.GetResponseStream();
                // Pipe the stream to a higher level stream reader with the required encoding format. 
                Encoding encode = Encoding.GetEncoding("utf-8");
                var readStream = new StreamReader(receiveStream, encode);

                string answer = readStream.ReadToEnd();
                // The returned string is discarded; this call matters only for the static fields
                // it sets.
                RetrieveVersion(answer);
            }
            catch (Exception err)
            {
                logHandler.ReportError(string.Format("CVM server check failed: {0}", err.Message), err);
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return windowsCVM;
        }

        /// <summary>
        /// "&lt;br&gt;" becomes a line break and "&lt;br /&gt;" is removed, so "a&lt;br&gt;b&lt;br
        /// /&gt;c" yields the lines "a" and "bc". Lines containing 7122 are scanned for a version
        /// token, and any line containing 6.12, 6.14 or 6.16 clears windowsCVM.
        /// </summary>
        private static string RetrieveVersion(string response)
        {
            Version correctVersion = null;
            string correctString = Regex.Replace(response, "<br>", "\n");
            correctString = Regex.Replace(correctString,"<br />", "");
            string[] sentences = correctString.Split('\n');
            // Reset to true at the start of every parse; only a matching line below can make it
            // false and nothing sets it back, so one such line anywhere on the page decides the
            // result.
            windowsCVM = true;
            foreach (string sentence in sentences)
            {
                if (sentence.Contains("7122"))
                {
                    string[] versionLines = sentence.Split(' ');
                    foreach (string versionLine in versionLines)
                    {
                        string[] versions = versionLine.Split('.');
                        // Any space-separated token with exactly three dot-separated integer parts
                        // counts as a version, and the last such token on the page wins. Other
                        // tokens are skipped, so the rest of the page is still checked.
                        int major, minor, build;
                        if (versions.Length == 3 && int.TryParse(versions[0], out major) && int.TryParse(versions[1], out minor) && int.TryParse(versions[2], out build))
                        {
                            correctVersion = new Version(major, minor, build);
                            // Only major and minor are kept: the token 5.3.12 gives
                            // Version(5,3,12) and versionId "5.3".
                            versionId = correctVersion.Major + "." + correctVersion.Minor;
                        }
                    }
                }
                if (sentence.Contains("6.12") || sentence.Contains("6.14") || sentence.Contains("6.16"))
                {
                    windowsCVM = false;
                }
            }
            // With no matching token, the current shared versionId comes back unchanged, whether
            // it is the configured value or one left by an earlier call.
            return correctVersion != null
                       ? correctVersion.Major + "." + correctVersion.Minor
                       : versionId;
        }

        /// <summary>
        /// Returns true when the index page cannot be fetched within 5 seconds, any exception is
        /// thrown, or the body is empty; a null or empty host sends the request to the placeholder
        /// host dummy.
        /// </summary>
        public bool ShouldBypass(string cvmUrl)
        {
            bool retVal;
            WebResponse response = null;
            string url = String.IsNullOrEmpty(cvmUrl)
                             ? "http://dummy/index.html"
                             : "http://" + cvmUrl + "/index.html";
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 5000;
                request.Method = "GET";
                response = request.GetResponse();

                Stream receiveStream = response.GetResponseStream();
                // Pipe the stream to a higher level stream reader with the required encoding format. 
                Encoding encode = Encoding.GetEncoding("utf-8");
                var readStream = new StreamReader(receiveStream, encode);

                string answer = readStream.ReadToEnd();
                retVal = String.IsNullOrEmpty(answer);
            }
            catch (WebException)
            {
                retVal = true;
            }
            catch (Exception)
            {
                retVal = true;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return retVal;
        }

        public bool BackendVersionFound(string cvmUrl)
        {
            var result = false;
            WebResponse response = null;
            string answer;
            string url = "http://" + cvmUrl + "/Xplorer//version.php";
            // Create a new WebRequest instance with the given uri.
            WebRequest request = null;

            try
            {
                request = WebRequest.Create(url);
                request.Timeout = 20000;
                request.Method = "GET";
                response = request.GetResponse();

                Stream receiveStream = response.GetResponseStream();
                // Pipe the stream to a higher level stream reader with the required encoding format. 
                Encoding encode = Encoding.GetEncoding("utf-8");
                var readStream = new StreamReader(receiveStream, encode);

                answer = readStream.ReadToEnd();

                // RetrieveVersion falls back to the existing versionId, so the result is true
                // whenever versionId was already non-empty, even if the page held no version
                // token.
                versionId = RetrieveVersion(answer);
                result = !String.IsNullOrEmpty(versionId);
            }
            catch (WebException)
            {
                answer = request.RequestUri.Host;
            }
            catch (Exception err)
            {
                answer = "Unknown error ! " + err.Message;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return result;
        }

       
        /// <summary>
        /// Succeeds only if about.wsdl downloads within 10 seconds and parses as XML; the
        /// document's content is not inspected.
        /// </summary>
        public bool VerifyConnection(string version)
        {
            string result;           
            WebResponse response = null;

            serviceUrl = version != null
                             ? "http://" + gCvmUrl + "/services/" + version + "/about.wsdl"
                             : "http://" + gCvmUrl + "/services/" + versionId + "/about.wsdl";
           
            WebRequest request = null;
            var success = false;
            try
            {
                request = WebRequest.Create(serviceUrl);
                request.Timeout = 10000;
                request.Method = "GET";
                response = request.GetResponse();

                Stream receiveStream = response.GetResponseStream();
                // Pipe the stream to a higher level stream reader with the required encoding format. 
                Encoding encode = Encoding.GetEncoding(@"utf-8");
                var readStream = new StreamReader(receiveStream, encode);
                var doc = new XmlDocument();
                doc.Load(readStream);
                result = request.RequestUri.Host;
                success = true;


            }
            catch (WebException)
            {
                result = request.RequestUri.Host;
            }
            catch (Exception err)
            {
                result = "Unknown error ! " + err.Message;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }

            // Only an explicit version that worked is stored, so later calls with null reuse it; a
            // failure leaves versionId as it was.
            if (success && version != null) versionId = version;
            return success;
        }
    }
}
