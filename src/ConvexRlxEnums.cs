namespace PimsGOalgorithm
{
    #region Convex Relaxation Structures

    #region structures for encapsulating common functions
    /// <summary>
    /// BoundBoth and BoundNone are values alongside lower and upper bound.
    /// </summary>
    public enum BoundUpdateType
    {
        BoundLower = 0, BoundUpper = 1, BoundBoth = 2, BoundNone = 3,
    }// end of enum BoundUpdateType

    // because this enum is an int the values can be used to index into an array as 
    // well as just give it an enum name
    public enum MatrixElementType
    {
        /// <summary>
        /// The explicit values 0 to 4 keep array indexing by element type stable; don't reorder or
        /// renumber.
        /// </summary>
        RowRHS = 0,          // Y
        NonZeroCoeff = 1,    // D, Z, H
        NLTermCoeff = 2,     // C
        VariableUpperBound = 3,    // Subtitution X Var that gets bounded upper
        VariableLowerBound = 4,    // Subtitution X Var that gets bounded lower
    }// end of enum MatrixElementType

    #endregion
    #endregion
}
