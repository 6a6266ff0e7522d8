/*
 * Exposes read-only SMTP server, credential, SSL and port settings to the run.
 */
namespace Belverel.DataSync.Run.Interfaces
{
    public interface IApplicationSettings
    {
        string SMTPServer { get; }
        string SMTPUsername { get; }
        string SMTPPassword { get; }
        bool SMTPUseSSL { get; }
        int SMTPPort { get;  }
    }
}
