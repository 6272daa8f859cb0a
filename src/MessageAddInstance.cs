/*
 * Builds the AddInstance message, deriving every instance setting except the service ID and domain
 * from the app name.
 */
using System;
namespace pelvovo.DeployApp
{
    public class MessageAddInstance
    {
        public  string mt;
        public string appServiceID;
        public string appName;
        public string appDomain;
        public string appPassword;
        public string webserver;
        public string webserverPath;
        public string dbHost;
        public string dbName;
        public string dbUser;
        public string dbPassword;
        public int logFlags;

        public MessageAddInstance(string serviceID, string _appName, string domain)
        {
            mt = "AddInstance";
            appServiceID = serviceID;
            appName = _appName;
            appDomain = domain;
            // The app password and the database name, user and password all reuse the app name,
            // and the database host is left empty.
            appPassword = _appName;
            webserver = "/var/run/webserver/webserver";
            // Lowercases the name into a root path, so "MyApp" gives "/myapp"; a null app name
            // throws here.
            webserverPath = "/"+ _appName.ToLower();
            dbHost = "";
            dbName = _appName;
            dbUser = _appName;
            dbPassword = _appName;
            logFlags = 0;
        }
    }
}
