/*
 * Holds the product's service name, which also names its key under Services.
 */
namespace Intel.SBA.Common
{
    public static class SbaServiceController
    {
        public const string ServiceName = "intelsba";
    }
}
