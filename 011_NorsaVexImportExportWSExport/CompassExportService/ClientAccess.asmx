<%@ WebService Language="C#" Class="ClientAccessService" %>
// The web service site of the webservice export: forwards each call to the ClientAccess object
// that CompassExport.exe publishes over remoting (RemoteObjectAccessPort/Uri in its config, the
// folder above this site).
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Services;
using ClientAccessInterface;

[WebService(Namespace = "http://tempuri.org/")]
public class ClientAccessService : WebService
{
    private static ClientAccess Remote()
    {
        string exe = Path.Combine(Path.GetDirectoryName(HttpRuntime.AppDomainAppPath.TrimEnd(Path.DirectorySeparatorChar)), "CompassExport.exe");
        KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
        string url = String.Format("tcp://127.0.0.1:{0}/{1}", settings["RemoteObjectAccessPort"].Value, settings["RemoteObjectAccessUri"].Value);
        return (ClientAccess)Activator.GetObject(typeof(ClientAccess), url);
    }

    [WebMethod]
    public ItemValue[] GetData(string clientId, Options option)
    {
        return Remote().GetData(clientId, option);
    }

    [WebMethod]
    public Response GetStatus(string clientId)
    {
        return Remote().GetStatus(clientId);
    }
}
