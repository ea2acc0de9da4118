using System;
using System.Collections;
using PimsGOxlp;
using PimsGOSolvers;

namespace PimsGOalgorithm
{
  /// <remarks>
  /// Summary description for GPoolTransformer.
  /// </remarks>
  public partial class GPoolTransformer : IGPoolTransformer
  {
    //
    protected PimsGOxlp.IXLPMgr origXNLPprob;
    protected PimsGOxlp.IXLPMgr transXNLPprob;
    //
    protected int performRBALSubs;
    protected int identifyRBALPass;
    protected int performNLSubs;               // nonlin replacement elimination of a variable
    protected int identifyNLSubs;              // nonlin replacement elimination of a variable
    protected int performGenLinSubs;           // general linear substitutions
    protected int identifyGenLinPass;          // general linear substitutions
    protected int performMultiBilinearDecomp;  // flag for Multi-Bilinear Row Decomposition
    //
    protected System.IO.StreamWriter    logStream;
    protected int traceLevel;
    //
    protected GPoolGenerationControl genControlParams;
    //
    protected Hashtable rbalSubVarToSubRecord;
    protected Hashtable rbalRowToSubRecord;
    protected Hashtable rbalReplVarToEntryTable;
    //
    // Map Original Varaibles to Transformed Variables and Original Equations to Transformed Equations
    protected IXLPVariable[] origVarIdx2TrfVar;
    //
    protected IXLPEquation[] origEqnIdx2TrfEqn;
    //
    protected Hashtable invalidCandidateTable;
    //
    protected Hashtable nlrVarToNonlinearityList;
    //
    protected ArrayList lin2SubRecList;           
    protected Hashtable lin2ReplToSubRecordHash; 
    //
    protected ArrayList nlSubRecList;           
    protected Hashtable nlSubVarToSubRecordHash; 
    //
    protected Hashtable masterSubTable;
    //
    protected Hashtable uniqueBilinearityTable;
    protected Hashtable ublToSubVarTable;
    protected Hashtable utlToSubVarTable;
    protected Hashtable uniqueTrilinearityTable;
    //
    // PimsGO 3.2.0 addition
    //
    ArrayList singletonRowElimRecList;
    ArrayList fixedVarElimList;
    ArrayList origMultiBlrRowRecList;
    ArrayList origTrlnrRowRecList;
    ArrayList breakOutTrlnrNlrtyList;
    //
    //***************************************************************************
    // Constructors and Initialization Methods
    // -------- --------------- ---------- -------
    public GPoolTransformer( IXLPMgr pOrigProb, GPoolGenerationControl pGenControl )
    {
      origXNLPprob = pOrigProb;
      genControlParams = pGenControl;
      //
      if (pGenControl.PerformGenLinSubstitutions)
      {
        PerformGeneralLinearSubstitutions = 1;
      }
      //
      if (pGenControl.PerformRBALSubstitutions)
      {
        PerformRBALSubstitutions = 1;
      }
      //
      if (pGenControl.PerformNLReplacements)
      {
        PerformNLSubstitutions = 1;  // for now just leave this as a do or not switch
      }
      //
    }
    //***************************************************************************
    //
    #region IGPoolTransformer Members
    // Public Member Functions
    // ------ ------ -------- ---------
	  public IXLPMgr OriginalXNLPProblem
	  {
	    get { return origXNLPprob; }
	    set { origXNLPprob = value; }
	  }
    //
	  public IXLPMgr TransformedXNLPProblem
	  {
	    get { return transXNLPprob; }
	    set { transXNLPprob = value; }
	  }
    //
	  public int PerformRBALSubstitutions
	  {
	    get { return performRBALSubs; }
	    set { performRBALSubs = value; }
	  }
    //
	  public int PerformGeneralLinearSubstitutions
	  {
	    get { return performGenLinSubs; }
	    set { performGenLinSubs = value; }
	  }
    //
	  public int PerformNLSubstitutions
	  {
	    get { return performNLSubs; }
	    set { performNLSubs = value; }
	  }
    //
	  public int PerformMultiBilinearRowDecomp
	  {
	    get { return performMultiBilinearDecomp; }
	    set { performMultiBilinearDecomp = value; }
	  }
    //
	  public int TraceLevel
	  {
	    get { return traceLevel; }
	    set { traceLevel = value; }
	  }
    //
	  public System.IO.StreamWriter LogStream
	  {
	    get { return logStream; }
	    set { logStream = value; }
	  }
    //  
    public void InitializeTargetXNLP()
	  {
	    // start a collection for the new (transformed) problem
	    this.transXNLPprob = new XLPMgr();
	    this.transXNLPprob.ModelTitle = "GPTransformed " + this.origXNLPprob.ModelTitle;
	  }
    //

    // General Local Functions
    // ------- ----- ---------

    protected bool IgnoredEquation( IXLPEquation pEqn )
    {
      // True only for rows of type 1 or 5 that are not the objective; the objective row is never
      // reported as ignored, whatever its type.
      bool conditionFlagged = false;
      if (pEqn.EqnType == (short)XLPEqnType.Free || pEqn.EqnType == (short)XLPEqnType.ManagedExternally)
      {
        if (pEqn != origXNLPprob.ObjectiveRow)
        {
          conditionFlagged = true;
        }
      }
      return conditionFlagged;
    }
    //
    //
    protected void CreateVarIdxToNonlinearityHashTable()
    {
      IXLPVariable           nlVar;
      ArrayList              nlArrayList;
      //
      nlrVarToNonlinearityList = new Hashtable();
      //
      foreach(IXLPNonLinearity nlNonLinearity in this.transXNLPprob.INonLinearityCollection)
      {
        // Uses the unique-variable walk so a term such as x*x*y is listed once under x, not twice.
        nlVar = nlNonLinearity.FrstUniqueVar();
        while (nlVar != null)
        {
          nlArrayList = (ArrayList)nlrVarToNonlinearityList[nlVar];
          if (nlArrayList == null)
          {
            nlArrayList = new ArrayList();
            nlrVarToNonlinearityList.Add(nlVar,nlArrayList);
          }
          nlArrayList.Add(nlNonLinearity);
          nlVar = nlNonLinearity.NextUniqueVar();
        }
      }
    }
    //
    public void DumpTransformedOriginalProblem()
    {
      //
      this.transXNLPprob.ProcessFullCollection();
      // The collection is processed even when nothing is displayed; the dump itself needs a
      // summary level of 2 or more.
      if (this.genControlParams.SummaryLevel < 2) return;
      //
      transXNLPprob.DisplayHeading(this.LogStream);
      //
      transXNLPprob.AlgebraicDisplay(this.LogStream);
      //
    }
    //
    #endregion

    //***************************************************************************

    //***************************************************************************
    // Local Functions supporting RBAL Substitutions
    // ----- --------- ---------- --- ------ ---------

