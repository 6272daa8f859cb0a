/*
 * Builds a RequestInstance message that uses the service ID as both the service identifier and the
 * app name.
 */
namespace pelvovo.DeployApp
{
    public class MessageRequestInstance
    {
        public string mt;
        public string appServiceID;
        public string appName;
        public string appDomain;

        public MessageRequestInstance(string serviceID, string domain)
        {
            mt = "RequestInstance";
            appServiceID = serviceID;
            appName = serviceID;
            appDomain = domain;
        }
    }
}
