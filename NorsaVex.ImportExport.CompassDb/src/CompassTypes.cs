using System;
using System.Collections.Generic;

namespace NorsaVex.ImportExport.CompassDb
{
    /// <summary>
    /// An import client whose measurements have their setup in a Compass database.
    /// </summary>
    public interface ICompassSetup
    {
        string CVM { get; }
        string Database { get; }
        bool SetupDefined { get; }
        List<string> ChannelNames { get; }
        DisplayValue Setup(string nodeKey);
        DisplayValue[] AllSetup { get; }
    }

    [Serializable]
    public enum DatabaseType { Classic, Vc6000 }

    [Serializable]
    public enum InputType { SoapRequest, HttpRequest, RandomTest }

    [Serializable]
    public enum OutputType { Dtf }
}
