using System.Configuration;

namespace Torritix.Services.PHome.Common
{
    /// <summary>
    /// SMTP server and console REST account, read from the app settings, settable by the host
    /// </summary>
    public static class ApplicationSettings
    {
        public static string SmtpDomain { get; set; } = ConfigurationManager.AppSettings["SmtpDomain"];
        public static string SmtpPortNumber { get; set; } = ConfigurationManager.AppSettings["SmtpPortNumber"];
        public static string UserName { get; set; } = ConfigurationManager.AppSettings["UserName"];
        public static string Password { get; set; } = ConfigurationManager.AppSettings["Password"];
    }
}
