using System;
using System.Configuration;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Reads the server's connection settings from the application configuration: the database from the
    /// DefaultConnection connection string, the rest from appSettings.
    /// </summary>
    public class ConnectionStringService : IConnectionStringService
    {
        public string OuvviServiceUrl => ConfigurationManager.AppSettings["OuvviServiceUrl"];

        public string OuvviUsername => ConfigurationManager.AppSettings["OuvviUsername"];

        public string OuvviPassword => ConfigurationManager.AppSettings["OuvviPassword"];

        public string DBConnectionString => ConfigurationManager.ConnectionStrings["DefaultConnection"]?.ConnectionString;

        public string DataSyncInstallPath => ConfigurationManager.AppSettings["DataSyncInstallPath"] ?? AppDomain.CurrentDomain.BaseDirectory;

        public string MessageSignatureKey => ConfigurationManager.AppSettings["MessageSignatureKey"];

        public string EncryptionKey => ConfigurationManager.AppSettings["EncryptionKey"];

        public string CertificateThumbprint => ConfigurationManager.AppSettings["CertificateThumbprint"];

        public string TID => ConfigurationManager.AppSettings["TID"];
    }
}
