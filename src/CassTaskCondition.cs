/*
 * Holds run type, validation option and contact types as plain strings.
 */
namespace Welririx.Resources
{
    public struct CassTaskCondition
    {
        public string CassRunType;

        public string CassValidationRunOption;

        public string CassContactTypes;
    }
}
