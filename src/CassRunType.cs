/*
 * Selects between a CASS validation run and a move update run.
 */
namespace Welririx.Resources
{
    public enum CassRunType
    {
        CassValidation = 0,
        MoveUpdate = 1
    }
}
