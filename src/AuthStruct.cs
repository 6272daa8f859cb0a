/*
 * Holds the login strings that Manager.Connect stores and that the challenge step of the login
 * hands to MessageAppLogin together with the server's challenge.
 */
namespace pelvovo.DeployApp
{
    public class AuthStruct
    {
        public string App
        {
            get { return app; }
            set { app = value; }
        }

        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public string SIP
        {
            get { return sip; }
            set { sip = value; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public string DN
        {
            get { return dn; }
            set { dn = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string app;
        private string domain;
        private string sip;
        private string guid;
        private string dn;
        private string password;

        /// <summary>
        /// Every field starts as the empty string rather than null, so a caller that sets only some
        /// properties leaves none of them null.
        /// </summary>
        public AuthStruct()
        {
            app = domain = sip = guid = dn = password = "";
        }
    }
}
