/*
 * Declares tableau contracts. A quality bound evaluator is initialized from a working directory
 * and file name, then takes variable orders, evaluates quality bounds from flow bounds, and is
 * released. A comparable tableau entry links a row and a column and holds original, evaluated
 * minimum and maximum, working and RBal values. The eEntrySortBasis enum offers column index,
 * minimum value and maximum value, and each entry carries one as its SortBasis.
 */
using System;

using PimsGOxlp;
using System.IO;

namespace PimsGOalgorithm
{
    #region Tableau management interfaces
    public interface IQualityBoundEvaluator
    {
        StreamWriter LogStream { set; }

        /// <summary>
        /// Every evaluator method returns an int; GetFixedQualityValue hands its value back through
        /// an out parameter.
        /// </summary>
        int InitializeQualityBoundEvaluator(string workingDir, string xmpsname);
        /// <summary>
        /// Takes flow and quality variable name arrays, plus int arrays for quality bounds that
        /// will be updated and for active incident flow indices.
        /// </summary>
        int SetVariableOrder(string[] flowVarNameList, string[] qualityVarNameList, 
            int[] willUpdateQualityVarBnds, int[] activeIncidFlowIdx);
        int GetFixedQualityValue(int clientQualIdx, out double qualValue);
        int EvaluateQualityBounds(double[] flowLoBnd, double[] flowUpBnd, double[] qualLoBnd, double[] qualUpBnd);
        int ReleaseQualityBoundEvaluator();
        int NumberOfTableauColumns();
        int NumberOfTableauQualities();
        int GetFullFlowVarNames(string[] fullColumnNames);
        int GetFullQualityVarNames(string[] fullQualityNames);

    }// end of interface IQualityBoundEvalutor
    
    public enum eEntrySortBasis
    {
        eColIndex, eMinValue, eMaxValue
    };// end of enum eEntrySortBasis
    public interface ITableauEntry : IComparable
    {

        TableauRow Row { get; set; }
        TableauColumn Column { get; set; }
        double OrigValue { get; set; }

        /// <summary>
        /// An entry can also refer to a calculation entry and an indirect row besides its own row.
        /// </summary>
        PCalcEntry PCalc { get; set; }
        TableauRow IndirectRow { get; set; }

        double EvaluatedMinValue { get; set; }
        double EvaluatedMaxValue { get; set; }

        void UpdateMinValue();
        void UpdateMaxValue();

        double WorkingEntryValue { get; set; }
        eEntrySortBasis SortBasis { get; set; }

        double RBalCoefficient { get; set; }


    }//end of interface ITableauEntry
    #endregion

}
