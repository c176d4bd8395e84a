using Microsoft.Extensions.Configuration;

namespace Utility;
public class EmailConfigurations
{
    public string autoBCCEmail;
    public string supportEmail;
    public string senderEmail;
    public IConfigurationSection smtpLive;
    public IConfigurationSection smtpTest;


    public IConfiguration appConfig;
    public string contentRoot;
}
