<%@ WebService Language="C#" Class="ClientAccessService" %>
// The web service site of the webservice export: forwards each call to the ClientAccess object
// that CompassExport.exe publishes over remoting at ClientAccessUrl (Web.config).
using System;
using System.Configuration;
using System.Web.Services;
using ClientAccessInterface;

[WebService(Namespace = "http://tempuri.org/")]
public class ClientAccessService : WebService
{
    private static ClientAccess Remote()
    {
        return (ClientAccess)Activator.GetObject(typeof(ClientAccess), ConfigurationManager.AppSettings["ClientAccessUrl"]);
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
