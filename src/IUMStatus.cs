/*
 * Lists the reasons carried by CommunicationLayerException when the product's service refuses a
 * request.
 */
namespace Intel.SBA.ServiceManager
{
    public enum IUMStatus
    {
        ServiceNotFound,
        SvcPwdWrong,
        SvcPwdLocked,
        SvcPwdResetLocked
    }
}
