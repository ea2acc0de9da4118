/*
 * Names five bound update expression kinds, numbered zero through four.
 */
namespace PimsGOalgorithm
{
    public enum BoundUpdateExprType
    {
        SquareBound = 0, MeanBound = 1, SquareMeanBound = 2, ProdBound = 3, SumBound = 4,
    };
}
