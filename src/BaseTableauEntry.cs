/*
 * Holds one cell of a tableau: the row and column it sits in, its original coefficient, and
 * working data for ranking entries. That working data is an evaluated min/max range, a coefficient
 * copied from the row's balance row and a working value. Entries order themselves by
 * WorkingEntryValue through CompareTo, and subclasses decide how the min and max values are
 * recomputed.
 */
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    public abstract class BaseTableauEntry : ITableauEntry, IComparable
    {

        protected TableauRow entryRow;
        protected TableauColumn entryCol;
        protected double origVal;

        private PCalcEntry pCalcEntr;
        private TableauRow indirectionRow;
        private double rbalCoeff;
        /// <summary>
        /// These initial limits never survive construction, because the constructor overwrites both
        /// with the entry value.
        /// </summary>
        private double evalMinValue = -1e30;
        private double evalMaxValue = 1e30;
        private double workingEntryVal;
        /// <summary>
        /// Defaults to eMinValue; nothing in this class reads it, so its effect depends on the
        /// callers.
        /// </summary>
        private eEntrySortBasis currSortBasis = eEntrySortBasis.eMinValue;


        /// <summary>
        /// Creates an entry for the given row and column.
        /// </summary>
        /// <param name="tRow">The row tableau element</param>
        /// <param name="tCol">the column tableau element</param>
        /// <param name="tVal">the entry value</param>
        public BaseTableauEntry(TableauRow tRow, TableauColumn tCol, double tVal)
        {
            entryRow = tRow;
            entryCol = tCol;
            origVal = tVal;
            // A new entry starts with a zero-width range at its original value, for example 2.5
            // gives min 2.5 and max 2.5, until UpdateMinValue or UpdateMaxValue widens it.
            evalMaxValue = tVal;
            evalMinValue = tVal;
        }
        public TableauRow Row
        {
            get { return entryRow; }
            set { entryRow = value; }
        }
        public TableauColumn Column
        {
            get { return entryCol; }
            set { entryCol = value; }
        }
        public double OrigValue
        {
            get { return origVal; }
            set { origVal = value; }
        }
        public PCalcEntry PCalc
        {
            get { return pCalcEntr; }
            set { pCalcEntr = value; }
        }
        public TableauRow IndirectRow
        {
            get { return indirectionRow; }
            set { indirectionRow = value; }
        }
        public double EvaluatedMinValue
        {
            get { return evalMinValue; }
            set { evalMinValue = value; }
        }
        public double EvaluatedMaxValue
        {
            get { return evalMaxValue; }
            set { evalMaxValue = value; }
        }
        public double RBalCoefficient
        {
            get { return rbalCoeff; }
            set { rbalCoeff = value; }
        }
        public eEntrySortBasis SortBasis
        {
            get { return currSortBasis; }
            set { currSortBasis = value; }
        }
        public double WorkingEntryValue
        {
            get { return workingEntryVal; }
            set { workingEntryVal = value; }
        }
        /// <summary>
        /// Used for sorting of entries
        /// </summary>
        /// <param name="obj">An Entry</param>
        /// <returns>1, -1 or 0 by comparing the working entry values</returns>
        public Int32 CompareTo(object obj)
        {

            // An argument that is not an ITableauEntry throws InvalidCastException here. A null
            // argument passes the cast and then throws NullReferenceException on the next line.
            ITableauEntry tEntry = (ITableauEntry)obj;
            // Example: working values 2.5 against 1.0 give 1, and 1.0 against 2.5 give -1. If
            // either value is NaN, both tests are false and the entries compare as equal.
            if (WorkingEntryValue > tEntry.WorkingEntryValue)
            {
                return (1);
            }
            if (WorkingEntryValue < tEntry.WorkingEntryValue)
            {
                return (-1);
            }
            return (0);
        }
        public abstract void UpdateMinValue();
        public abstract void UpdateMaxValue();

    }
}
