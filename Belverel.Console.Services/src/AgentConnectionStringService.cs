using System;
using System.Configuration;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// The agent's settings: the server address it was started with, the rest from the appSettings of
    /// Belverel.Console.Service.exe.config. The agent has no database.
    /// </summary>
    public class AgentConnectionStringService : IConnectionStringService
    {
        public AgentConnectionStringService(string ouvviServiceUrl, string agentName, string dependencyName)
        {
            OuvviServiceUrl = string.IsNullOrEmpty(ouvviServiceUrl) ? ConfigurationManager.AppSettings["OuvviServiceUrl"] : ouvviServiceUrl;
            AgentName = agentName;
            DependencyName = dependencyName;
        }

        public string AgentName { get; private set; }

        public string DependencyName { get; private set; }

        public string OuvviServiceUrl { get; private set; }

        public string OuvviUsername => ConfigurationManager.AppSettings["OuvviUsername"];

        public string OuvviPassword => ConfigurationManager.AppSettings["OuvviPassword"];

        public string DBConnectionString => null;

        public string DataSyncInstallPath => ConfigurationManager.AppSettings["DataSyncInstallPath"] ?? AppDomain.CurrentDomain.BaseDirectory;

        public string MessageSignatureKey => ConfigurationManager.AppSettings["MessageSignatureKey"];

        public string EncryptionKey => null;

        public string CertificateThumbprint => null;

        public string TID => ConfigurationManager.AppSettings["TID"];
    }
}
