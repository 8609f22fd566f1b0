using System;

namespace Intel.SBA.ServiceManager
{
    /// <summary>
    /// Thrown when the product's service refuses a request; Status tells why.
    /// </summary>
    public class CommunicationLayerException : Exception
    {
        public CommunicationLayerException(IUMStatus status)
            : base("The service answered " + status)
        {
            Status = status;
        }

        public IUMStatus Status { get; private set; }
    }
}
