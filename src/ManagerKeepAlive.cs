/*
 * Declares the callback signature for keep-alive notifications, carrying only the sender.
 */
namespace pelvovo.DeployApp
{
    public delegate void ManagerKeepAlive(object source);
}
