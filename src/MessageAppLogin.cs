/*
 * Builds the AppLogin message by copying the identity fields from an AuthStruct. It proves the
 * password by carrying a SHA-256 digest of those fields, the challenge and the password, instead
 * of the password itself.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace pelvovo.DeployApp
{
    public class MessageAppLogin
    {
        public string digest;
        public string mt = "AppLogin";
        public string app = "";
        public string domain = "";
        public string sip = "";
        public string guid = "";
        public string dn = "";

        public MessageAppLogin(AuthStruct authStruct, object challenge)
        {
            app = authStruct.App;
            domain = authStruct.Domain;
            sip = authStruct.SIP;
            guid = authStruct.GUID;
            dn = authStruct.DN;
            // Fields are joined with colons, and the challenge follows the DN's colon directly;
            // for GUID G, challenge C and password P this gives
            // "manager:manager:manager:G:tm:C:P".
            string s = string.Format("{0}:{1}:{2}:{3}:{4}:{5}{6}:{7}",
                                     authStruct.App,
                                     authStruct.Domain,
                                     authStruct.SIP,
                                     authStruct.GUID,
                                     authStruct.DN, 
                                     "",
                                     challenge,                                  
                                     authStruct.Password);

            // Get the bytes of the string
            var bytes = Encoding.UTF8.GetBytes(s);

            // Hash
            var sha256 = new SHA256Managed();
            var hash = sha256.ComputeHash(bytes);
            // Turns the 32 hash bytes into 64 lowercase hex characters by removing the dashes that
            // BitConverter inserts.
            digest = BitConverter.ToString(hash).Replace("-",string.Empty).ToLower();
        }
    }
}
