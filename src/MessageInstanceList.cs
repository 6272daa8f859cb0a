/*
 * Builds an InstanceList request whose only field is the message type tag.
 */
using System.Runtime.CompilerServices;
namespace pelvovo.DeployApp
{
    public class MessageInstanceList
    {
        public string mt;
        public MessageInstanceList(string serviceID)
        {
            mt = "InstanceList";
        }
    }
}
