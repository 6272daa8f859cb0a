/*
 * Declares the handler signature that receives the sender and an integer upload progress value.
 */
namespace pelvovo.DeployApp
{
    public delegate void ManagerUploadProgress(object source, int progress);
}