    // *   *   *   *   *   *   *   *   *   *   *   *   *   *
    //
    protected void IdentifyAndApplyRBALSubstitutions()
    {
      //
      if (this.genControlParams.SummaryLevel > 3)
      {
        this.logStream.WriteLine();
        this.logStream.WriteLine("Identification and Application of RBAL Substitutions ...");
        this.logStream.WriteLine();
      }
      //
      // restart hash tables connected to the selection and implementation of rbal substitutions
      this.rbalSubVarToSubRecord = new Hashtable();
      this.rbalRowToSubRecord = new Hashtable();
      this.rbalReplVarToEntryTable = new Hashtable();
      //
      this.invalidCandidateTable.Clear();
      //
      this.CreateVarIdxToNonlinearityHashTable();
      //
      IXLPNonZero nlNonZero;
      IXLPVariable cCol, rCol;
      //
      RBALsubRecord subrec;
      //
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      IXLPMatrix iMat;
      iMat = this.transXNLPprob.IMatrix;
      //
      ArrayList colNzs = new ArrayList(20);
      //
      while (true)
      {  
        //
        // Find Candidate RBAL Row ...
        subrec = this.FindCandidateRBALrow();
        //
        if (subrec == null)
        {
          break; //out
        }
        //
        IXLPEquation rbalRow;
        rbalRow = subrec.RbalEqn;
        //
        // scan columns for non-rbalrow non-zeros = colNzs, then proceed with Substituting AND ELIMINATION of RBAL row
        colNzs.Clear(); 
        // Collects the column's nonzeros first, because adding nonzeros during the column walk
        // would change what the iterator visits.
        nlNonZero = iMat.ColFrstNonZeroObject(subrec.RbalCollVar);
        while (nlNonZero != null)
        {
          // The RBAL row itself is skipped because it is deactivated below; nonzero index 0 is
          // skipped as well.
          if (nlNonZero.EquationPtr != rbalRow && nlNonZero.Index != 0)
          {
            colNzs.Add(nlNonZero);
          }
          nlNonZero = iMat.ColNextNonZeroObject();
        }
        //
        // there is some risk we will destroy an underlying block-bordered structure
        foreach(IXLPNonZero extNonZero in colNzs)
        {
          // Substituting collector = sum(c_i * v_i) into a row with coefficient a adds a * c_i to
          // each v_i.
          if (extNonZero.Coefficient != 0.0)
          {
            foreach(SubstitutionLinearEntry substEntry in subrec.SubEntries)
            {
              mdBuilder.MakeAddLinearNonZeroNew( extNonZero.EquationPtr, substEntry.Var, extNonZero.Coefficient * substEntry.Coeff );
            }
          }
        }
        //
        // do nonlinearity replacement as well
        cCol = subrec.RbalCollVar;
        ArrayList needToBeSubstituted = (ArrayList)this.nlrVarToNonlinearityList[cCol];
        if (needToBeSubstituted!=null)
        {
          foreach(IXLPNonLinearity nln in needToBeSubstituted)
          {
            // Inactive terms are skipped; they were replaced earlier and are swept up by the final
            // trash pass.
            if (nln.Activity != 0)
            {
              switch(nln.NlrType)
              {
                // Type 1 is the product term; one clone per substitution entry expands collector*y
                // into sum(c_i * v_i * y).
                case (short)XLPNLRType.Product:
                  //
                  foreach(SubstitutionLinearEntry substEntry in subrec.SubEntries)
                  {
                    IXLPNonLinearity nlnClone;
                    nlnClone = ((IXLPNonLinearityList)this.transXNLPprob.INonLinearModel).CreateNonLinearityObject(nln.NlrType);
                    nlnClone.EquationPtr = nln.EquationPtr;
                    //
                    IXLPNLConstant nlcstOrig;
                    nlcstOrig = nln.FrstNLConst();
                    // should have single coefficient
                    double nlPrdValue;
                    // The first constant is the product coefficient; any later constants are
                    // copied through unchanged.
                    nlPrdValue = nlcstOrig.Value;
                    //
                    rCol = nln.FrstVar();
                    int nOccur = 0;
                    while (rCol != null)
                    {
                      if (rCol.Index == cCol.Index)
                      {
                        // replacing this column
                        nOccur++;
                        //
                        nlnClone.AddVariableObject(substEntry.Var);
                      }
                      else
                      {
                        nlnClone.AddVariableObject(rCol);
                      }
                      //
                      rCol = nln.NextVar();
                    }
                    // A power of the collector such as collector^2 cannot be expanded term by term
                    // here, so it aborts.
                    if (nOccur!=1)
                    {
                      throw new Exception("RBAL collector column appears more than once in a term");
                    }
                    //
                    nlPrdValue *= substEntry.Coeff;  // where coeff is the term coefficient in the substitution
                    nlnClone.AddNLConstantObject(nlPrdValue);
                    nlcstOrig = nln.NextNLConst();
                    while (nlcstOrig!=null)
                    {
                      nlnClone.AddNLConstantObject(nlcstOrig.Value);
                      nlcstOrig = nln.NextNLConst();
                    }
                    //
                    // should be fully constructed  -- identify the position in the nonlinearity structure behind the cloned NLN object
                    mdBuilder.AddNonLinearity(nlnClone);
                    //
                    IXLPVariable cloneVar;
                    //
                    cloneVar = nlnClone.FrstUniqueVar();
                    while (cloneVar != null)
                    {
                      ArrayList nlnArrList = (ArrayList)nlrVarToNonlinearityList[cloneVar];
                      // Every other variable of the clone already has a list, since it occurred in
                      // the original term; only the substituted entry variable may need a new
                      // list.
                      if (cloneVar.Index != substEntry.Var.Index)
                      {
                        nlnArrList.Add(nlnClone);
                        nlnArrList.Remove(nln);
                      }
                      else
                      {
                        if (nlnArrList==null)
                        {
                          nlnArrList = new ArrayList();
                          nlrVarToNonlinearityList.Add(substEntry.Var,nlnArrList);
                        }
                        nlnArrList.Add(nlnClone);
                      }
                      //
                      cloneVar = nlnClone.NextUniqueVar();
                      //
                    }
                  }
                  break;
                default:
                  throw new Exception("Non Product type nonlinearity with a substitution variable");
              }
              // now deactivate the source nonlinearity
              this.transXNLPprob.INonLinearModel.TrashNonLinearity(nln);
            }
          }
          //
          this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
          //
          // remove from nonlinearity hash table
          this.nlrVarToNonlinearityList.Remove(subrec.RbalCollVar);  
          //
        }
        //
        // remove variable from matrix AND the actual row (kill them both)
        if (this.genControlParams.SummaryLevel > 3)
        {
          logStream.WriteLine(" ... Removing Collector Column variable: " + cCol.Name);
        }
        // Removes the column from the model; the row is only deactivated and is deleted in the
        // sweep after the loop.
        this.transXNLPprob.RemoveVariable(cCol);
        rbalRow.Active = 0;
      }
      //
      // now, check each variable to look for needed variable trashing
      ArrayList varArrayList = new ArrayList();
      ArrayList eqnArrayList = new ArrayList();
      foreach (IXLPVariable pVar in this.transXNLPprob.IVariableCollection)
      {
        if (pVar.Active == 0)
        {
          varArrayList.Add(pVar);
        }
        // Variables left with no nonzeros are removed even if they were never part of a
        // substitution.
        if (pVar.NumNZ == 0)
        {
          varArrayList.Add(pVar);
        }
      }
      // now, check each equation to look for needed row trashing
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.Active == 0)
        {
          eqnArrayList.Add(pEqn);
        }
        if (pEqn.NumNZ == 0)
        {
          eqnArrayList.Add(pEqn);
        }
      }
      // now, check each nlnearity for needed trashing
      foreach (IXLPNonLinearity pNln in this.transXNLPprob.INonLinearityCollection )
      {
        if (pNln.Activity == 0)
        {
          transXNLPprob.INonLinearModel.TrashNonLinearity(pNln);
        }
      }
      // Trash must be emptied before the equations are removed, so no pending nonlinearity still
      // points to a removed row.
      this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
      foreach (IXLPEquation pEqn in eqnArrayList)
      {
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" ... Removing equation: " + pEqn.Name);
        }
        this.transXNLPprob.RemoveEquation(pEqn);
      }
      foreach (IXLPVariable pVar in varArrayList)
      {
        this.transXNLPprob.RemoveVariable(pVar);
      }
      // 
      this.transXNLPprob.ProcessFullCollection();
      //
    }
    //

    // *   * * * * * * * * * * * * * * *   *   *   *   *   *
    // Methods to identify RBAL Substitution Rows
    //
    protected RBALsubRecord FindCandidateRBALrow()
    {
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.Active==0) continue;
        if (pEqn.NumNZ<3) continue;
        if (invalidCandidateTable.ContainsKey(pEqn.Name)) continue;
        // Candidacy is decided solely by the "RBAL" name prefix.
        if (!pEqn.Name.StartsWith("RBAL")) continue; 
        //
        if (pEqn.NumNonLinear!=0 || pEqn.EqnType != (short)XLPEqnType.EqualTo)
        {
          throw new Exception("RBAL Equation that is not linear or equality row: " + pEqn.Name);
        }
        // is a candidate rbal substitution row - choose a collector column (with positive coefficient) 
        IXLPMatrix pMat;
        IXLPNonZero nlNonZero;
        pMat = this.transXNLPprob.IMatrix;
        //
        RBALsubRecord sbrec = null;
        ArrayList subEntries = new ArrayList();
        bool disqualifiedAsSubRow = false;
        //
        nlNonZero = pMat.RowFrstNonZeroObject(pEqn);   // note - rows not columns
        while (nlNonZero != null)
        {
          // Inactive columns are skipped so removed or fixed variables cannot become collector or
          // entry.
          if (nlNonZero.VariablePtr.Active == 0)
          {
            nlNonZero = pMat.RowNextNonZeroObject();
            continue;
          }
          // The collector must have coefficient exactly +1, giving collector = sum(-a_i * v_i)
          // over the other entries.
          if (nlNonZero.Coefficient == 1.0)   // pick first column with a single (+1) coefficeint as the collector col in the row
          {
            if (sbrec == null)
            {
              sbrec = new RBALsubRecord(pEqn,nlNonZero.VariablePtr); 
              nlNonZero = pMat.RowNextNonZeroObject();
            }
            else
            {
              // a second +1 coefficient disqualifies the row
              disqualifiedAsSubRow = true;
              break;
            }
          }
          else if (nlNonZero.Coefficient >= 0.0)
          {
            // only one assumed collector column per RBAL row
            disqualifiedAsSubRow = true;
            break;
          }
          else
          {
            SubstitutionLinearEntry subEntry;
            // The stored coefficient is negated, so row C - 0.3*A - 0.7*B = 0 gives entries 0.3*A
            // and 0.7*B.
            subEntry = new SubstitutionLinearEntry(nlNonZero.VariablePtr,pEqn,-nlNonZero.Coefficient  );
            subEntries.Add(subEntry);
            nlNonZero = pMat.RowNextNonZeroObject();
          }
        }
        if (disqualifiedAsSubRow || sbrec == null)
        {
          if (this.genControlParams.SummaryLevel > 3)
          {
            this.logStream.WriteLine(" +++ FindCandidateRBALRow - discarding RBAL row as substitution candidate due to reverse pooling: " + pEqn.Name);
          }
          // A disqualified row is marked by name so it is not rescanned on the next call.
          invalidCandidateTable.Add(pEqn.Name,pEqn);
          continue; // with the for next loop  
        }
        //
        // transfer subEntries array list to the sbrec, then calc the combined bounds
        sbrec.SubEntries = subEntries;
        //
        if (sbrec.RbalCollVar.BoundLower==0.0 && sbrec.RbalCollVar.BoundUpper==100.0)
        {
          // default collector bounds ... carry on ... no need to check for invalid bounds for this case
          rbalSubVarToSubRecord.Add(sbrec.RbalCollVar,sbrec);
          rbalRowToSubRecord.Add(sbrec.RbalEqn,sbrec);
          this.masterSubTable.Add(sbrec.RbalCollVar,sbrec);
          return sbrec;
        }
        // here we check the variable bounding structure: the substitution
        // would work if all substitution variables were fixed at their optimal values
        double loEval;
        double upEval;
        loEval = 0.0;
        upEval = 0.0;
        foreach (SubstitutionLinearEntry subEntry in sbrec.SubEntries)
        {
          // Assumes positive entry coefficients: sum(c_i * lo_i) is taken as the lowest and
          // sum(c_i * up_i) as the highest value of the expression.
          loEval += subEntry.Coeff * subEntry.Var.BoundLower;
          upEval += subEntry.Coeff * subEntry.Var.BoundUpper;
        }
        loEval = GPoolPreprocess.BoundedValue(loEval);
        upEval = GPoolPreprocess.BoundedValue(upEval);
        // Accepts only when the collector bounds contain the implied range, so dropping the
        // collector cannot lose a restriction. Example: entries 0.3*A and 0.7*B with A, B in [0,
        // 50] give [0, 35], which a collector in [0, 40] contains.
        if (sbrec.RbalCollVar.BoundLower <= loEval && sbrec.RbalCollVar.BoundUpper >= upEval)
        {
          rbalSubVarToSubRecord.Add(sbrec.RbalCollVar,sbrec);
          rbalRowToSubRecord.Add(sbrec.RbalEqn,sbrec);
          this.masterSubTable.Add(sbrec.RbalCollVar,sbrec);
          //
          return sbrec;
        }
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" +++ FindCandidateRBALRow - discarding RBAL row as substitution candidate due to bounds: " +
            sbrec.RbalRowName + " LO(" + loEval + "," + sbrec.RbalCollVar.BoundLower + ") - UP(" + upEval + "," + sbrec.RbalCollVar.BoundUpper  + ")");
        }
        // A row is rejected only once per pass; the table is cleared at the start of the next
        // pass.
        invalidCandidateTable.Add(pEqn.Name,pEqn);

      }
      //
      return null;
    }
    //
    #region RBALsubRecord Construct
    /// <remarks>
    /// Class for a RBAL substitution row reference to the rbal substitution row and its associated variables.
    /// </remarks>
    protected class RBALsubRecord
    {
      public IXLPEquation RbalEqn;
      public IXLPVariable RbalCollVar;
      public ArrayList SubEntries;

      public string RbalRowName;
      public string RbalCollVarName;

      public RBALsubRecord( IXLPEquation rbalrow, IXLPVariable collCol )
      {
        this.RbalEqn = rbalrow; this.RbalRowName = rbalrow.Name;
        this.RbalCollVar = collCol; this.RbalCollVarName = collCol.Name;
      }
    }
    #endregion
    #region SubstitutionLinearEntry Construct
    /// <remarks>
    /// Class for a substitution linear entry
    /// </remarks>
    protected class SubstitutionLinearEntry
    {
      public IXLPVariable Var;
      public IXLPEquation Eqn;
      public double Coeff;

      public string VarName;
      public string EqnName;

      public SubstitutionLinearEntry(IXLPVariable var, IXLPEquation eqn, double coeff)
      {
        this.Var = var;
        this.VarName = var.Name;
        this.Eqn = eqn;
        this.EqnName = eqn.Name;
        this.Coeff = coeff;
      }
    }
    #endregion

    // *   *   *   *   *   *   *   *   *   *   *   *   *   *
    

    //***************************************************************************





    //***************************************************************************
    // Local Functions supporting Two Term Linear + Substitutions
    // ----- --------- ---------- --- --- ----- ---------------
    //  IdentifyAndApplyGenLinSubstitutions() and other stuf below
    //



    // *   *   *   *   *   *   *   *   *   *   *   *   *   *
    //
    protected void IdentifyAndApplyGenLinSubstitutions()
    {
      //
      if (this.genControlParams.SummaryLevel > 3)
      {
        this.logStream.WriteLine();
        this.logStream.WriteLine("Identification and Application of General Two-Term Linear Substitutions ...");
        this.logStream.WriteLine();
      }
      //
      this.lin2SubRecList = new ArrayList();
      this.lin2ReplToSubRecordHash = new Hashtable();
      //
      //
      this.invalidCandidateTable.Clear();
      //
      this.CreateVarIdxToNonlinearityHashTable();
      //
      GenLinSubRecord subrec;
      //
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      IXLPMatrix iMat;
      iMat = this.transXNLPprob.IMatrix;
      //
      ArrayList colNzs = new ArrayList(20);
      //
      IXLPNonZero nlNonZero;
      IXLPVariable termVar;
      while (true)
      {  
        //
        // Find Candidate General Linear Row ...
        subrec = this.FindCandidateGenLinRow();
        //
        if (subrec == null)
        {
          break; //out
        }
        // Found valid candidate ... apply the substitution entry to all occurences of the substituted variable (except, of course, in the reducing row)
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.LogStream.WriteLine("Substituting Var: " + subrec.SubVarName + " with var: " + subrec.ReplVarName);
        }
        //
        this.lin2SubRecList.Add(subrec);
        // The master table is keyed by the eliminated variable; eliminating the same variable
        // twice throws here.
        this.masterSubTable.Add(subrec.SubVar,subrec);
        ArrayList existingTransitiveSubList;
        //
        // sub rules that involve the current Subst Var as the replSubVar, modify the rules to look at the current replacement rules as the
        // replvar
        existingTransitiveSubList = (ArrayList)lin2ReplToSubRecordHash[subrec.SubVar];
        // Earlier records whose replacement is the variable now being eliminated are chained to
        // this record, so DumpGenLinSubstitutionTables can trace the rule to the final survivor.
        if (existingTransitiveSubList!=null)   // repl subrule found, need to alter  it
        {
          foreach (GenLinSubRecord prsubrec in existingTransitiveSubList)
          {
            //
            prsubrec.SuccReplacementRec = subrec;
          }
        }
        //
        // prepare any entries for the replacement var in the replVarHash table
        existingTransitiveSubList = (ArrayList)this.lin2ReplToSubRecordHash[subrec.ReplVar];
        if (existingTransitiveSubList==null)
        {
          existingTransitiveSubList = new ArrayList();
          this.lin2ReplToSubRecordHash.Add(subrec.ReplVar,existingTransitiveSubList);  
        }
        existingTransitiveSubList.Add(subrec);
        //
        // change the variable bounds to reflect the substition replacement range
        subrec.ReplVar.BoundLower = subrec.TightLoBnd;
        subrec.ReplVar.BoundUpper = subrec.TightUpBnd;
        //
        // go ahead and alter, now, the matrix rows (linear terms) that use the subst variable
        //
        IXLPEquation eqnElim;
        //
        eqnElim = subrec.ElimRow;
        colNzs.Clear();
        nlNonZero = iMat.ColFrstNonZeroObject(subrec.SubVar);
        while (nlNonZero != null)
        {
          // Collected before rewriting, as in the RBAL pass, so the column walk is not disturbed
          // by the new nonzeros.
          if (nlNonZero.EquationPtr != eqnElim && nlNonZero.Index != 0)
          {
            colNzs.Add(nlNonZero);
          }
          nlNonZero = iMat.ColNextNonZeroObject();
        }
        // there is some risk we will destroy an underlying block-bordered structure
        foreach(IXLPNonZero extNonZero in colNzs)
        {
          if (extNonZero.Coefficient != 0.0)
          {
            double newNzCoeff;
            // Example: a row entry 2*S with S = -0.5*R adds -1*R.
            newNzCoeff = extNonZero.Coefficient * subrec.ReplCoeff;
            mdBuilder.MakeAddLinearNonZeroNew( extNonZero.EquationPtr, subrec.ReplVar, newNzCoeff );
          }
        }
        //
        // replace the nonlinear entries in terms with which the subst variable appears
        //
        IXLPVariable subVar;
        subVar = subrec.SubVar;
        //
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine("Eliminating variable: " + subrec.SubVarName
                                  + " Replacing with: " + subrec.ReplVarName);
        }
        //
        ArrayList needToBeSubstituted = (ArrayList)this.nlrVarToNonlinearityList[subVar];
        if (needToBeSubstituted!=null)
        {
          foreach(IXLPNonLinearity nln in needToBeSubstituted)
          {
            if (nln.Activity != 0)
            {
              IXLPNonLinearity nlnClone = null;
              //
              switch(nln.NlrType)
              {
                case (short)XLPNLRType.Product:
                  nlnClone = ((IXLPNonLinearityList)this.transXNLPprob.INonLinearModel).CreateNonLinearityObject(nln.NlrType);
                  nlnClone.EquationPtr = nln.EquationPtr;
                  //
                  IXLPNLConstant nlcstOrig;
                  //
                  nlcstOrig = nln.FrstNLConst();
                  // should have single coefficient
                  double nlPrdValue;
                  nlPrdValue = nlcstOrig.Value;
                  //
                  termVar = nln.FrstVar();
                  int nOccur = 0;
                  while (termVar != null)
                  {
                    // Matching uses Index, not reference equality.
                    if (termVar.Index == subVar.Index)
                    {
                      // replacing this column
                      nOccur++;
                      nlnClone.AddVariableObject(subrec.ReplVar);
                    }
                    else
                    {
                      nlnClone.AddVariableObject(termVar);
                    }
                    //
                    termVar = nln.NextVar();
                  }
                  //
                  nlPrdValue = System.Math.Pow(subrec.ReplCoeff, nOccur) * nlPrdValue;  // where coeff is the term coefficient in the substitution
                  nlnClone.AddNLConstantObject(nlPrdValue);
                  //
                  nlcstOrig = nln.NextNLConst();
                  while (nlcstOrig!=null)
                  {
                    nlnClone.AddNLConstantObject(nlcstOrig.Value);
                    //
                    nlcstOrig = nln.NextNLConst();
                  }
                  //
                  // should be fully constructed  -- identify the position in the nonlinearity structure behind the cloned NLN object
                  mdBuilder.AddNonLinearity(nlnClone);
                  //
                  // Now, place clone in the Unique Var to NLN-Object Hash Table
                  IXLPVariable cloneVar;
                  cloneVar = nlnClone.FrstUniqueVar();
                  while (cloneVar != null)
                  {
                    // looking in Hashtable for cloneVar ...
                    ArrayList nlnArrList = (ArrayList)nlrVarToNonlinearityList[cloneVar];
                    // Every other variable of the clone already has a list, as it occurred in the
                    // original term.
                    if (cloneVar.Index != subrec.ReplVar.Index)
                    {
                      // add clone to it (should already be there)
                      nlnArrList.Add(nlnClone);
                      // remove orig from it
                      nlnArrList.Remove(nln);
                    }
                    else
                    {
                      // need to add entry to list (can handle w/o having an already existing entry) ...
                      if (nlnArrList==null)
                      {
                        nlnArrList = new ArrayList();
                        nlrVarToNonlinearityList.Add(subrec.ReplVar,nlnArrList);
                      }
                      nlnArrList.Add(nlnClone);
                    }
                    //
                    cloneVar = nlnClone.NextUniqueVar();
                    //
                  }
                  break;
                  //
                default:
                  throw new Exception("Non Product type nonlinearity with a substitution variable");
              }
              // now deactivate the source nonlinearity
              nln.Activity = 0;
            }
          }
          //
          foreach(IXLPNonLinearity nln in needToBeSubstituted)
          {
            this.transXNLPprob.INonLinearModel.TrashNonLinearity(nln);
          }
          this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
          // remove from nonlinearity hash table
          this.nlrVarToNonlinearityList.Remove(subrec.SubVar);
        }
        //
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" ... Removing variable: " + subVar.Name);
        }
        // remove variable from matrix AND the actual row (kill them both)
        this.transXNLPprob.RemoveVariable(subVar);
        // The elimination row is only deactivated, then deleted in the sweep, as in the RBAL pass.
        eqnElim.Active = 0;
        //
      }
      //
      // now, check each variable to look for needed variable trashing
      ArrayList varArrayList = new ArrayList();
      ArrayList eqnArrayList = new ArrayList();
      foreach (IXLPVariable pVar in this.transXNLPprob.IVariableCollection)
      {
        if (pVar.Active == 0)
        {
          varArrayList.Add(pVar);
        }
        if (pVar.NumNZ == 0)
        {
          varArrayList.Add(pVar);
        }
      }
      // now, check each equation to look for needed row trashing
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.Active == 0)
        {
          eqnArrayList.Add(pEqn);
        }
        if (pEqn.NumNZ == 0)
        {
          eqnArrayList.Add(pEqn);
        }
      }
      //
      // now, check each nlnearity for needed trashing
      foreach (IXLPNonLinearity pNln in this.transXNLPprob.INonLinearityCollection)
      {
        if (pNln.Activity == 0)
        {
          transXNLPprob.INonLinearModel.TrashNonLinearity(pNln);
        }
      }
      this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
      foreach (IXLPEquation pEqn in eqnArrayList)
      {
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" ... Removing equation: " + pEqn.Name);
        }
        this.transXNLPprob.RemoveEquation(pEqn);
      }
      foreach (IXLPVariable pVar in varArrayList)
      {
        this.transXNLPprob.RemoveVariable(pVar);
      }
      // 
      this.transXNLPprob.ProcessFullCollection();
    }
    //

    // * * * * * * * * * * * * * * * * * * * * *
    // Methods to Identify Substitution Rows

    protected GenLinSubRecord FindCandidateGenLinRow()
    {
      IXLPMatrix pMat;
      pMat = this.transXNLPprob.IMatrix;
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        //
        // deal with the cases of 0 == 0 rows, specifically originated by fixed disjunctive variables due to 
        // early pinched variable fixing
        if (!invalidCandidateTable.ContainsKey(pEqn.Name) && pEqn.Active != 0 &&
            pEqn.NumNZ == 2 && pEqn.EqnType == (short)XLPEqnType.EqualTo && pEqn.NumNonLinear == 0 && pEqn.Rhs == 0.0)
        {
          // is a candidate equality general lin substitution row - try to select a variable to implement the expression
          IXLPNonZero nz1, nz2;
          nz1 = pMat.RowFrstNonZeroObject(pEqn);   // note - rows not columns
          nz2 = pMat.RowNextNonZeroObject();
          double replCoeff;
          // With equal nonlinear counts a +1 entry is eliminated first, since its replacement
          // coefficient needs no division.
          if (nz1.VariablePtr.NumNonLinear==nz2.VariablePtr.NumNonLinear)
          {
            // both have the same number of nonlinearities - so we check that criteria
            if (nz1.Coefficient == 1.0)   // pick first column with a single (+1) coefficeint as the collector col in the row
            {
              // Row S + a*R = 0 gives S = -a * R.
              return new GenLinSubRecord(pEqn,nz1.VariablePtr,nz2.VariablePtr,-nz2.Coefficient);  
            }
            else if (nz2.Coefficient == 1.0)
            {
              return new GenLinSubRecord(pEqn,nz2.VariablePtr,nz1.VariablePtr,-nz1.Coefficient);
            }
            else if (nz1.Coefficient != 0.0)
            {
              // Row a*S + b*R = 0 gives S = (-b/a) * R; for example 2*S - 4*R = 0 gives S = 2*R.
              replCoeff = -nz2.Coefficient / nz1.Coefficient;
              return new GenLinSubRecord(pEqn,nz1.VariablePtr,nz2.VariablePtr,replCoeff);
            }
            else if (nz2.Coefficient != 0.0)
            {
              replCoeff = -nz1.Coefficient / nz2.Coefficient;
              return new GenLinSubRecord(pEqn,nz2.VariablePtr,nz1.VariablePtr,replCoeff);  
            }
            else
            {
              // Both coefficients are zero; the row is rejected and nothing is returned for it.
              invalidCandidateTable.Add(pEqn.Name,pEqn);
            }
          }
          else // difference in numnonlinears
          {
            // With unequal counts, the variable in fewer nonlinear terms is eliminated so fewer
            // terms need rewriting.
            if (nz1.VariablePtr.NumNonLinear < nz2.VariablePtr.NumNonLinear)
            {
              if (nz1.Coefficient != 0.0)
              {
                replCoeff = -nz2.Coefficient / nz1.Coefficient;
                return new GenLinSubRecord(pEqn,nz1.VariablePtr,nz2.VariablePtr,replCoeff);
              }
              else if (nz2.Coefficient != 0.0)
              {
                replCoeff = -nz1.Coefficient / nz2.Coefficient;
                return new GenLinSubRecord(pEqn,nz2.VariablePtr,nz1.VariablePtr,replCoeff);  
              }
              else
              {
                invalidCandidateTable.Add(pEqn.Name,pEqn);
              }
            }
            else // (nz1.VariablePtr.NumNonLinear > nz2.VariablePtr.NumNonLinear)
            {
              if (nz2.Coefficient != 0.0)
              {
                replCoeff = -nz1.Coefficient / nz2.Coefficient;
                return new GenLinSubRecord(pEqn,nz2.VariablePtr,nz1.VariablePtr,replCoeff);  
              }
              else if (nz1.Coefficient != 0.0)
              {
                replCoeff = -nz2.Coefficient / nz1.Coefficient;
                return new GenLinSubRecord(pEqn,nz1.VariablePtr,nz2.VariablePtr,replCoeff);
              }
              else 
              {
                invalidCandidateTable.Add(pEqn.Name,pEqn);
              }
            }
          }
        }  // end pre-condition  - found row with exactly 2 non-zeros, a linear row, and a 0 equality rhs
      }
      //
      return null;
    }
    //
    #region GenLinSubRecord Construct
    /// <remarks>
    /// Class for a general linear row substitution record
    /// </remarks>
    protected class GenLinSubRecord
    {
      // had elimination row pointer
      public IXLPEquation ElimRow;
      public string ElimRowName;
      // as well as a substitute or substituting variable identifier
      public IXLPVariable SubVar;
      public string SubVarName;
      // bounds for the new replacement variable will also be helpful to store
      public double TightLoBnd;
      public double TightUpBnd;
      //
      // and a replacement variable reference
      public IXLPVariable ReplVar;
      public string ReplVarName;
      public double ReplCoeff;
      //
      public GenLinSubRecord SuccReplacementRec;
      //
      public GenLinSubRecord( IXLPEquation pElimRow, IXLPVariable vSubst, IXLPVariable vRepl, double replCoeff)
      {
        this.ElimRow = pElimRow; this.ElimRowName = pElimRow.Name;
        this.SubVar = vSubst; this.SubVarName = vSubst.Name;
        this.ReplVar = vRepl; this.ReplVarName = vRepl.Name;
        this.ReplCoeff = replCoeff;
        this.TightLoBnd = this.EvalTightLowerBound();
        this.TightUpBnd = this.EvalTightUpperBound();
        //
        this.SuccReplacementRec = null;
      }
      /// <summary>
      /// From repl = sub / ReplCoeff: a positive coefficient maps the substituted lower bound to a
      /// lower bound, a negative one maps the upper bound. Example: coefficient 2, sub in [4, 10]
      /// gives repl &gt;= 2.
      /// </summary>
      protected double EvalTightLowerBound()
      {
        double candidateLoBnd;  // candidate substitute - we want the higher of this value and the var original bound
        //
        double currReplVarLoBnd;
        currReplVarLoBnd = this.ReplVar.BoundLower;
        //
        int coeffSign;  // interval boundary signed status 
        coeffSign = System.Math.Sign(this.ReplCoeff);
        //
        switch(coeffSign)
        {
          case 1: // positive component coefficient in substituted variable value
            //
            candidateLoBnd = 1.0/this.ReplCoeff * this.SubVar.BoundLower;
            //
            candidateLoBnd = GPoolPreprocess.BoundedValue(candidateLoBnd);
            //
            break;
          case -1: // negative component coefficient in substituted variable value
            //
            candidateLoBnd = 1.0/this.ReplCoeff * this.SubVar.BoundUpper;
            //
            candidateLoBnd = GPoolPreprocess.BoundedValue(candidateLoBnd);
            //
            break;
          // A zero coefficient falls back to the substituted variable's own bound, unscaled.
          default:  // this should never be the case -- 0 replacement coefficients on a component subst.
            //
            candidateLoBnd = this.SubVar.BoundLower;
            //
            break;
        }
        //
        // The maximum of the two keeps the bound tighter, never looser, than the replacement's
        // own.
        return System.Math.Max(candidateLoBnd,currReplVarLoBnd);
      }
      /// <summary>
      /// The upper-bound mirror of the method above: coefficient 2 and sub in [4, 10] give repl
      /// &lt;= 5; the minimum keeps the result tight.
      /// </summary>
      protected double EvalTightUpperBound()
      {
        double candidateUpBnd;  // candidate substitute - we want the lower of this value and the var original bound
        //
        double currReplVarUpBnd;
        currReplVarUpBnd = this.ReplVar.BoundUpper;
        //
        int coeffSign;  // interval boundary signed status 
        coeffSign = System.Math.Sign(this.ReplCoeff);
        //
        switch(coeffSign)
        {
          case 1: // positive component coefficient in substituted variable value
            //
            candidateUpBnd = 1.0/this.ReplCoeff * this.SubVar.BoundUpper;
            //
            candidateUpBnd = GPoolPreprocess.BoundedValue(candidateUpBnd);
            //
            break;
          case -1: // negative component coefficient in substituted variable value
            //
            candidateUpBnd = 1.0/this.ReplCoeff * this.SubVar.BoundLower;
            //
            candidateUpBnd = GPoolPreprocess.BoundedValue(candidateUpBnd);
            //
            break;
          default:  // this should never be the case -- 0 replacement coefficients on a component subst.
            //
            candidateUpBnd = this.SubVar.BoundUpper;
            //
            break;
        }
        //
        return System.Math.Min(candidateUpBnd,currReplVarUpBnd);
      }
    }
    #endregion
    //
    // *   *   *   *   *   *   *   *   *   *   *   *   *   *

    //***************************************************************************
    // Local Functions supporting Nonlinear Substitutions
    // ----- --------- ---------- --- ------------- ---------------
    //  IdentifyAndApplyNLSubstitutions()
    // Methods to Identify NL Substitution Rows
    //
    protected void IdentifyAndApplyNLSubstitutions()
    {
      //
      if (this.genControlParams.SummaryLevel > 3)
      {
        this.logStream.WriteLine();
        this.logStream.WriteLine("Identification and Application of Nonlinear Replacements ...");
        this.logStream.WriteLine();
      }
      //
      this.nlSubRecList = new ArrayList();
      this.nlSubVarToSubRecordHash = new Hashtable();
      //
      this.invalidCandidateTable.Clear();
      //
      this.CreateVarIdxToNonlinearityHashTable();
      //
      NLSubRecord subrec;
      //
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      IXLPMatrix iMat;
      iMat = this.transXNLPprob.IMatrix;
      //
      ArrayList colNzs = new ArrayList(20);
      // generic use variables
      IXLPVariable termVar;
      IXLPNonZero nlNonZero;
      //
      while (true)
      {  
        //
        // Find Candidate NL Row ...
        subrec = this.FindCandidateNLTermRow();
        //
        if (subrec == null)
        {
          break; //out
        }
        //
        // localize subrec variable references
        IXLPVariable subVar;
        subVar   = subrec.SubVar;
        IXLPNonLinearity nlReplacement;
        nlReplacement = subrec.ReplNLTerm;
        IXLPEquation eqnElim;
        eqnElim  = subrec.ElimRow;
        // Found valid candidate ... apply the substitution entry to all occurences of the substituted variable (except, of course, in the reducing row)
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine("NLReplacement - Elim Row: " + subrec.ElimRowName + " Eliminating variable: " + subrec.SubVarName
                                 + " Replacing with: " + subrec.ReplTermString);
        }
        //
        // go ahead and alter, now, the matrix rows (linear terms) that use the subst variable
        //
        colNzs.Clear();
        nlNonZero = iMat.ColFrstNonZeroObject(subrec.SubVar);
        while (nlNonZero != null)
        {
          if (nlNonZero.EquationPtr != eqnElim && nlNonZero.Index != 0)
          {
            colNzs.Add(nlNonZero);
          }
          nlNonZero = iMat.ColNextNonZeroObject();
        }
        //
        double newNonlinearityCoeff;
        // go through and do all of the block-bordered affected rows first
        foreach(IXLPNonZero extNonZero in colNzs)
        {
          // Each linear use a*S becomes a new product term with constant a * ReplCoeff in the same
          // row; the linear nonzero itself leaves with the variable.
          if (extNonZero.Coefficient != 0.0)
          {
            newNonlinearityCoeff = extNonZero.Coefficient * subrec.ReplCoeff;
            IXLPNonLinearity nlnClone;
            nlnClone = null;
            //
            switch(nlReplacement.NlrType)
            {
              case (short)XLPNLRType.Product:
                //
                nlnClone = ((IXLPNonLinearityList)this.transXNLPprob.INonLinearModel).CreateNonLinearityObject(nlReplacement.NlrType);
                nlnClone.EquationPtr = extNonZero.EquationPtr;
                // should have single coefficient
                nlnClone.AddNLConstantObject(newNonlinearityCoeff);
                //
                termVar = nlReplacement.FrstVar();
                while (termVar != null)
                {
                  nlnClone.AddVariableObject(termVar);
                  //
                  termVar = nlReplacement.NextVar();
                }
                //
                // the leading NL constant of the replacement is already replaced by the new coefficient above
                IXLPNLConstant nlcstRepl;
                // The leading constant of the replacement is skipped because it was replaced by
                // the new coefficient above; only the trailing constants are copied.
                nlReplacement.FrstNLConst();
                nlcstRepl = nlReplacement.NextNLConst();
                while (nlcstRepl != null)
                {
                  nlnClone.AddNLConstantObject(nlcstRepl.Value);
                  //
                  nlcstRepl = nlReplacement.NextNLConst();
                }
                //
                // should be fully constructed  -- identify the position in the nonlinearity structure behind the cloned NLN object
                mdBuilder.AddNonLinearity(nlnClone);
                if (this.genControlParams.SummaryLevel > 3)
                {
                  this.logStream.WriteLine(" --- replaced " + subrec.SubVarName + " in Row " + extNonZero.EquationPtr.Name + " with NL term: " + nlnClone.TermString);
                }
                break;
              default:
                throw new Exception("Non Product type nonlinearity as a replacement term");
            }
          }
        }
        //
        // replace the nonlinear entries in terms with which the subst variable appears
        //
        ArrayList needToBeSubstituted = (ArrayList)this.nlrVarToNonlinearityList[subVar];
        if (needToBeSubstituted!=null)
        {
          foreach(IXLPNonLinearity nln in needToBeSubstituted)
          {
            if (nln.Activity != 0)
            {
              //
              IXLPNonLinearity nlnClone;
              nlnClone = null;
              //
              switch(nln.NlrType)
              {
                case (short)XLPNLRType.Product:
                  // build new PRD by hand
                  nlnClone = ((IXLPNonLinearityList)this.transXNLPprob.INonLinearModel).CreateNonLinearityObject(nln.NlrType);
                  nlnClone.EquationPtr = nln.EquationPtr;
                  //
                  IXLPNLConstant nlcstOrig;
                  nlcstOrig = nln.FrstNLConst();
                  // should have single coefficient
                  double nlOrigValue;
                  nlOrigValue = nlcstOrig.Value;
                  //
                  termVar = nln.FrstVar();
                  int nOccur = 0;
                  while (termVar != null)
                  {
                    // Inside a product the substituted variable is expanded into both replacement
                    // factors, so S*z becomes x*y*z and raises the term's order.
                    if (termVar.Index == subVar.Index)
                    {
                      // replacing this column
                      nOccur++;
                      //
                      IXLPVariable replVar;
                      //
                      replVar = nlReplacement.FrstVar();
                      while (replVar != null)
                      {
                        nlnClone.AddVariableObject(replVar);
                        //
                        replVar = nlReplacement.NextVar();
                      }
                    }
                    else
                    {
                      nlnClone.AddVariableObject(termVar);
                    }
                    //
                    termVar = nln.NextVar();
                  }
                  nlcstOrig = nln.NextNLConst();
                  //
                  // leaves only the prd coefficient as the new term's nl constant
                  nlOrigValue = System.Math.Pow(subrec.ReplCoeff, nOccur) * nlOrigValue;
                  //
                  nlnClone.AddNLConstantObject(nlOrigValue);
                  //
                  while (nlcstOrig!=null)
                  {
                    //  constants in this nln are the exponents ... do not change
                    nlnClone.AddNLConstantObject(nlcstOrig.Value);
                    //
                    nlcstOrig = nln.NextNLConst();
                  }
                  //
                  // should be fully constructed  -- identify the position in the nonlinearity structure behind the cloned NLN object
                  mdBuilder.AddNonLinearity(nlnClone);
                  if (this.genControlParams.SummaryLevel > 3)
                  {
                    this.logStream.WriteLine(" --! higher order NL - replaced " + subVar.Name + " in Row " + nln.EquationPtr.Name 
                                             + " with NL term: " 
                                             + subrec.ReplTermString + " new term = " + nlnClone.TermString);
                  }
                  //
                  // Now, place clone in the Unique Var to NLN-Object Hash Table
                  IXLPVariable cloneVar;
                  cloneVar = nlnClone.FrstUniqueVar();
                  while (cloneVar != null)
                  {
                    // looking in Hashtable for cloneVar ...
                    ArrayList nlnArrList = (ArrayList)nlrVarToNonlinearityList[cloneVar];
                    //
                    // add clone to it (should already be there)
                    nlnArrList.Add(nlnClone);
                    // remove orig from it
                    nlnArrList.Remove(nln);
                    //
                    cloneVar = nlnClone.NextUniqueVar();
                    //
                  }
                  break;
                  //
                default:
                  throw new Exception("Non Product type nonlinearity with a substitution variable");
              }
              // now deactivate the source nonlinearity
              nln.Activity = 0;
            }
          }
          //
          foreach(IXLPNonLinearity nln in needToBeSubstituted)
          {
            this.transXNLPprob.INonLinearModel.TrashNonLinearity(nln);
          }
          this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
          // remove from nonlinearity hash table
          this.nlrVarToNonlinearityList.Remove(subrec.SubVar);
        }
        //
        // remove variable from matrix AND the actual row (kill them both)
        //
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" ... NLReplacement - Removing variable: " + subVar.Name);
        }
        this.transXNLPprob.RemoveVariable(subVar);
        eqnElim.Active = 0;
        //
      }
      //
      // now, check each variable to look for needed variable trashing
      ArrayList varArrayList = new ArrayList();
      ArrayList eqnArrayList = new ArrayList();
      foreach (IXLPVariable pVar in this.transXNLPprob.IVariableCollection)
      {
        if (pVar.Active == 0)
        {
          varArrayList.Add(pVar);
        }
        if (pVar.NumNZ == 0)
        {
          varArrayList.Add(pVar);
        }
      }
      // now, check each equation to look for needed row trashing
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.Active == 0)
        {
          eqnArrayList.Add(pEqn);
        }
        if (pEqn.NumNZ == 0)
        {
          eqnArrayList.Add(pEqn);
        }
      }
      //
      // now, check each nlnearity for needed trashing
      foreach (IXLPNonLinearity pNln in this.transXNLPprob.INonLinearityCollection)
      {
        if (pNln.Activity == 0)
        {
          transXNLPprob.INonLinearModel.TrashNonLinearity(pNln);
        }
      }
      this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
      foreach (IXLPEquation pEqn in eqnArrayList)
      {
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" ... NLReplacement - Removing equation: " + pEqn.Name);
        }
        this.transXNLPprob.RemoveEquation(pEqn);
      }
      foreach (IXLPVariable pVar in varArrayList)
      {
        this.transXNLPprob.RemoveVariable(pVar);
      }
      // 
      this.transXNLPprob.ProcessFullCollection();

    }
    //
    // routine to locate 0 == 0 equality rows with a single linear entry and a single bilinear term
    // -------- -- ------ ------ -------- ---- ---- - ------ ------ ----- --- - ------ --------- ----
    protected NLSubRecord FindCandidateNLTermRow()
    {
      IXLPMatrix pMat;
      pMat = this.transXNLPprob.IMatrix;
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.Active == 0) continue;
        if (invalidCandidateTable.ContainsKey(pEqn.Name)) continue;
        // A cheap screen on counts runs before the row's nonlinearities are looked up.
        if (pEqn.NumNonLinear != 1 || pEqn.EqnType != (short)XLPEqnType.EqualTo || pEqn.Rhs != 0.0 || pEqn.NumNZ != 3) continue;
        //
        IXLPNonLinearity nln;
        nln = this.transXNLPprob.INonLinearModel.RowFrstNonLinearityObject(pEqn);
        if (nln == null)
        {
          throw new Exception("No nonlinearities found for a row marked with a single nonlinearity");
        }
        if (nln.NlrType != (short)XLPNLRType.Product || nln.NumberOfVariableTerms() != 2)
        {
          invalidCandidateTable.Add(pEqn.Name,pEqn);
          continue;
        }
        //
        IXLPNonZero[] rowNzs = new IXLPNonZero[3];
        rowNzs[0] = pMat.RowFrstNonZeroObject(pEqn);   // note - rows not columns
        rowNzs[1] = pMat.RowNextNonZeroObject();
        rowNzs[2] = pMat.RowNextNonZeroObject();
        //
        // the substituted variable is the only entry with a linear coefficient
        IXLPNonZero subNz = null;
        bool disqualified = false;
        for (int nzIdx = 0; nzIdx < 3; nzIdx++)
        {
          IXLPNonZero rowNz = rowNzs[nzIdx];
          // Zero-coefficient entries are product-only participants; exactly one nonzero
          // coefficient, not itself nonlinear, is allowed.
          if (rowNz.Coefficient == 0.0) continue;
          if (rowNz.NumNonLinear != 0 || subNz != null)
          {
            disqualified = true;
            break;
          }
          subNz = rowNz;
        }
        if (disqualified || subNz == null)
        {
          invalidCandidateTable.Add(pEqn.Name,pEqn);
          continue;
        }
        //
        // the two remaining variables make up the bilinear term
        IXLPVariable prodVar1, prodVar2;
        if (subNz.Index == rowNzs[0].Index)
        {
          prodVar1 = rowNzs[1].VariablePtr;
          prodVar2 = rowNzs[2].VariablePtr;
        }
        else if (subNz.Index == rowNzs[1].Index)
        {
          prodVar1 = rowNzs[0].VariablePtr;
          prodVar2 = rowNzs[2].VariablePtr;
        }
        else
        {
          prodVar1 = rowNzs[0].VariablePtr;
          prodVar2 = rowNzs[1].VariablePtr;
        }
        //
        // bounds on the product term from its four corner values
        double potBound;
        double loBound;
        double upBound;
        // Corner products give the product range; BoundedValue is applied to each corner before
        // the min and max.
        potBound = GPoolPreprocess.BoundedValue(prodVar1.BoundLower * prodVar2.BoundLower);
        loBound = potBound;
        upBound = potBound;
        potBound = GPoolPreprocess.BoundedValue(prodVar1.BoundLower * prodVar2.BoundUpper);
        loBound = System.Math.Min(loBound,potBound);
        upBound = System.Math.Max(upBound,potBound);
        potBound = GPoolPreprocess.BoundedValue(prodVar1.BoundUpper * prodVar2.BoundUpper);
        loBound = System.Math.Min(loBound,potBound);
        upBound = System.Math.Max(upBound,potBound);
        potBound = GPoolPreprocess.BoundedValue(prodVar1.BoundUpper * prodVar2.BoundLower);
        loBound = System.Math.Min(loBound,potBound);
        upBound = System.Math.Max(upBound,potBound);
        //
        IXLPNLConstant nlConst;
        nlConst = nln.FrstNLConst();
        double replCoeff;
        // Example: row 2*S + 4*x*y = 0 gives S = -2 * x*y.
        replCoeff = -nlConst.Value / subNz.Coefficient;
        // A negative replCoeff flips the sign of the range, so its two ends are swapped back.
        potBound = loBound * replCoeff;
        loBound = System.Math.Min(potBound, upBound * replCoeff);
        upBound = System.Math.Max(potBound, upBound * replCoeff);
        //
        double subVarLo;
        double subVarUp;
        subVarLo = subNz.VariablePtr.BoundLower;
        subVarUp = subNz.VariablePtr.BoundUpper;
        double bndTolerance = 1.05;
        // Bounds are widened by 5% before comparing; for negative bounds this tightens instead.
        if (subVarLo * bndTolerance <= loBound && subVarUp * bndTolerance >= upBound)
        {
          // The row's product constant is overwritten with replCoeff before the record is created,
          // so the row's own term no longer carries its original coefficient.
          nlConst.Value = replCoeff;
          NLSubRecord nlsrec;
          nlsrec = new NLSubRecord(pEqn,subNz.VariablePtr,nln,replCoeff);
          this.nlSubRecList.Add(nlsrec);
          this.nlSubVarToSubRecordHash.Add(nlsrec.SubVar,nlsrec);
          this.masterSubTable.Add(nlsrec.SubVar,nlsrec);
          return nlsrec;
        }
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" +++ FindCandidateNLTermRow - discarding Single Bilinear Term row as substitution candidate due to bounds: " +
            pEqn.Name + " LO(" + loBound + "," + subVarLo + ") - UP(" + upBound + "," + subVarUp + ")");
        }
        invalidCandidateTable.Add(pEqn.Name,pEqn);
      }
      //
      return null;
    }
    //
    #region NLSubRecord Construct
    /// <remarks>
    /// Class for a nonlinear substitution record
    /// </remarks>
    protected class NLSubRecord
    {
      public IXLPEquation ElimRow;
      public string ElimRowName;
      public IXLPVariable SubVar;
      public string SubVarName;
      public IXLPNonLinearity ReplNLTerm;
      public string ReplTermString;
      public double ReplCoeff;
      //
      public NLSubRecord( IXLPEquation pElimRow, IXLPVariable vSubst,  IXLPNonLinearity nlRepl, double replCoeff)
      {
        this.ElimRow = pElimRow; this.ElimRowName = pElimRow.Name;
        this.SubVar = vSubst; this.SubVarName = vSubst.Name;
        this.ReplNLTerm = nlRepl; this.ReplTermString = nlRepl.TermString;
        this.ReplCoeff = replCoeff;
      }
    }
    #endregion
    //

    //***************************************************************************

    //***************************************************************************
    // Local Functions supporting the elimination of singleton rows
    //     e.g. initial condictions, nonanticipativity constraints, disjunction candidates
    // ----- --------- ---------- --- --- --------- ------------- --- ------------

    // *   *   *   *   *   *   *   *   *   *   *   *   *   *
    //
    #region SingletonRowElimRec Construct
    /// <remarks>
    /// Singelton Row Record
    /// </remarks>
    protected class SingletonRowElimRec
    {
      public IXLPEquation singletonRow;
      public IXLPVariable singletonVar;
      public double resolvedValue;
      public short eqnType;
      //
      public SingletonRowElimRec( IXLPEquation singRow, IXLPVariable singVar )
      {
        this.singletonRow = singRow;
        this.singletonVar = singVar;
      }
    }
    #endregion
    //
    //
    protected void IdentifyAndApplySingletonRowEliminations()
    {
      IXLPMatrix iMat;
      iMat = this.transXNLPprob.IMatrix;
      //
      this.singletonRowElimRecList = new ArrayList();
      //
      IXLPVariable srVar;
      double coefficient;
      ArrayList discardRowList = new ArrayList();
      //
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.NumNZ == 1 && pEqn.NumNonLinear == 0)
        {
          IXLPNonZero nzEntry;
          nzEntry = iMat.RowFrstNonZeroObject(pEqn);
          srVar = nzEntry.VariablePtr;
          coefficient = nzEntry.Coefficient;
          // Problem case if coefficent = 0.0 ... precluded below
          if (coefficient != 0)
          {
            if(pEqn.Range == 0)
            {
              switch (pEqn.EqnType)
              {
                case (short)XLPEqnType.EqualTo:                 // fix var
                case (short)XLPEqnType.GreaterThanOrEqualTo:    // lower bound val
                case (short)XLPEqnType.LessThanOrEqualTo:       // upper bound val
                  //
                  break;
                default:
                  continue;
              }
              SingletonRowElimRec srERec = new SingletonRowElimRec(pEqn,srVar);
              this.singletonRowElimRecList.Add(srERec);
              srERec.eqnType = pEqn.EqnType;
              // Example: row -2*x >= 6 gives x <= -3, so the type flips from 4 to 3 for a negative
              // coefficient.
              srERec.resolvedValue = (pEqn.Rhs / coefficient);
              discardRowList.Add(pEqn);
              if (System.Math.Sign(coefficient) == -1)
              {
                if (srERec.eqnType == (short)XLPEqnType.GreaterThanOrEqualTo)
                {
                  srERec.eqnType = (short)XLPEqnType.LessThanOrEqualTo;
                }
                else if (srERec.eqnType == (short)XLPEqnType.LessThanOrEqualTo)
                {
                  srERec.eqnType = (short)XLPEqnType.GreaterThanOrEqualTo;
                }
              }
            }
            else
            {
              // not fixing, but tighening bounds
              switch (pEqn.EqnType)
              {
                case (short)XLPEqnType.GreaterThanOrEqualTo:
                case (short)XLPEqnType.LessThanOrEqualTo:
                  discardRowList.Add(pEqn);
                  // A ranged row gives two bounds; with a negative coefficient RhsLo/coeff becomes
                  // the upper bound and RhsUp/coeff the lower.
                  if (System.Math.Sign(coefficient)>0)
                  {
                    SingletonRowElimRec srERec = new SingletonRowElimRec(pEqn,srVar);
                    this.singletonRowElimRecList.Add(srERec);
                    srERec.eqnType = (short)XLPEqnType.GreaterThanOrEqualTo;
                    srERec.resolvedValue = (pEqn.RhsLo / coefficient);
                    srERec = new SingletonRowElimRec(pEqn,srVar);
                    this.singletonRowElimRecList.Add(srERec);
                    srERec.eqnType = (short)XLPEqnType.LessThanOrEqualTo;
                    srERec.resolvedValue = (pEqn.RhsUp / coefficient);
                  }
                  else
                  {
                    SingletonRowElimRec srERec = new SingletonRowElimRec(pEqn,srVar);
                    this.singletonRowElimRecList.Add(srERec);
                    srERec.eqnType = (short)XLPEqnType.LessThanOrEqualTo;
                    srERec.resolvedValue = (pEqn.RhsLo / coefficient);
                    srERec = new SingletonRowElimRec(pEqn,srVar);
                    this.singletonRowElimRecList.Add(srERec);
                    srERec.eqnType = (short)XLPEqnType.GreaterThanOrEqualTo;
                    srERec.resolvedValue = (pEqn.RhsUp / coefficient);
                  }
                  break;
                default:
                  continue;
              }
            }
          }
        }
      }
      //
      // now run all of the bound tightening in the elimination records
      //     - when LO = UP the variable is fixed directly
      foreach (SingletonRowElimRec srERec in this.singletonRowElimRecList)
      {
        switch (srERec.eqnType)
        {
          case (short)XLPEqnType.EqualTo:
            srERec.singletonVar.BoundLower = srERec.resolvedValue;
            srERec.singletonVar.BoundUpper = srERec.resolvedValue;
            break;
          case (short)XLPEqnType.GreaterThanOrEqualTo:
            srERec.singletonVar.BoundLower = System.Math.Max(srERec.singletonVar.BoundLower,srERec.resolvedValue);
            break;
          case (short)XLPEqnType.LessThanOrEqualTo:
            srERec.singletonVar.BoundUpper = System.Math.Min(srERec.singletonVar.BoundUpper,srERec.resolvedValue);
            break;
          default:
            break;
        }
        // test to see if the variable is fixable 
        if (srERec.singletonVar.BoundLower == srERec.singletonVar.BoundUpper)
        {
          srERec.singletonVar.Status = (int)eXmpsVariableStatus.Fixed;
          srERec.singletonVar.Value = srERec.singletonVar.BoundLower;
        }
      }
      foreach (IXLPEquation pEqn in discardRowList)
      {
        if (this.genControlParams.SummaryLevel > 3)
        {
          this.logStream.WriteLine(" ... Singleton Row Elimination - Removing equation: " + pEqn.Name);
        }
        // Every row that produced records is removed, including ranged rows whose bounds only
        // narrowed the variable.
        this.transXNLPprob.RemoveEquation(pEqn);
      }
      //
      this.transXNLPprob.ProcessFullCollection();
      //
    }
    //
    //
    protected void DumpSingletonRowEliminationTables()
    {
      if (this.LogStream==null) return;
      if (this.genControlParams.SummaryLevel <= 3) return;
      //
      this.LogStream.WriteLine();
      this.LogStream.WriteLine("**** Dump of Singleton Row Elimination Tables ****");
      this.LogStream.WriteLine();
      //        
      foreach (SingletonRowElimRec srER in this.singletonRowElimRecList)
      {
        this.LogStream.WriteLine();
        this.LogStream.Write("Singleton Row: " + srER.singletonRow.Name + " Variable: " + srER.singletonVar.Name + " ... ");
        switch (srER.eqnType)
        {
          case (short)XLPEqnType.EqualTo:
            this.LogStream.WriteLine("Fixed at value = " + srER.resolvedValue );
            break;
          case (short)XLPEqnType.GreaterThanOrEqualTo:
            this.LogStream.WriteLine("Possible tighter lower bound at value = " + srER.resolvedValue );
            break;
          case (short)XLPEqnType.LessThanOrEqualTo:
            this.LogStream.WriteLine("Possible tighter upper bound at value = " + srER.resolvedValue );
            break;
        }
      }
      //
      this.LogStream.WriteLine();
    }
    //
    //
    protected void IdentifyAndApplyFixedVarEliminations()
    {
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      IXLPMatrix iMat;
      iMat = this.transXNLPprob.IMatrix;
      //
      if (this.genControlParams.SummaryLevel > 3)
      {
        LogStream.WriteLine();
        LogStream.WriteLine("Fixed Variable Elimination Summary ...");
        LogStream.WriteLine();
      }
      //
      fixedVarElimList = new ArrayList();
      //
      IXLPNonZero nzEntry;
      double rhsShift;
      double nlChangeCoeff;
      //
      ArrayList discardVarList = new ArrayList();
      ArrayList nonLinTermsReduced = new ArrayList();
      foreach (IXLPVariable fVar in this.transXNLPprob.IVariableCollection)
      {
        //
        if (fVar.Status != (int)eXmpsVariableStatus.Fixed)
        {
          // Catches variables whose bounds were collapsed by earlier passes without being marked
          // fixed.
          if (fVar.BoundLower != fVar.BoundUpper) continue;  // check for stragglers that ought to be fixed -- singleton and LIN2 prep eliminations here ...
          fVar.Status = (int)eXmpsVariableStatus.Fixed;
          fVar.Value = fVar.BoundLower;
        }
        //
        // Found valid candidate ... apply the fixing entry to all occurences of the fixed variable (removing it, of course)
        // >> nonlinearity terms that result in a single linear term are replaced with linear terms in the resulting rows
        if (this.genControlParams.SummaryLevel > 3)
        {
          LogStream.WriteLine();
          LogStream.WriteLine("Eliminating Fixed Variable: " + fVar.Name + " value = " + fVar.Value );
        }
        //
        nzEntry = iMat.ColFrstNonZeroObject(fVar);
        while (nzEntry!=null)
        {
          // have found another reference to the fixed value
          if (nzEntry.NumNonLinear==0)
          {
            // A linear entry a*x with x = v becomes the constant a*v moved to the right side.
            rhsShift =  nzEntry.Coefficient * fVar.Value;
            nzEntry.EquationPtr.Rhs -= rhsShift;
          }
          else
          {
            rhsShift = 0.0;
            // This row's linear part, if any, is carried in rhsShift so it and any fully fixed
            // product are subtracted together below.
            if (nzEntry.Coefficient != 0.0 )
            {
              rhsShift = nzEntry.Coefficient * fVar.Value;
            }
            nonLinTermsReduced.Clear();
            IXLPNonLinearity nln;
            //
            nln = transXNLPprob.INonLinearModel.RowFrstNonLinearityObject(nzEntry.EquationPtr);
            while (nln!=null)
            {
              if (nln.NlrType!=(short)XLPNLRType.Product)
              {
                throw new Exception("Non-Product Nonlinearity Involving Fixed Variable");
              }
              // product terms should have one constant with them - the coefficient of the linear term with which
              // they originated (or the coefficient post substitution replacement of varaibles)
              int nFixedOccur;
              nFixedOccur = 0;
              int nTotalOccur;
              nTotalOccur = 0;
              IXLPVariable freeVar = null;
              IXLPVariable varInNl = nln.FrstVar();
              while (varInNl!=null)
              {
                nTotalOccur++;
                if (varInNl.Index==fVar.Index)
                {
                  nFixedOccur++;
                }
                else
                {
                  freeVar = varInNl;
                }
                varInNl = nln.NextVar();
              }
              if (nFixedOccur==0)
              {
                nln = transXNLPprob.INonLinearModel.RowNextNonLinearityObject();
                continue;
              }
              //
              if (this.genControlParams.SummaryLevel > 3)
              {
                this.LogStream.WriteLine("Nonlinearity with Fixed Variable ... before ...");
                nln.Display(LogStream);
              }
              // Some free variables remain: the fixed factors fold into the coefficient. Example:
              // 3*x*y with x fixed at 2 becomes the linear entry 6*y.
              if (nTotalOccur>nFixedOccur)
              {
                // there is no residual (or constant) nonlinear component to add to the linear coefficient for original Var
                if (nFixedOccur==1)
                {
                  nlChangeCoeff = nln.FrstNLConst().Value * fVar.Value;
                } 
                else
                {
                  // Repeated occurrences use the power: 3*x*x*y with x = 2 gives coefficient 12.
                  nlChangeCoeff = nln.FrstNLConst().Value * System.Math.Pow(fVar.Value,nFixedOccur);
                } 
                //
                // the logic here assumes the constant occurs once at the front of the product
                //
                if (nTotalOccur-nFixedOccur==1)
                {
                    if (this.genControlParams.SummaryLevel > 3)
                    {
                      this.LogStream.WriteLine("  term reduces to linear entry with var: " + freeVar.Name);
                      this.LogStream.WriteLine();
                    }
                    // just add a new nonzero entry
                    mdBuilder.MakeAddLinearNonZeroNew(nzEntry.EquationPtr,freeVar,nlChangeCoeff);
                    mdBuilder.TrashNonLinearity(nln);
                }
                else
                {
                    // must be at least two variables left in the term
                    // make a new product term, but of lower order
                    IXLPNonLinearity nlnClone;
                    // Lower-order clones are held and added after the walk so the row's
                    // nonlinearity iterator is not disturbed.
                    nlnClone = mdBuilder.MakeNonLinearityFast((short)XLPNLRType.Product,nln.EquationPtr,nlChangeCoeff);
                    varInNl = nln.FrstVar();
                    while (varInNl != null)
                    {
                      if (varInNl.Index!=fVar.Index)        // not copying over this variable
                      {
                        nlnClone.AddVariableObject(varInNl);
                      }
                      varInNl = nln.NextVar();
                    }
                    nonLinTermsReduced.Add(nlnClone);
                    if (this.genControlParams.SummaryLevel > 3)
                    {
                      this.LogStream.WriteLine("  nonlinearity reduced to ...");
                      nlnClone.Display(LogStream);
                    }
                    // kill the original NLN
                    mdBuilder.TrashNonLinearity(nln);        //  trashing the orig nln that we reused variables from
                  }
                } 
              else
              {
                // Every factor is fixed: the term becomes a constant and joins the right-hand side
                // shift.
                rhsShift += nln.FrstNLConst().Value * System.Math.Pow(fVar.Value,nFixedOccur);
                mdBuilder.TrashNonLinearity(nln);        //  trashing the orig nln
              }
              //
              nln = transXNLPprob.INonLinearModel.RowNextNonLinearityObject();
            }
            if (nonLinTermsReduced.Count>0)
            {
              foreach(IXLPNonLinearity nlnReducedTerm in nonLinTermsReduced)
              {
                mdBuilder.AddNonLinearity(nlnReducedTerm);
              }
            }
            // ... and rectify the nlr terms right hand side
            if (rhsShift != 0.0)
            {
              nzEntry.EquationPtr.Rhs -= rhsShift;
            }
          }
          nzEntry = iMat.ColNextNonZeroObject();
        }
        //
        // ... now, we can kill the reference to the fixed variable ...
        mdBuilder.EmptyNonLinearityTrash();
        discardVarList.Add(fVar);  // ...only after we remove all nonlinearities that reference it ...
      }
      mdBuilder.EmptyNonLinearityTrash();
      foreach (IXLPVariable fVar in discardVarList)
      {
        this.transXNLPprob.RemoveVariable(fVar);
      }
      //
      this.transXNLPprob.ProcessFullCollection();
      //
    }
    //
    protected void DumpFixedVarEliminations()
    {
    }
    //

    //***************************************************************************

    //***************************************************************************
    // Supporting methods for resolution of Multi-Term Bilinear Rows
    // ------------ ------- --- ---------- --- ----------- --- ----
    //
    //  ... Multi-Term Bilinear Row Decomposition
    // Method to identify Multi-Term Bilinear Rows
    //
    protected void DecomposeMultiBilinearTermRows()
    {
      //
      if (this.genControlParams.SummaryLevel > 3)
      {
        logStream.WriteLine();
        logStream.WriteLine("Identification and Decomposition of Multi-Bilinear Term Rows ...");
        logStream.WriteLine();
      }
      //
      this.origMultiBlrRowRecList = new ArrayList(); // Transformer point of removal record keeping for MBT rows

      if (uniqueBilinearityTable==null)
      {
        uniqueBilinearityTable = new Hashtable();
      }
      if (ublToSubVarTable==null)
      {
        ublToSubVarTable = new Hashtable();
      }
      //
      this.invalidCandidateTable.Clear();
      //
      MBTRowSubRecord mbtSubRec;
      //
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      mbtSubRec = this.FindCandidateMultiBilinearTermRow();
      while(mbtSubRec!=null)
      {  
        //
        // Found valid candidate
        //
        Bilinearity blinear;
        int ctr;
        //
        foreach (IXLPNonLinearity nln in mbtSubRec.BLTList)
        {
          UniqueBilinearity ubl;
          // Identical products share one unique entry, so x*q in many rows yields a single new
          // variable.
          blinear = new Bilinearity(nln);
          ubl = (UniqueBilinearity)uniqueBilinearityTable[blinear];
          if (ubl == null)
          {
            ubl = new UniqueBilinearity(blinear);
            uniqueBilinearityTable.Add(ubl,ubl);
            // generate new variable - it will not have any matrix entries in
            // our implementation
            IXLPVariable blsVar;
            // The new variable has no matrix entries yet; they are added to the row below and in
            // its defining row.
            blsVar = mdBuilder.MakeAddReturnVariableNew("_BLS_" + ubl.XVarName + "_" + ubl.QVarName);
            genControlParams.NumAddedTransformationVar++;
            // set the variable bounds for the new variable
            this.SetBLSBounds(blsVar,ubl);
            ublToSubVarTable.Add(ubl,blsVar);
          }
          else
          {
            ubl.AddInstance(blinear);
          }
          //  ... insert row reference into the MBT row record
          mbtSubRec.UniqueBlrList.Add(ubl);
          mbtSubRec.BilinearityList.Add(blinear);
        }
        ctr = -1;
        foreach (UniqueBilinearity ubl in mbtSubRec.UniqueBlrList)
        {
          ctr++;
          // make changes to the mbt row with new variable
          // The positions of UniqueBlrList, BLTList and TermCoefList correspond, so the counter
          // pairs each new variable with its term's coefficient.
          mdBuilder.MakeAddLinearNonZeroNew(mbtSubRec.OrigMBTRow,(IXLPVariable)ublToSubVarTable[ubl], (double)mbtSubRec.TermCoefList[ctr]);
          // deactive the blinear being removed
          this.transXNLPprob.INonLinearModel.TrashNonLinearity((IXLPNonLinearity)mbtSubRec.BLTList[ctr]);
        }
        this.origMultiBlrRowRecList.Add(mbtSubRec);
        //
        // cycle until no more bilinear replace-able rows are found
        mbtSubRec = this.FindCandidateMultiBilinearTermRow();
        //
      }
      //
      // now update the new constraints to know about each new varibale
      foreach (UniqueBilinearity ubl in ublToSubVarTable.Keys)
      {
        // only do it for the new unique bilinearities

        if (ubl.Status == 0)  // add new linking constraint
        {
          IXLPVariable blVar;
          blVar = (IXLPVariable)this.ublToSubVarTable[ubl];
          IXLPEquation newRow;
          newRow = mdBuilder.MakeAddReturnEquationNew("E"+blVar.Name);
          genControlParams.NumAddedTransformationEqn++;
          newRow.EqnType = (short)XLPEqnType.EqualTo;
          mdBuilder.MakeAddLinearNonZeroNew(newRow,blVar,1.0);
          IXLPNonLinearity nlnEntry; 
          nlnEntry = ((IXLPNonLinearityList)transXNLPprob.INonLinearModel).CreateNonLinearityObject((short)XLPNLRType.Product);
          nlnEntry.EquationPtr = newRow;
          // Defining row: blsVar - x*q = 0.
          nlnEntry.AddNLConstantObject(-1.0);
          //
          nlnEntry.AddVariableObject(ubl.XVar);
          nlnEntry.AddVariableObject(ubl.QVar);
          mdBuilder.AddNonLinearity(nlnEntry);
        }
      }

      // make a final pass turning all rows back to active constraints
      //
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        // Clears the -1 marker from processed rows; every row, including ones deactivated earlier,
        // is set back to active.
        pEqn.Active = 1;
      }
      this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
      this.transXNLPprob.ProcessFullCollection();
      //
    }
    //
    // routine to locate rows candidate for multi-bilinear decomposition
    // -------- -------------- --- ---------- --- ------------- -------------
    protected MBTRowSubRecord FindCandidateMultiBilinearTermRow()
    {
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        // -1 marks a row already taken this pass, so the repeated search moves on to the next row.
        if (pEqn.Active==-1) continue;    // already processed by this method
        if (invalidCandidateTable.ContainsKey(pEqn.Name)) continue;
        // Only rows with at least two nonlinear terms qualify, and every term must be a product of
        // two distinct variables.
        if (pEqn.NumNonLinear<=1) continue;                              // don't process single bilinear terms here ...
        // validate its structure
        IXLPNonLinearity nln;
        bool validityFail = false;
        nln = transXNLPprob.INonLinearModel.RowFrstNonLinearityObject(pEqn);
        while (nln!=null)
        {
          if (nln.NlrType!=(short)XLPNLRType.Product || nln.NumberOfUniqueVariableEntries()!=2 || nln.NumberOfVariableTerms()!=2)
          {
            // disqualify candidate  row
            validityFail = true;
            break;
          }
          nln = transXNLPprob.INonLinearModel.RowNextNonLinearityObject(); 
        }
        // 
        if (validityFail)
        {
          invalidCandidateTable.Add(pEqn.Name,pEqn);
          continue;
        }
        // we have a row that does not contain Trlinearties ... all product terms with 2 variables ...
        // predeactivate it, so we can find the next row to process
        MBTRowSubRecord mbtSubRec = new MBTRowSubRecord(pEqn);
        pEqn.Active = -1;
        nln = transXNLPprob.INonLinearModel.RowFrstNonLinearityObject(pEqn);
        while (nln!=null)
        {
          mbtSubRec.BLTList.Add(nln);
          mbtSubRec.TermCoefList.Add(nln.FrstNLConst().Value); // should have only one for this type of nonlinearity
          nln = transXNLPprob.INonLinearModel.RowNextNonLinearityObject(); 
        }
        //
        return mbtSubRec;
        //
      }
      // none found
      return null;  // we are done with this technique
    }
    //
    #region MBTRowSubRecord Construct
    /// <remarks>
    /// Class for storing and manipulating a multi-bilinear row substitution record.
    /// </remarks>
    protected class MBTRowSubRecord
    {
      public IXLPEquation OrigMBTRow;
      public ArrayList BLTList;
      public ArrayList BilinearityList;
      public ArrayList UniqueBlrList;
      public ArrayList TermCoefList;
      //
      public MBTRowSubRecord(IXLPEquation pMBTRow)
      {
        OrigMBTRow = pMBTRow;
        this.BLTList = new ArrayList() ;
        this.TermCoefList = new ArrayList();
        this.BilinearityList = new ArrayList();
        this.UniqueBlrList = new ArrayList();
      }
    }
    #endregion
    //

    // *   *   *   *   *   *   *   *   *   *   *   *   *   *

    //***************************************************************************
    // Supporting methods for resolution of Trilinear Rows
    // ------------ ------- --- ---------- --- -----------
    //
    //  ... Trilinear break-up into lower level bilinears / simple binlinear subsitutions 
    // Method to identify Trilinear Rows
    //
    protected void BreakOutTrilinearTerms()
    {
      //
      if (this.genControlParams.SummaryLevel > 3)
      {
        logStream.WriteLine();
        logStream.WriteLine("Identification and Decomposition of Trilinear Term Rows ...");
        logStream.WriteLine();
      }
      //
      this.origTrlnrRowRecList = new ArrayList(); // Transformer point of removal record keeping
      //
      this.breakOutTrlnrNlrtyList = new ArrayList();

      if (uniqueBilinearityTable==null)
      {
        uniqueBilinearityTable = new Hashtable();
      }
      if (ublToSubVarTable==null)
      {
        ublToSubVarTable = new Hashtable();
      }
      // The trilinear tables are recreated on every call; the bilinear tables are kept if already
      // present.
      this.utlToSubVarTable = new Hashtable();  // for now always start from scratch as we know that these rows have no bilinearities in them
      this.uniqueTrilinearityTable = new Hashtable();
      //
      this.invalidCandidateTable.Clear();
      //
      TrilinearityRowSubRecord trlnrSubRec;
      //
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      trlnrSubRec = this.FindCandidateTrilinearTermRow();
      while(trlnrSubRec!=null)
      {  
        //
        // Found valid candidate
        //
        UniqueTrilinearity utlr;
        int ctr;
        //
        foreach (IXLPNonLinearity nln in trlnrSubRec.TLTList)
        {
          Trilinearity tlinear;
          tlinear = new Trilinearity(nln);
          utlr = (UniqueTrilinearity)this.uniqueTrilinearityTable[tlinear];
          if (utlr == null)
          {
            utlr = new UniqueTrilinearity(tlinear);
            uniqueTrilinearityTable.Add(utlr,utlr);
            // generate new variable ...
            IXLPVariable tlsVar;
            // Name format _TLS_x_qfree_qpos ties the variable to the three factors of the product.
            tlsVar = mdBuilder.MakeAddReturnVariableNew("_TLS_" + utlr.XVarName + "_" + utlr.QFreeVarName + "_" + utlr.QPosVarName);
            genControlParams.NumAddedTransformationVar++;
            // set the variable bounds for the new variable
            this.SetTLSBounds(tlsVar,utlr);
            this.utlToSubVarTable.Add(utlr,tlsVar);
          }
          else
          {
            utlr.AddInstance(tlinear);
          }
          //  ... insert row reference into the trilinear row record
          trlnrSubRec.UniqueTlrList.Add(utlr);
          trlnrSubRec.TrilinearityList.Add(tlinear);
        }
        ctr = -1;
        foreach (UniqueTrilinearity utlrEntry in trlnrSubRec.UniqueTlrList)
        {
          ctr++;
          // make changes to the trilinear row with new variable
          mdBuilder.MakeAddLinearNonZeroNew(trlnrSubRec.OrigTrlRow,(IXLPVariable)this.utlToSubVarTable[utlrEntry], (double)trlnrSubRec.TermCoefList[ctr]);
          // deactive the trilinear being removed
          this.transXNLPprob.INonLinearModel.TrashNonLinearity((IXLPNonLinearity)trlnrSubRec.TLTList[ctr]);
        }
        this.origTrlnrRowRecList.Add(trlnrSubRec);
        //
        // cycle until no more trlnr replace-able rows are found
        trlnrSubRec = this.FindCandidateTrilinearTermRow();
        //
      }
      //
      // now update the new constraints to know about each new varibale
      foreach (UniqueTrilinearity utl in this.utlToSubVarTable.Keys)
      {
        IXLPVariable utlVar;
        utlVar = (IXLPVariable)this.utlToSubVarTable[utl];
        IXLPEquation newRow;
        newRow = mdBuilder.MakeAddReturnEquationNew("E" + utlVar.Name);
        genControlParams.NumAddedTransformationEqn++;
        newRow.EqnType = (short)XLPEqnType.EqualTo;
        // x = tsl * tlr
        mdBuilder.MakeAddLinearNonZeroNew(newRow,utlVar,1.0);
        IXLPNonLinearity nlnEntry; 
        nlnEntry = ((IXLPNonLinearityList)transXNLPprob.INonLinearModel).CreateNonLinearityObject((short)XLPNLRType.Product);
        nlnEntry.EquationPtr = newRow;
        nlnEntry.AddNLConstantObject(-1.0);
        //
        nlnEntry.AddVariableObject(utl.XVar);
        nlnEntry.AddVariableObject(utl.QFreeVar);
        nlnEntry.AddVariableObject(utl.QPosVar);
        mdBuilder.AddNonLinearity(nlnEntry);
        //
        this.breakOutTrlnrNlrtyList.Add(nlnEntry);
      }
      // make a final pass turning all rows back to active constraints
      //
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        pEqn.Active = 1;
      }
      this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
      //
      this.transXNLPprob.ProcessFullCollection();
      //
    }
    //
    // routine to locate rows candidate for trilinear decomposition
    // -------- -------------- --- ---------- --- -----------
    protected TrilinearityRowSubRecord FindCandidateTrilinearTermRow()
    {
      foreach (IXLPEquation pEqn in this.transXNLPprob.IEquationCollection)
      {
        if (pEqn.Active==-1) continue;    // already processed by this method
        if (invalidCandidateTable.ContainsKey(pEqn.Name)) continue;
        if (pEqn.NumNonLinear<=0) continue;                              // no nonlinear terms in this row
        // validate its structure
        IXLPNonLinearity nln;
        bool validityFail = false;
        nln = transXNLPprob.INonLinearModel.RowFrstNonLinearityObject(pEqn);
        while (nln!=null)
        {
          if (nln.NlrType!=(short)XLPNLRType.Product || nln.NumberOfUniqueVariableEntries()!=3 || nln.NumberOfVariableTerms()!=3)
          {
            // disqualify candidate  row
            validityFail = true;
            break;
          }
          nln = transXNLPprob.INonLinearModel.RowNextNonLinearityObject(); 
        }
        // 
        if (validityFail)
        {
          invalidCandidateTable.Add(pEqn.Name,pEqn);
          continue;
        }
        // we have a row with only product terms with 3 variables ...
        // predeactivate it, so we can find the next row to process
        TrilinearityRowSubRecord tlrSubRec = new TrilinearityRowSubRecord(pEqn);
        pEqn.Active = -1;
        nln = transXNLPprob.INonLinearModel.RowFrstNonLinearityObject(pEqn);
        while (nln!=null)
        {
          tlrSubRec.TLTList.Add(nln);
          tlrSubRec.TermCoefList.Add(nln.FrstNLConst().Value); // should have only one for this type of nonlinearity
          nln = transXNLPprob.INonLinearModel.RowNextNonLinearityObject(); 
        }
        //
        return tlrSubRec;
        //
      }
      // none found
      return null;  // we are done with this technique
    }
    //
    #region TrilinearityRowSubRecord Construct
    /// <remarks>
    /// Class for storing and manipulating a trilinear row substitution record.
    /// </remarks>
    protected class TrilinearityRowSubRecord
    {
      public IXLPEquation OrigTrlRow;
      public ArrayList TLTList;
      public ArrayList TrilinearityList;
      public ArrayList UniqueTlrList;
      public ArrayList TermCoefList;
      //
      public TrilinearityRowSubRecord(IXLPEquation pTrlRow)
      {
        OrigTrlRow = pTrlRow;
        this.TLTList = new ArrayList() ;
        this.TermCoefList = new ArrayList();
        this.TrilinearityList = new ArrayList();
        this.UniqueTlrList = new ArrayList();
      }
    }
    #endregion
    //
    // *   *   *   *   *   *   *   *   *   *   *   *   *   *
    //
    protected void ReduceTrilinearTermsToBilinear()
    {
      if (this.genControlParams.SummaryLevel > 3)
      {
        this.logStream.WriteLine();
        this.logStream.WriteLine("Reduction of Trilinearities to Bilinearities ...");
        this.logStream.WriteLine();
      }
      //
      IXLPModelBuilder mdBuilder;
      mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      IXLPVariable xVar;
      IXLPVariable qVar1;
      IXLPVariable qVar2;
      IXLPVariable qVarA;  // place holder for variable that will be left over in new bilinear term
      IXLPVariable qVarB;  // place holder for variable that goes into the substituted bilinear
      //
      UniqueBilinearity ubl;
      foreach(IXLPNonLinearity srcTlr in this.breakOutTrlnrNlrtyList)
      {
        xVar = srcTlr.FrstVar();
        qVar1 = srcTlr.NextVar();
        qVar2 = srcTlr.NextVar();
        // find a demarcated variable component of trlnr
        //
        if (qVar1.Name.StartsWith("QSPG"))
        {
          qVarA = qVar2;
          qVarB = qVar1;
        }
        else if (qVar2.Name.StartsWith("QSPG"))
        {
          qVarA = qVar1;
          qVarB = qVar2;
        }
        else
        {
          qVarA = qVar2;
          qVarB = qVar1;
        }
        Bilinearity bLinear;
        bLinear = new Bilinearity(xVar,qVarB);
        ubl = (UniqueBilinearity)this.uniqueBilinearityTable[bLinear];
        if (ubl == null)
        {
          ubl = new UniqueBilinearity(bLinear);
          uniqueBilinearityTable.Add(ubl,ubl);
          IXLPVariable blsVar;
          blsVar = mdBuilder.MakeAddReturnVariableNew("_BLS_" + ubl.XVarName + "_" + ubl.QVarName);
          genControlParams.NumAddedTransformationVar++;
          this.SetBLSBounds(blsVar,ubl);
          ublToSubVarTable.Add(ubl,blsVar);
        }
        else
        {
          ubl.AddInstance(bLinear);
        }
        // we create a new nonlinearity with the new variable in it - no dereferencing lookup needed this time for the replacing variable
        IXLPNonLinearity binBlr;
        binBlr = ((IXLPNonLinearityList)this.transXNLPprob.INonLinearModel).CreateNonLinearityObject((short)XLPNLRType.Product);
        binBlr.EquationPtr = srcTlr.EquationPtr;
        // The leading constant -1 matches the sign of the defining row being split.
        binBlr.AddNLConstantObject(-1.0);
        binBlr.AddVariableObject((IXLPVariable)this.ublToSubVarTable[ubl]);
        binBlr.AddVariableObject(qVarA);
        mdBuilder.AddNonLinearity(binBlr);
        // ...and then we look through the nonlinearities for instances of a bilinear
        // entry that is already substituted, converting it to a linear entry if we find one
        foreach (IXLPNonLinearity blTerm in this.transXNLPprob.INonLinearityCollection)
        {
          if (blTerm.Activity ==0) continue;
          //
          if (blTerm.NlrType!=(short)XLPNLRType.Product || blTerm.NumberOfUniqueVariableEntries()!=2 || blTerm.NumberOfVariableTerms()!=2) continue;
          Bilinearity trialBLTerm;
          UniqueBilinearity ublEntry;
          trialBLTerm = new Bilinearity(blTerm);
          ublEntry = (UniqueBilinearity)uniqueBilinearityTable[trialBLTerm];
          if (ublEntry!=null)
          {
            mdBuilder.MakeAddLinearNonZeroNew(blTerm.EquationPtr,(IXLPVariable)this.ublToSubVarTable[ublEntry],blTerm.FrstNLConst().Value);
            //
            this.transXNLPprob.INonLinearModel.TrashNonLinearity(blTerm);
            //
          }
        }
        // now kill the trilinear term that has been replaced
        this.transXNLPprob.INonLinearModel.TrashNonLinearity(srcTlr);
        //
      }
      //
      // now add the defining constraints for the bilinear substitution variables
      foreach (UniqueBilinearity ublEntry in this.ublToSubVarTable.Keys)
      {
        IXLPVariable bls;
        bls = (IXLPVariable)this.ublToSubVarTable[ublEntry];
        IXLPEquation newRow;
        newRow = mdBuilder.MakeAddReturnEquationNew("E" + bls.Name);
        genControlParams.NumAddedTransformationEqn++;
        newRow.EqnType = (short)XLPEqnType.EqualTo;
        mdBuilder.MakeAddLinearNonZeroNew(newRow,bls,1.0);
        IXLPNonLinearity nlnEntry; 
        nlnEntry = ((IXLPNonLinearityList)transXNLPprob.INonLinearModel).CreateNonLinearityObject((short)XLPNLRType.Product);
        nlnEntry.EquationPtr = newRow;
        nlnEntry.AddNLConstantObject(-1.0);
        nlnEntry.AddVariableObject(ublEntry.XVar);
        nlnEntry.AddVariableObject(ublEntry.QVar);
        mdBuilder.AddNonLinearity(nlnEntry);
        ublEntry.Status = 1;
      }
      //
      this.transXNLPprob.INonLinearModel.EmptyNonLinearityTrash();
      this.transXNLPprob.ProcessFullCollection();
      //
    }
    // *   *   *   *   *   *   *   *   *   *   *   *   *   *
    //
    protected void SetBLSBounds(IXLPVariable blsVar, UniqueBilinearity ubl)
    {
      double potBound;
      double loBound;
      double upBound;

      // initial products
      potBound = ubl.XVar.BoundLower * ubl.QVar.BoundLower;
      loBound = potBound;
      upBound = potBound;

      // scan the other three limits
      potBound = ubl.XVar.BoundLower * ubl.QVar.BoundUpper;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = ubl.XVar.BoundUpper * ubl.QVar.BoundUpper;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = ubl.XVar.BoundUpper * ubl.QVar.BoundLower;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      blsVar.BoundLower = loBound - (System.Math.Abs(loBound) * 0.05);
      blsVar.BoundUpper = upBound + (System.Math.Abs(upBound) * 0.05);     

    }
    //
    protected void SetTLSBounds(IXLPVariable tlsVar, UniqueTrilinearity utl)
    {
      double loBound;
      double upBound;

      IXLPVariable QPosVar;
      IXLPVariable QFreeVar;
      IXLPVariable XVar;
      QPosVar = utl.QPosVar;
      QFreeVar = utl.QFreeVar;
      XVar = utl.XVar;
      // initial products
      double potBound;
      potBound = XVar.BoundLower * QPosVar.BoundLower * QFreeVar.BoundLower;
      loBound = potBound;
      upBound = potBound;
      // scan the other seven limits
      potBound = XVar.BoundLower * QPosVar.BoundLower * QFreeVar.BoundUpper;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = XVar.BoundLower * QPosVar.BoundUpper * QFreeVar.BoundLower;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = XVar.BoundLower * QPosVar.BoundUpper * QFreeVar.BoundUpper;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = XVar.BoundUpper * QPosVar.BoundLower * QFreeVar.BoundLower;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = XVar.BoundUpper * QPosVar.BoundLower * QFreeVar.BoundUpper;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = XVar.BoundUpper * QPosVar.BoundUpper * QFreeVar.BoundLower;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      potBound = XVar.BoundUpper * QPosVar.BoundUpper * QFreeVar.BoundUpper;
      loBound = System.Math.Min(loBound,potBound);
      upBound = System.Math.Max(upBound,potBound);
      //
      // any variable range spanning 0 lets the product reach 0
      if (System.Math.Sign(QPosVar.BoundLower)<0 && System.Math.Sign(QPosVar.BoundUpper)>0
        || System.Math.Sign(QFreeVar.BoundLower)<0 && System.Math.Sign(QFreeVar.BoundUpper)>0
        || System.Math.Sign(XVar.BoundLower)<0 && System.Math.Sign(XVar.BoundUpper)>0)
      {
        loBound = System.Math.Min(loBound,0.0);
        upBound = System.Math.Max(upBound,0.0);
      }
      tlsVar.BoundLower = loBound - (System.Math.Abs(loBound) * 0.05);
      tlsVar.BoundUpper = upBound + (System.Math.Abs(upBound) * 0.05);     

    }
    //
    //***************************************************************************
    // Substitution Table Dumps
    // ------------ ----- -----
    //
    public void DumpRBALSubstitutionTables()
    {
      if (this.LogStream==null) return;
      if (this.genControlParams.SummaryLevel <= 3) return;
      //
      this.LogStream.WriteLine("**** Dump of RBAL Substitution Tables ****");
      this.LogStream.WriteLine();
      //
      foreach (DictionaryEntry subTableEntry in this.rbalSubVarToSubRecord)
      {
        this.LogStream.WriteLine();
        RBALsubRecord sbrec = (RBALsubRecord)subTableEntry.Value;
        this.LogStream.WriteLine("RBAL Row: " + sbrec.RbalRowName + " Collector Column to Sub: " + sbrec.RbalCollVarName + " ...");
        foreach (SubstitutionLinearEntry linEntry in sbrec.SubEntries)
        {
          this.LogStream.WriteLine("     Repl Term = " + linEntry.Coeff.ToString() + " * " + linEntry.VarName);
        }
      }
      //
      this.LogStream.WriteLine();
    }
    //
    public void DumpGenLinSubstitutionTables()
    {
      if (this.LogStream==null) return;
      if (this.genControlParams.SummaryLevel <= 3) return;
      //
      this.LogStream.WriteLine();
      this.LogStream.WriteLine("**** Dump of General Linear Substitution Tables ****");
      this.LogStream.WriteLine();
      //
      foreach (GenLinSubRecord sbrec in this.lin2SubRecList)
      {
        this.LogStream.WriteLine();
        this.LogStream.WriteLine("Elim Row: " + sbrec.ElimRowName + " Sub Var: " + sbrec.SubVarName + " / Repl Var: " + sbrec.ReplVarName
                                 + " ReplFactor = " + sbrec.ReplCoeff);
        if (sbrec.SuccReplacementRec != null)
        {
          // follow the chain of successive substitutions
          double chainCoeff;
          chainCoeff = sbrec.ReplCoeff;
          this.logStream.Write(" ... successive substitution trace: " + sbrec.SubVarName + " -> " + sbrec.ReplCoeff + "*" + sbrec.ReplVarName);
          GenLinSubRecord succRec;
          succRec = sbrec;
          // Follows the chain to the last record and multiplies the coefficients into a composed
          // rule. Example: S = 2*R, R = 3*T gives S = 6*T.
          while (succRec.SuccReplacementRec != null)
          {
            succRec = succRec.SuccReplacementRec;
            this.logStream.Write(" -> " + succRec.ReplCoeff + "*" + succRec.ReplVarName);
            chainCoeff *= succRec.ReplCoeff;
          }
          this.logStream.WriteLine();
          this.logStream.WriteLine(" ... apparent sub rule = " + sbrec.SubVarName + " -> " + chainCoeff + "*" + succRec.ReplVarName);
        }
      }
      //
      this.LogStream.WriteLine();
    }
    //
    public void DumpNLSubstitutionTables()
    {
      if (this.LogStream==null) return;
      if (this.genControlParams.SummaryLevel <= 3) return;
      //
      this.LogStream.WriteLine();
      this.LogStream.WriteLine("**** Dump of Nonlinear Term Substitution Tables ****");
      this.LogStream.WriteLine();
      //
      foreach (NLSubRecord sbrec in this.nlSubRecList)
      {
        this.LogStream.WriteLine();
        this.LogStream.WriteLine("Elim Row: " + sbrec.ElimRowName + " Sub Var: " + sbrec.SubVarName + " / Repl Term: " + sbrec.ReplTermString
                                 + " ReplFactor = " + sbrec.ReplCoeff);
      }
      //
      this.LogStream.WriteLine();
    }
    //
    //***************************************************************************
    // Transformation Driver
    // -------------- ------
    //
    public void PerformTransformationSuite(bool bInitialCR)
    {
      // Builds the transformed copy first; when bInitialCR is set the caller gets only that copy
      // and no substitution, fixing or decomposition pass runs.
      this.PrepareTargetXNLPForTransformations();
      if (bInitialCR) return;
      //
      this.masterSubTable = new Hashtable();
      // Each identify pass clears this table but never replaces it, so it must exist before any
      // pass runs.
      this.invalidCandidateTable = new Hashtable();
      //
      if (this.genControlParams.PerformPinchedQualityBndAnalysis)
      {
        // collect stream (S/B) and unfixed quality (Q) variables
        ArrayList streamVarList = new ArrayList();
        ArrayList qualVarList = new ArrayList();
        foreach (IXLPVariable pVar in this.transXNLPprob.IVariableCollection)
        {
          // Quality variables are recognised purely by a leading "Q" and streams by "S" or "B";
          // already fixed qualities (status 3) are left out of the evaluation.
          if (pVar.Name.StartsWith("Q"))
          {
            if (pVar.Status != (int)eXmpsVariableStatus.Fixed)
            {
              qualVarList.Add(pVar);
            }
          }
          else if (pVar.Name.StartsWith("S") || pVar.Name.StartsWith("B"))
          {
            streamVarList.Add(pVar);
          }
        }
        //
        string[] streamVarNames = new string[streamVarList.Count];
        string[] qualVarNames = new string[qualVarList.Count];
        // The evaluator fills qualVarFlags; a positive flag means the quality keeps a range, -1
        // means its R row pinches it to a single value, and 0 leaves it alone.
        int[] qualVarFlags = new int[qualVarList.Count];
        int[] streamVarFlags = new int[streamVarList.Count];
        double[] streamLoBnds = new double[streamVarList.Count];
        double[] streamUpBnds = new double[streamVarList.Count];
        double[] qualLoBnds = new double[qualVarList.Count];
        double[] qualUpBnds = new double[qualVarList.Count];
        int varIdx;
        //
        varIdx = 0;
        foreach (IXLPVariable sVar in streamVarList)
        {
          streamVarNames[varIdx++] = sVar.Name;
        }
        varIdx = 0;
        foreach (IXLPVariable qVar in qualVarList)
        {
          qualVarNames[varIdx] = qVar.Name;
          qualVarFlags[varIdx++] = 0;
        }
        //
        this.genControlParams.QBndEvaluator = new QualityBoundEvaluator();
        this.genControlParams.QBndEvaluator.LogStream = this.LogStream;
        int retCode;
        retCode = this.genControlParams.QBndEvaluator.InitializeQualityBoundEvaluator(this.genControlParams.ModelNameRoot, null);
        if (retCode != 0)
        {
          throw new Exception("Failure Initializing QualityBoundEvaluator");
        }
        retCode = this.genControlParams.QBndEvaluator.SetVariableOrder(streamVarNames, qualVarNames, qualVarFlags, streamVarFlags);
        if (retCode != 0)
        {
          throw new Exception("Failure Setting Variable Ordering in QualityBoundUpdateEvaluator");
        }
        //
        varIdx = 0;
        foreach (IXLPVariable sVar in streamVarList)
        {
          streamLoBnds[varIdx] = sVar.BoundLower;
          streamUpBnds[varIdx++] = sVar.BoundUpper;
        }
        varIdx = 0;
        foreach (IXLPVariable qVar in qualVarList)
        {
          qualLoBnds[varIdx] = qVar.BoundLower;
          qualUpBnds[varIdx++] = qVar.BoundUpper;
        }
        // The evaluator writes tightened quality bounds back into qualLoBnds and qualUpBnds,
        // indexed in the same order as qualVarList.
        retCode = this.genControlParams.QBndEvaluator.EvaluateQualityBounds(streamLoBnds, streamUpBnds, qualLoBnds, qualUpBnds);
        if (retCode != 0)
        {
          throw new Exception("Error return from PIMS Quality Bound Evaluation Method");
        }
        //
        // tighten quality bounds, fix pinched qualities and drop their R rows
        ArrayList discardRowList = new ArrayList();
        varIdx = 0;
        foreach (IXLPVariable qVar in qualVarList)
        {
          if (qualVarFlags[varIdx] > 0)
          {
            // Only intersects with the current bounds, so an evaluator bound can tighten a quality
            // range but never widen it.
            qVar.BoundLower = System.Math.Max(qVar.BoundLower, qualLoBnds[varIdx]);
            qVar.BoundUpper = System.Math.Min(qVar.BoundUpper, qualUpBnds[varIdx]);
          }
          else if (qualVarFlags[varIdx] == -1)
          {
            double fixedValue;
            this.genControlParams.QBndEvaluator.GetFixedQualityValue(varIdx, out fixedValue);
            qVar.Value = fixedValue;
            qVar.Status = (int)eXmpsVariableStatus.Fixed;
            qVar.BoundLower = fixedValue;
            qVar.BoundUpper = fixedValue;
            if (this.genControlParams.SummaryLevel > 3)
            {
              this.logStream.WriteLine(" ... Fixing Pinched Quality Variable and Eliminating R Row : " + qVar.Name);
            }
            // The row paired with quality "Qxyz" is "Rxyz"; a pinched quality without such a row
            // aborts the whole suite.
            string rRowName = "R" + qVar.Name.Substring(1, qVar.Name.Length - 1);
            IXLPEquation rRow = this.transXNLPprob.IEquationCollection.EqnNameLookup(rRowName);
            if (rRow == null)
            {
              throw new Exception("R Row not found for Pinched Quality - " + qVar.Name);
            }
            discardRowList.Add(rRow);
          }
          varIdx++;
        }
        // Rows are collected first and removed after the loop so the variable walk above is not
        // disturbed by collection changes.
        foreach (IXLPEquation pEqn in discardRowList)
        {
          if (this.genControlParams.SummaryLevel > 3)
          {
            this.logStream.WriteLine(" ... Pinched Quality R Row Elimination - Removing equation: " + pEqn.Name);
          }
          this.transXNLPprob.RemoveEquation(pEqn);
        }
        this.transXNLPprob.ProcessFullCollection();
      }
      //
      if (this.genControlParams.PerformSingletonRowEliminations)
      {
        this.IdentifyAndApplySingletonRowEliminations();
        if (this.TraceLevel > 0) this.DumpSingletonRowEliminationTables();
      }
      //
      if (this.genControlParams.PerformFixedVariableEliminations)
      {
        this.IdentifyAndApplyFixedVarEliminations();
        if (this.TraceLevel > 0) this.DumpFixedVarEliminations();
        // Fixing a variable can turn rows into singletons and singleton rows can pinch more
        // bounds, so the two passes alternate three times; any chain longer than that is left for
        // the later round.
        if (this.genControlParams.PerformSingletonRowEliminations)
        {
          this.IdentifyAndApplySingletonRowEliminations();
          if (this.TraceLevel > 0) this.DumpSingletonRowEliminationTables();
          this.IdentifyAndApplyFixedVarEliminations();
          if (this.TraceLevel > 0) this.DumpFixedVarEliminations();
          this.IdentifyAndApplySingletonRowEliminations();
          if (this.TraceLevel > 0) this.DumpSingletonRowEliminationTables();
          this.IdentifyAndApplyFixedVarEliminations();
          if (this.TraceLevel > 0) this.DumpFixedVarEliminations();
        }
      }
      //
      if (this.PerformRBALSubstitutions != 0)
      {
        // RBAL and general linear substitutions run after fixing so that the pinched and fixed
        // variables are already gone from their candidate rows.
        this.IdentifyAndApplyRBALSubstitutions();
        if (this.TraceLevel > 0) this.DumpRBALSubstitutionTables();
      }
      //
      if (this.PerformGeneralLinearSubstitutions != 0)
      {
        this.IdentifyAndApplyGenLinSubstitutions();
        if (this.TraceLevel > 0) this.DumpGenLinSubstitutionTables();
      }
      //
      if (this.genControlParams.PerformFixedVariableEliminations)
      {
        this.IdentifyAndApplyFixedVarEliminations();
        if (this.TraceLevel > 0) this.DumpFixedVarEliminations();
        if (this.genControlParams.PerformSingletonRowEliminations)
        {
          this.IdentifyAndApplySingletonRowEliminations();
          if (this.TraceLevel > 0) this.DumpSingletonRowEliminationTables();
          this.IdentifyAndApplyFixedVarEliminations();
          if (this.TraceLevel > 0) this.DumpFixedVarEliminations();
          this.IdentifyAndApplySingletonRowEliminations();
          if (this.TraceLevel > 0) this.DumpSingletonRowEliminationTables();
          this.IdentifyAndApplyFixedVarEliminations();
          if (this.TraceLevel > 0) this.DumpFixedVarEliminations();
        }
      }
      //
      if (this.PerformNLSubstitutions != 0)
      {
        // Runs after the linear passes because its candidate test needs rows reduced to exactly
        // one linear entry plus one two-variable product.
        this.IdentifyAndApplyNLSubstitutions();
        if (this.TraceLevel > 0) this.DumpNLSubstitutionTables();
      }
      //
      if (this.genControlParams.PerformTrilinearReductionToBilinear)
      {
        // Trilinear breakout must precede reduction: the reduction walks breakOutTrlnrNlrtyList,
        // which only the breakout fills.
        this.BreakOutTrilinearTerms();
        this.ReduceTrilinearTermsToBilinear();
      }
      //
      if (this.genControlParams.PerformMultiBlTermRowsReduction)
      {
        // Runs last so that bilinear terms created by the trilinear reduction are also decomposed;
        // the unique bilinearity tables are shared and kept when already present.
        this.DecomposeMultiBilinearTermRows();
      }
    }
    //
    protected void FinalizeTransformations()
    {
      this.transXNLPprob.ProcessFullCollection();
      //
      // drop variables left without any nonzeros
      ArrayList emptyVarList = new ArrayList();
      foreach (IXLPVariable pVar in this.transXNLPprob.IVariableCollection)
      {
        if (pVar.NumNZ == 0)
        {
          emptyVarList.Add(pVar);
        }
      }
      foreach (IXLPVariable pVar in emptyVarList)
      {
        // Removed through the collection interface, unlike the other passes, which go through the
        // problem's RemoveVariable.
        this.transXNLPprob.IVariableCollection.RemoveVariable(pVar);
      }
      this.transXNLPprob.ProcessFullCollection();
      //
      // restore the original problem indices
      foreach (IXLPEquation pEqn in this.origXNLPprob.IEquationCollection)
      {
        // Negative indices in the original problem are flipped back to positive here.
        if (pEqn.Index < 0)
        {
          pEqn.Index = -pEqn.Index;
        }
      }
      foreach (IXLPVariable pVar in this.origXNLPprob.IVariableCollection)
      {
        if (pVar.Index < 0)
        {
          pVar.Index = -pVar.Index;
        }
      }
    }
    /// <summary>
    /// Fills the (empty) target model with a full copy of the original: variables, equations,
    /// linear nonzeros, product nonlinearities and the objective row and variable. The maps from
    /// original Index to copied object are filled, and the per-run tables and added counts are
    /// reset, so every pass of the suite works on the copy.
    /// </summary>
    protected void PrepareTargetXNLPForTransformations()
    {
      // A target that is missing or already holds a copy from an earlier run is started afresh.
      if (this.transXNLPprob == null || this.transXNLPprob.NumVariables != 0 || this.transXNLPprob.NumEquations != 0)
      {
        this.InitializeTargetXNLP();
      }
      IXLPModelBuilder mdBuilder = this.transXNLPprob.GetModelBuilderIntf();
      //
      // original indices run 1..N, slot 0 stays unused
      this.origVarIdx2TrfVar = new IXLPVariable[this.origXNLPprob.NumVariables + 1];
      this.origEqnIdx2TrfEqn = new IXLPEquation[this.origXNLPprob.NumEquations + 1];
      //
      foreach (IXLPVariable pVar in this.origXNLPprob.IVariableCollection)
      {
        this.origVarIdx2TrfVar[pVar.Index] = GPoolPreprocess.CopyVariable(mdBuilder, pVar);
      }
      //
      IXLPMatrix iMat = this.origXNLPprob.IMatrix;
      foreach (IXLPEquation pEqn in this.origXNLPprob.IEquationCollection)
      {
        IXLPEquation tEqn = (IXLPEquation)pEqn.Clone();
        this.transXNLPprob.IEquationCollection.AddEquationObject(tEqn);
        this.origEqnIdx2TrfEqn[pEqn.Index] = tEqn;
        // every nonzero is copied, including the zero-coefficient ones of product-only participants
        IXLPNonZero nlNonZero = iMat.RowFrstNonZeroObject(pEqn);
        while (nlNonZero != null)
        {
          mdBuilder.MakeAddLinearNonZeroNew(tEqn, this.origVarIdx2TrfVar[nlNonZero.VariablePtr.Index], nlNonZero.Coefficient);
          nlNonZero = iMat.RowNextNonZeroObject();
        }
      }
      //
      foreach (IXLPNonLinearity nln in this.origXNLPprob.INonLinearityCollection)
      {
        IXLPNonLinearity nlnClone = ((IXLPNonLinearityList)this.transXNLPprob.INonLinearModel).CreateNonLinearityObject(nln.NlrType);
        nlnClone.EquationPtr = this.origEqnIdx2TrfEqn[nln.EquationPtr.Index];
        // every variable entry is copied, repeats included, and every constant in order
        for (IXLPVariable nlVar = nln.FrstVar(); nlVar != null; nlVar = nln.NextVar())
        {
          nlnClone.AddVariableObject(this.origVarIdx2TrfVar[nlVar.Index]);
        }
        for (IXLPNLConstant nlcst = nln.FrstNLConst(); nlcst != null; nlcst = nln.NextNLConst())
        {
          nlnClone.AddNLConstantObject(nlcst.Value);
        }
        mdBuilder.AddNonLinearity(nlnClone);
      }
      //
      if (this.origXNLPprob.ObjectiveRow != null)
      {
        this.transXNLPprob.ObjectiveRow = this.origEqnIdx2TrfEqn[this.origXNLPprob.ObjectiveRow.Index];
      }
      if (this.origXNLPprob.ObjectiveVar != null)
      {
        this.transXNLPprob.ObjectiveVar = this.origVarIdx2TrfVar[this.origXNLPprob.ObjectiveVar.Index];
      }
      //
      // per-run state: the bilinear/trilinear tables are only created when missing, and the
      // added counts are read back by the algorithm
      this.uniqueBilinearityTable = null;
      this.ublToSubVarTable = null;
      this.utlToSubVarTable = null;
      this.uniqueTrilinearityTable = null;
      this.genControlParams.NumAddedTransformationVar = 0;
      this.genControlParams.NumAddedTransformationEqn = 0;
      //
      this.transXNLPprob.ProcessFullCollection();
    }
    //
  }
  //
  //================================================================================
}
