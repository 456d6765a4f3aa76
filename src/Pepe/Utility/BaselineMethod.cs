/*
 * Lists the two test choices for baseline Qscore calculation.
 */
namespace Pepe.Utility
{
    public enum BaselineMethod
    {
        Wilcox,
        KS
    }
}
