/*
 * Lists the deployment steps and the final done and error states that status handlers receive.
 */
namespace pelvovo.DeployApp
{
    public enum ManagerStatus
    {
        
        Connect,
        Login,
        EnableDevMode,
        DisableAppSecurity,
        UploadFile,
        AddingInstance,
        Done,
        Error
    }
}
