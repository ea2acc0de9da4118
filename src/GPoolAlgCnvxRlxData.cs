namespace PimsGOalgorithm
{
    /// <summary>
    /// Summary description for GPoolAlgCnvxRlxData.
    /// </summary>
    public class GPoolAlgCnvxRlxData
    {
        /// <summary>
        /// Holds no data yet; the constructor does nothing.
        /// </summary>
        public GPoolAlgCnvxRlxData()
        {
           
        }
    }
}
