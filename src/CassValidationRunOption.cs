/*
 * Chooses which stored records a certification run selects, by validation state.
 */
namespace Welririx.Resources
{
    public enum CassValidationRunOption
    {
        Invalidated = 0,
        Validated = 1,
        All = 2
    }
}
