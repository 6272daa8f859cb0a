/*
 * Declares the handler signature that receives the sender and a newly reported ManagerStatus
 * value.
 */
namespace pelvovo.DeployApp
{
    public delegate void ManagerStatusChannged(object source, ManagerStatus status);
}
