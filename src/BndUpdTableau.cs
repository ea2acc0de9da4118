/*
 * Stores a sparse tableau of rows, columns and entries, indexing each entry twice: by row index
 * then column index, and by column index then row index. Rows are also found by property ID
 * concatenated with stream ID, and columns by name. Once rows, columns and entries are added,
 * InitialProcessRowColEntries links each non-"BAL" row to the "BAL" row of its stream and copies
 * that row's values into the entries. Rows whose balance entries all equal 1 are retyped as eRbnd.
 * RowEntryProduct then sums over the working entry list.
 */
using System;
using System.Collections;
using System.Threading;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
    public class BndUpdTableau
    {
        private ArrayList tableauRowList;
        private ArrayList tableauColList;
        private Hashtable hashedRowTable;
        private Hashtable hashedColTable;

        private SortedList tableauRowTable;
        private SortedList tableauColTable;
        private int tableauElemCnt;
        private int numRBalRows;

        private ArrayList workingEntryList;


        public BndUpdTableau()
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            tableauColList = new ArrayList();
            tableauRowList = new ArrayList();
            hashedColTable = new Hashtable();
            hashedRowTable = new Hashtable();
            tableauRowTable = new SortedList();
            tableauColTable = new SortedList();
        }
        public Int32 NumberOfColumns
        {
            get { return tableauColList.Count; }
        }
        public Int32 NumberOfRows
        {
            get { return tableauRowList.Count; }
        }
        public ArrayList RowList
        {
            get { return tableauRowList; }
        }
        public ArrayList ColList
        {
            get { return tableauColList; }
        }
        public SortedList RowTable
        {
            get { return tableauRowTable; }
        }
        public SortedList ColTable
        {
            get { return tableauColTable; }
        }
        public Int32 TableauElemCnt
        {
            get { return tableauElemCnt; }
        }
        public Hashtable HashedColTable
        {
            get { return hashedColTable; }
        }
        public Hashtable HashedRowTable
        {
            get { return hashedRowTable; }
        }
        public Int32 NumberRBalRows
        {
            get { return numRBalRows; }
        }

        public void AddRowEntry(TableauRow tRowEntry)
        {
            tableauRowList.Add(tRowEntry);
            string hashedKey = (tRowEntry.RowPropertyID + tRowEntry.RowStreamID);
            // Hashtable.Add throws on a duplicate key, so each property/stream pair may be added
            // once; property "X" with stream "1" gives the key "X1".
            hashedRowTable.Add(hashedKey, tRowEntry);
            if (tRowEntry.IsRbalRow)
            {
                numRBalRows++;
            }
        }
        public void AddColEntry(TableauColumn tColEntry)
        {
            tableauColList.Add(tColEntry);
            // Column names must be unique for the same reason.
            hashedColTable.Add(tColEntry.ColName, tColEntry);
        }
        public void AddEntry(ITableauEntry tEntry)
        {
            SortedList tEntRow = tableauRowTable[tEntry.Row.RowIndex] as SortedList;
            if (tEntRow == null)
            {
                // capacity: number of entries in a row
                tEntRow = new SortedList(tEntry.Row.RowElemCount);
                tableauRowTable.Add(tEntry.Row.RowIndex, tEntRow);
            }
            // SortedList.Add throws if the same row/column pair is added twice. The element count
            // only rises after both indexes accept the entry.
            tEntRow.Add(tEntry.Column.ColIndex, tEntry);

            tEntRow = tableauColTable[tEntry.Column.ColIndex] as SortedList;
            if (tEntRow == null)
            {
                tEntRow = new SortedList();
                tableauColTable.Add(tEntry.Column.ColIndex, tEntRow);
            }
            tEntRow.Add(tEntry.Row.RowIndex, tEntry);
            tableauElemCnt++;
        }
        public void InitialProcessRowColEntries()
        {
            foreach (TableauRow tRow in tableauRowList)
            {
                if (tRow.RowPropertyID != "BAL")
                {
                    // The key matches the one AddRowEntry built for the stream's "BAL" row. If no
                    // such row was added, the Hashtable returns null and RbalRow is null.
                    string rBalRowKey = "BAL" + tRow.RowStreamID;
                    tRow.RbalRow = (TableauRow)hashedRowTable[rBalRowKey];
                    if (tRow.RowTypeCode != (Int32)eRowType.eRHSFix)
                    {
                        SortedList tRowEnts = (SortedList)tableauRowTable[tRow.RowIndex];
                        SortedList RBalRowEnts = (SortedList)tableauRowTable[tRow.RbalRow.RowIndex];
                        // Entries are paired with the balance row's entries by sorted position i,
                        // not by column index, so both rows must hold entries in the same columns.
                        for (int i = 0; i < tRowEnts.Count; i++)
                        {
                            ITableauEntry tEntry = (ITableauEntry)tRowEnts.GetByIndex(i);
                            ITableauEntry RBalEntry = (ITableauEntry)RBalRowEnts.GetByIndex(i);
                            tEntry.RBalCoefficient = RBalEntry.OrigValue;
                        }
                    }
                }
                else
                {
                    SortedList tRowEnts = (SortedList)tableauRowTable[tRow.RowIndex];
                    // A balance row counts as unit only if every entry is exactly 1; the first
                    // other value stops the scan.
                    Boolean unitRBalRow = true;
                    foreach (ITableauEntry tEntry in tRowEnts.Values)
                    {
                        if (tEntry.OrigValue != 1)
                        {
                            unitRBalRow = false;
                            break;
                        }
                    }
                    if (unitRBalRow)
                    {
                        tRow.RowTypeCode = (Int32)eRowType.eRbnd;
                    }
                }
            }
        }
        /// <summary>
        /// One plus the sum of the working entry values times the column working flows
        /// </summary>
        public double RowEntryProduct(TableauRow tRow)
        {
            // The working list must have as many entries as the row has elements, otherwise this
            // throws.
            if (workingEntryList.Count != tRow.RowElemCount)
            {
                throw new Exception(Strings.WorkingEntryNotSameSize);
            }
            // Starting at 1, each entry adds its working value times its column's working flow;
            // both branches take the same sum whatever the balance row's type. Example: values 0.5
            // and 2 with flows 4 and 1 give 1 + 2 + 2 = 5.
            double rowSum = 1;
            if (tRow.RbalRow.RowTypeCode == (Int32)eRowType.eRbnd)
            {
                foreach (ITableauEntry tEntry in workingEntryList)
                {
                    rowSum = rowSum + tEntry.WorkingEntryValue * tEntry.Column.WorkingFlow;
                }
            }
            else
            {
                foreach (ITableauEntry tEntry in workingEntryList)
                {
                    rowSum = rowSum + tEntry.WorkingEntryValue * tEntry.Column.WorkingFlow;
                }
            }
            return rowSum;
        }
    }
}
