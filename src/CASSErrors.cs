/*
 * Numeric result codes for generic exceptions, invalid addresses and invalid US addresses.
 */
namespace Welririx.Resources
{
    public struct CASSErrors
    {
        public const long GENERICExceptions = 13350005L;
        public const long INVALIDAddress = 13350006L;
        public const long INVALIDUSAddress = 13350007L;
    }
}
