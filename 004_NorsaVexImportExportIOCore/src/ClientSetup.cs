using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using log4net;

namespace NorsaVex.ImportExport.IOCore
{
    public class ClientSetup
    {
        private static readonly ILog log = LogManager.GetLogger("ClientSetup");

        public static void SaveBinaryDocument(object obj, string filename)
        {
            FileStream stream = null;
            IFormatter formatter = new BinaryFormatter();
            try
            {
                stream = new FileStream(filename, FileMode.Create);
                formatter.Serialize(stream, obj);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error serializing object: {0}", ex);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        public static object LoadBinaryDocument(string filename)
        {
            object result = null;
            Stream stream = null;
            try
            {
                WebClient client = new WebClient();
                stream = client.OpenRead(filename);
                IFormatter formatter = new BinaryFormatter();
                result = formatter.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Exception cause = ex.InnerException ?? ex;
                log.Error("Serialization Problem (incompatible .cxport file) :" + cause.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return result;
        }
    }
}
