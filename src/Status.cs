/*
 * Outcome codes of configuration queries such as ServiceConfiguration.IsServiceConfigured.
 */
namespace Intel.SBA.Common.Configuration
{
    public enum Status
    {
        IsSuccess,
        ServiceNotFound
    }
}
