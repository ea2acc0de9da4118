using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

using PimsGOxlp;

namespace PimsGOalgorithm
{
  /// <summary>
  /// GPoolTransformerOrig handles transformation algorithms for GPool.
  /// </summary>
  public class GPoolTransformerOrig : IGPoolTransformer
  {
    /// <summary>
    /// Source model. Its equation and variable Index values are negated while rows are inactive,
    /// and FinalizeTransformations turns them positive again.
    /// </summary>
    protected IXLPMgr origXNLPprob;
    protected IXLPMgr transXNLPprob;

    protected int performRBALSubs;
    protected int identifyRBALPass;
    protected int performGenLinSubs;
    protected int identifyGenLinPass;
    protected int performMultiBilinearDecomp;

    protected StreamWriter logStream;
    protected int traceLevel;

    /// <summary>
    /// Maps each RBAL collector column to its RBALsubRecord.
    /// </summary>
    protected Hashtable rbalSubVarToSubRecord;
    protected Hashtable rbalRowToSubRecord;
    /// <summary>
    /// Maps a variable to every SubstitutionLinearEntry in which it appears as a replacement term,
    /// across all RBAL rows.
    /// </summary>
    protected Hashtable rbalReplVarToEntryTable;

    /// <summary>
    /// Indexed by an original variable's Index. Used to find the transformed copy of a replacement
    /// variable when its bounds are tightened.
    /// </summary>
    protected IXLPVariable[]           origVarIdx2TrfVar;
    protected IXLPEquation[]           origEqnIdx2TrfEqn;

    /// <summary>
    /// Maps a variable to the nonlinearities it appears in, counting only nonlinearities on rows
    /// that IgnoredEquation keeps.
    /// </summary>
    protected Hashtable                nlrVarToNonlinearityList;
    protected Hashtable lin2SubVarToRow;
    protected Hashtable lin2ReplVarToSubVar;
    protected ArrayList lin2SubOrder;

    /// <summary>
    /// Holds both RBALsubRecord and GenLinSubRecord values, keyed by the substituted variable.
    /// Hashtable.Add throws on a duplicate key, so a variable can be eliminated only once across
    /// both kinds.
    /// </summary>
    protected Hashtable masterSubTable;

    #region Internal data structures for RBAL Substitutions
    /// <summary>
    /// One RBAL row solved for its collector column. SubEntries holds the remaining terms, keyed by
    /// variable, as the collector's replacement expression.
    /// </summary>
    protected class RBALsubRecord
    {
      public IXLPEquation RbalEqn;
      public IXLPVariable RbalCollVar;
      public bool         ContainsVariablesToEliminate;

      /// <summary>
      /// The coefficients are already moved to the other side of the equation, so collector = sum
      /// of Coeff * Var.
      /// </summary>
      public Hashtable    SubEntries;
      public RBALsubRecord(IXLPEquation   rbalrow,
        IXLPVariable   collCol)
      {
        RbalEqn     = rbalrow;
        RbalCollVar = collCol;
        ContainsVariablesToEliminate = false;
      }
    }

    #region Internal data structures for Substitutions

    // Substitution log entry
    protected class SubstitutionLinearEntry
    {
      public IXLPVariable Var;
      public IXLPEquation Eqn;
      public double Coeff;

      public SubstitutionLinearEntry(IXLPVariable var, IXLPEquation eqn, double coeff)
      {
        Var = var; Eqn = eqn; Coeff = coeff;
      }
    }

    // A term in the rule calculations
    protected class RuleTerm
    {
      public IXLPVariable Var;
      public double Coeff;
      public double TightestLoBnd;
      public double TightestUpBnd;

      public RuleTerm(double coeff, IXLPVariable var, double loBnd, double upBnd)
      {
        Var            = var;
        Coeff          = coeff;
        TightestLoBnd  = loBnd;
        TightestUpBnd  = upBnd;
      }
    }
    #endregion

    /// <summary>
    /// Records that SubVar = ReplCoeff * ReplVar, taken from a two-term row with a zero right-hand
    /// side. It also keeps the tightest bounds known for both variables.
    /// </summary>
    protected class GenLinSubRecord
    {
      public IXLPEquation ElimRow;
      public IXLPVariable SubVar;
      public double SubTightLoBnd;
      public double SubTightUpBnd;
      public IXLPVariable ReplVar;
      public double ReplCoeff;
      public double ReplTightLoBnd;
      public double ReplTightUpBnd;

      public GenLinSubRecord(IXLPEquation pElimRow,
                             IXLPVariable vSubst,      double vSubTightLo,   double vSubTightUp,
                             IXLPVariable vRepl,       double vReplTightLo,  double vReplTightUp,
                             double       replCoeff)
      {
        ElimRow        = pElimRow;
        SubVar         = vSubst;
        SubTightLoBnd  = vSubTightLo;
        SubTightUpBnd  = vSubTightUp;
        ReplVar        = vRepl;
        ReplTightLoBnd = vReplTightLo;
        ReplTightUpBnd = vReplTightUp;
        ReplCoeff      = replCoeff;
      }

      /// <summary>
      /// SubVar's lower bound (upper for a negative ReplCoeff) mapped onto ReplVar, intersected with its own.
      /// Example: SubTightLoBnd 4 and ReplCoeff 2 give 2. If ReplTightLoBnd is 3, the result is 3.
      /// </summary>
      public double ReplTightLowerBound
      {
        get
        {
          double shiftedLoBnd;
          double replOrigLoBnd = ReplTightLoBnd;

          // A zero coefficient would divide by zero, so the substituted bound is used unscaled.
          if (ReplCoeff != 0.0)
            shiftedLoBnd = GPoolPreprocess.BoundedValue(1.0/ReplCoeff*(ReplCoeff > 0 ? SubTightLoBnd : SubTightUpBnd));
          else
            shiftedLoBnd = SubTightLoBnd;

          return Math.Max(shiftedLoBnd, replOrigLoBnd);
        }
      }
      /// <summary>
      /// Same mapping as the lower bound, intersected with Min. Example: SubTightUpBnd 10 and
      /// ReplCoeff 2 give 5.
      /// </summary>
      public double ReplTightUpperBound
      {
        get
        {
          double shiftedUpBnd;
          double replOrigUpBnd = ReplTightUpBnd;

          if (ReplCoeff != 0.0)
            shiftedUpBnd = GPoolPreprocess.BoundedValue(1.0/ReplCoeff*(ReplCoeff > 0 ? SubTightUpBnd : SubTightLoBnd));
          else
            shiftedUpBnd = SubTightUpBnd;

          return Math.Min(shiftedUpBnd, replOrigUpBnd);
        }
      }
    }
    #endregion

    // The Construction Method:
    public GPoolTransformerOrig(IXLPMgr pOrigProb)
    {
      origXNLPprob = pOrigProb;
    }

    #region Definitions of Interface Methods:
    public IXLPMgr   OriginalXNLPProblem {get {return origXNLPprob;} set {origXNLPprob = value;}}
    public IXLPMgr   TransformedXNLPProblem {get {return transXNLPprob;} set {transXNLPprob = value;}}

    public int PerformRBALSubstitutions {get {return performRBALSubs;} set {performRBALSubs = value;}}
    public int PerformGeneralLinearSubstitutions {get {return performGenLinSubs;} set {performGenLinSubs = value;}}
    /// <summary>
    /// Always reports 0, and assigned values are discarded.
    /// </summary>
    public int PerformNLSubstitutions{
      get {return 0;}
      // Do not allow nonlinear substitutions here
      set {}
    }
    public int PerformMultiBilinearRowDecomp {get {return performMultiBilinearDecomp;} set {performMultiBilinearDecomp = value;}}

    public int TraceLevel {get {return traceLevel;} set {traceLevel = value;}}
    public StreamWriter LogStream {get {return logStream;} set {logStream = value;}}

    public void InitializeTargetXNLP()
    {
      transXNLPprob = new XLPMgr();
      transXNLPprob.ModelTitle = "GPTransformed " + origXNLPprob.ModelTitle;
    }

    /// <summary>
    /// Nonbinding and objective-definition rows are skipped, but the model's objective row itself
    /// is always kept.
    /// </summary>
    protected bool IgnoredEquation(IXLPEquation pEqn)
    {
      if ((pEqn.EqnType == EquationType.Nonbinding || pEqn.EqnType == EquationType.ObjDef) &&
        pEqn != origXNLPprob.ObjectiveRow)
        return true;

      return false;
    }

    // Setup all data structures that we need for transformations ...
    protected void PrepareTargetXNLPForTransformations()
    {
      masterSubTable = new Hashtable();

      nlrVarToNonlinearityList = new Hashtable();
      foreach (IXLPNonLinearity nonLin in origXNLPprob.INonLinearityCollection)
      {
        // Ignore non-linearities appearing on Nonbinding equations, or Objective defs. (other than root)
        if (IgnoredEquation(nonLin.EquationPtr))
          continue;

        // Only append nonlinearities on unique variables here
        IXLPVariable var = nonLin.FrstUniqueVar();
        // One entry per distinct variable of the nonlinearity, so a nonlinearity is listed once
        // under each of its variables.
        while(var != null)
        {
          ArrayList nonLinList = (ArrayList)nlrVarToNonlinearityList[var];
          if (nonLinList == null)
          {
            nonLinList = new ArrayList();
            nlrVarToNonlinearityList.Add(var, nonLinList);
          }
          nonLinList.Add(nonLin);

          var = nonLin.NextUniqueVar();
        }
      }
    }

    // Pre-processor identifies and removes RBAL Substitutions
    protected void IdentifyRBALSubstitutions()
    {
      // The tables are created only on the first pass. Later passes add to them, so a collector
      // column found again makes Hashtable.Add throw.
      if (identifyRBALPass == 0)
      {
        rbalSubVarToSubRecord = new Hashtable();
        rbalRowToSubRecord    = new Hashtable();
        rbalReplVarToEntryTable = new Hashtable();
      }
      IXLPMatrix      curMat = origXNLPprob.IMatrix;
      foreach (IXLPEquation eqn in origXNLPprob.IEquationCollection)
      {
        if (IgnoredEquation(eqn) || !eqn.Name.StartsWith("RBAL"))
          continue;

        // RBAL rows can only be solved for their collector if they are linear equalities, so any
        // other row aborts the transformation.
        if (eqn.NumNonLinear!=0 || eqn.EqnType != EquationType.Eq)
          throw new Exception("RBAL Equation that is not linear or equality row: " + eqn.Name);

        IXLPNonZero nz = curMat.RowFrstNonZeroObject(eqn);
        RBALsubRecord rbr = null;
        Hashtable rowSubEntries = new Hashtable(); 
        while(nz != null)
        {
          // The first term with a coefficient of exactly 1.0 becomes the collector. Any later unit
          // terms are treated as ordinary replacement terms.
          if (nz.Coefficient == 1.0 && rbr == null)
          {
            rbr = new RBALsubRecord(eqn, nz.VariablePtr);
            rbalSubVarToSubRecord.Add(nz.VariablePtr, rbr);
            masterSubTable.Add(nz.VariablePtr, rbr);
            rbalRowToSubRecord.Add(eqn, rbr);
            nz = curMat.RowNextNonZeroObject();
            continue;
          }

          // The coefficient is negated because the term moves to the collector's side. Example: C
          // + 2*A - 3*B = 0 gives C = -2*A + 3*B.
          SubstitutionLinearEntry lineEntry = new SubstitutionLinearEntry(nz.VariablePtr, eqn, -nz.Coefficient);
          rowSubEntries.Add(nz.VariablePtr, lineEntry);

          ArrayList repList = (ArrayList)rbalReplVarToEntryTable[nz.VariablePtr];
          if (repList == null)
          {
            repList = new ArrayList();
            rbalReplVarToEntryTable.Add(nz.VariablePtr, repList);
          }
          repList.Add(lineEntry);

          nz = curMat.RowNextNonZeroObject();
        }
        // A row with no unit term has no collector to solve for, so it stays an ordinary row.
        if (rbr == null)
        {
          foreach (SubstitutionLinearEntry entry in rowSubEntries.Values)
            ((ArrayList)rbalReplVarToEntryTable[entry.Var]).Remove(entry);
          continue;
        }
        rbr.SubEntries = rowSubEntries;

        // Inactivate the equation
        eqn.Index = -eqn.Index;
      }

      // Just trace out all the stuff that we found ...
      // and create a replacement variable table

      IDictionaryEnumerator enumer = rbalSubVarToSubRecord.GetEnumerator();
      enumer.Reset();
      while(enumer.MoveNext())
      {
        IXLPVariable collVar = (IXLPVariable)enumer.Key;
        RBALsubRecord rbalRec = (RBALsubRecord)enumer.Value;

        // If the collector is also a replacement term in other RBAL rows, it is expanded into
        // those rows. This way no row depends on another row's collector.
        ArrayList replEntryList = (ArrayList)rbalReplVarToEntryTable[collVar];

        // Substitute for any RBAL collector column that appears in other RBAL sub rows ...
        if (replEntryList != null)
        {
          if (TraceLevel>0)
            LogStream.WriteLine("Found endogenous RBAL collector column " + "... COL: " + collVar.Name +
              " of RBAL Row: " + rbalRec.RbalEqn.Name + " appears in RBAL rows ...");

          foreach (SubstitutionLinearEntry subEntry in replEntryList)
          {
            RBALsubRecord rbrToSubInto = (RBALsubRecord)rbalRowToSubRecord[subEntry.Eqn];
            if (rbrToSubInto == null)
              throw new Exception("Failed to lookup RBALSubRecord with collector column in replacement list");

            if (TraceLevel>0)
              LogStream.WriteLine("    " + rbrToSubInto.RbalEqn.Name);

            // New replacement terms in rbrToSubInto ...
            SubstitutionLinearEntry subForRbal = (SubstitutionLinearEntry)rbrToSubInto.SubEntries[collVar];

            // If the column appears, substitute into the target row ...
            if (subForRbal != null)
              {
                // The collector's terms are folded in, scaled by its coefficient in the target
                // row. Example: the target has 2*C, and C = A - B. This adds 2*A - 2*B, and merges
                // with an existing A or B entry.
                foreach (SubstitutionLinearEntry replEntry in rbalRec.SubEntries.Values)
                {
                  SubstitutionLinearEntry linEntry = (SubstitutionLinearEntry)rbrToSubInto.SubEntries[replEntry.Var];
                  if (linEntry == null)
                  {
                    linEntry = new SubstitutionLinearEntry(replEntry.Var, rbrToSubInto.RbalEqn, replEntry.Coeff * subForRbal.Coeff);
                    rbrToSubInto.SubEntries.Add(replEntry.Var, linEntry);
                  }
                  else
                    linEntry.Coeff += replEntry.Coeff * subForRbal.Coeff;
                }
              }
            // Then remove the variable to eliminate from the row ...
            rbrToSubInto.SubEntries.Remove(subForRbal.Var);
          }

          // This collector column will now have no more substitutions ...
          rbalReplVarToEntryTable.Remove(collVar);
        }
      }

      ++identifyRBALPass;
    }

    /// <summary>
    /// Redirects RBAL entries that use a general-linear substituted variable onto that variable's
    /// replacement, scaling each coefficient by ReplCoeff. Processing follows lin2SubOrder, so a
    /// variable moved onto a later-substituted one is moved again when that one comes up.
    /// </summary>
    protected void RefreshRbalSubstitutionsForGenLin()
    {
      // Post-process substution table to eliminate appearances of variables
      // that we substitute for when eliminating general linear equations ...
      //
      // This algorithm should be O(n), because we shall never revisit the same
      // substitution again once we have substituted into all the rbal rows
      // in one of these general linear substitutions.

      foreach (IXLPVariable subVar in lin2SubOrder)
      {
        GenLinSubRecord rec = (GenLinSubRecord)lin2SubVarToRow[subVar];
        ArrayList replEntryList = (ArrayList)rbalReplVarToEntryTable[subVar];
        if (replEntryList != null)
        {
          foreach (SubstitutionLinearEntry linSubEntry in replEntryList)
          {
            linSubEntry.Var = rec.ReplVar;
            linSubEntry.Coeff = linSubEntry.Coeff*rec.ReplCoeff;
          }
          rbalReplVarToEntryTable.Remove(subVar);
          // If the replacement variable already has RBAL entries, the moved entries are appended
          // rather than replacing the list.
          ArrayList existingEntryList = (ArrayList)rbalReplVarToEntryTable[rec.ReplVar];
          if (existingEntryList == null)
          {
            rbalReplVarToEntryTable.Add(rec.ReplVar, replEntryList);
          }
          else
          {
            foreach (SubstitutionLinearEntry linSubEntry in replEntryList)
            {
              existingEntryList.Add(linSubEntry);
            }
          }
        }
      }
    }

    // Add this subsitution rule to the general linear equation substitution list
    protected void AddSubstitutionRule(IXLPEquation subRow,
                                       IXLPVariable subVar,  double vSubTightLo,  double vSubTightUp,
                                       IXLPVariable replVar, double vReplTightLo, double vReplTightUp,
                                       double replFactor)
    {
      // Both chains end at the same variable: no rule, the row stays and is built on that variable.
      if (subVar == replVar) return;
      GenLinSubRecord rec = new GenLinSubRecord(subRow,
                                                subVar,  vSubTightLo,  vSubTightUp,
                                                replVar, vReplTightLo, vReplTightUp,
                                                replFactor);
      lin2SubVarToRow.Add(subVar,  rec);
      
      // Remember only the first substitution on each unique replacement variable,
      // so that we are sure to perform a proper disaggregation ...
      if (!lin2ReplVarToSubVar.ContainsKey(replVar))
        lin2ReplVarToSubVar.Add(replVar, rec);

      lin2SubOrder.Add(subVar);

      masterSubTable.Add(subVar, rec);

      subRow.Index = -subRow.Index;
    }

    // Recursively walk down a substitution chain
    protected RuleTerm RecursiveSubstitutionOnVariable(double origCoef, IXLPVariable varToSub, double tightestLoBnd, double tightestUpBnd)
    {

      GenLinSubRecord subEntry = (GenLinSubRecord)lin2SubVarToRow[varToSub];
      if (subEntry == null)
        return new RuleTerm(origCoef, varToSub, tightestLoBnd, tightestUpBnd);

      double coef = subEntry.ReplCoeff*origCoef;

      // Each step maps the running bounds of varToSub onto the next record's replacement variable,
      // as the record maps its own, so the result is the tightest range seen along the chain.
      GenLinSubRecord step = new GenLinSubRecord(subEntry.ElimRow, varToSub, tightestLoBnd, tightestUpBnd,
        subEntry.ReplVar, subEntry.ReplTightLoBnd, subEntry.ReplTightUpBnd, subEntry.ReplCoeff);
      return RecursiveSubstitutionOnVariable(coef, subEntry.ReplVar,
        GPoolPreprocess.BoundedValue(step.ReplTightLowerBound),
        GPoolPreprocess.BoundedValue(step.ReplTightUpperBound));
    }

    // Recursively walk down a substitution chain
    protected RuleTerm RecursiveSubstitutionOnVariable(double origCoef, IXLPVariable varToSub)
    {

      GenLinSubRecord subEntry = (GenLinSubRecord)lin2SubVarToRow[varToSub];
      if (subEntry == null)
        return new RuleTerm(origCoef, varToSub, varToSub.BoundLower, varToSub.BoundUpper);

      double coef = subEntry.ReplCoeff*origCoef;

      return RecursiveSubstitutionOnVariable(coef, subEntry.ReplVar,
        subEntry.ReplTightLowerBound, subEntry.ReplTightUpperBound);
    }

    // Pre-processor identifies general linear equations that can be eliminated
    // and manipulates existing RBAL substitutions to rely only on exogeneous variables
    protected void IdentifyGenLinSubstitutions()
    {
      if (identifyGenLinPass == 0)
      {
        lin2SubVarToRow      = new Hashtable();
        lin2ReplVarToSubVar  = new Hashtable();
        lin2SubOrder         = new ArrayList();
      }
      IXLPMatrix      curMat = origXNLPprob.IMatrix;

      foreach (IXLPEquation eqn in origXNLPprob.IEquationCollection)
      {
        if (IgnoredEquation(eqn))
          continue;
        // Ignore any equations that have been eliminated by prior processing  
        if (eqn.Index<=0)
          continue;

        // Only zero right-hand-side, linear, two-nonzero equalities qualify. A record stores a
        // pure ratio with no constant term.
        if (eqn.NumNZ!=2 || eqn.EqnType != EquationType.Eq || eqn.NumNonLinear !=0)
          continue;

        if (eqn.Rhs != 0.0)
          continue;

        IXLPNonZero firstNz = curMat.RowFrstNonZeroObject(eqn);
        IXLPNonZero secondNz = curMat.RowNextNonZeroObject();

        // If either coefficient is an RBAL collector column, we must SKIP
        // because the substitution would conflict with the RBAL substitution records.

        if (rbalSubVarToSubRecord[firstNz.VariablePtr] != null ||
            rbalSubVarToSubRecord[secondNz.VariablePtr] != null)
        {
          if (logStream != null)
            logStream.WriteLine("Gen-Lin NOT generated involving collector column - Eqn: " +
              eqn.Name + " - " + firstNz.VariablePtr.Name + "|" + secondNz.VariablePtr.Name);
          continue;
        }

        double replFactor;
        // If possible, we want to choose a pairing that does not add any new
        // nonlinearities to the problem when it is performed.  This corresponds to
        // the cases where both variables have the same number of nonlinearities,
        // or one (or maybe both) have no nonlinearities already.

        // Are they already part of a substitution?
        GenLinSubRecord rec = (GenLinSubRecord)lin2SubVarToRow[firstNz.VariablePtr];
        // The same pair is already linked in this direction, so the row is redundant. It is
        // deactivated without adding a rule.
        if (rec != null && rec.ReplVar == secondNz.VariablePtr)
        {
          eqn.Index = -eqn.Index;
          continue;
        }
        rec = (GenLinSubRecord)lin2SubVarToRow[secondNz.VariablePtr];
        if (rec!=null && rec.ReplVar == firstNz.VariablePtr)
        {
          eqn.Index = -eqn.Index;
          continue;
        }

        // Generate a chain back to the original variable in each case ...

        // Simple case - both variables already have the same number of nonlinearities
        if ((firstNz.VariablePtr.NumNonLinear == secondNz.VariablePtr.NumNonLinear))
        {
          // A unit coefficient is preferred for the substituted side, so the factor is just -b or
          // b.
          if ((firstNz.Coefficient == 1.0)||(firstNz.Coefficient == -1.0))
          {
            RuleTerm subTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
            RuleTerm replTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
            replFactor = (-replTerm.Coeff/subTerm.Coeff);
            AddSubstitutionRule(eqn,
              subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
              replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
              replFactor);

          }
          else if ((secondNz.Coefficient == 1.0)||(secondNz.Coefficient == -1.0))
          {
            RuleTerm subTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
            RuleTerm replTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
            replFactor = (-replTerm.Coeff/subTerm.Coeff);
            AddSubstitutionRule(eqn,
              subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
              replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
              replFactor);
          }
          else if (firstNz.Coefficient != 0.0)
          {
            RuleTerm subTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
            RuleTerm replTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
            replFactor = (-replTerm.Coeff/subTerm.Coeff);
            AddSubstitutionRule(eqn,
              subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
              replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
              replFactor);
          }
          else if (secondNz.Coefficient != 0.0)
          {
            RuleTerm subTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
            RuleTerm replTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
            replFactor = (-replTerm.Coeff/subTerm.Coeff);
            AddSubstitutionRule(eqn,
              subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
              replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
              replFactor);
          }
        }
        else
        {
          // Distinct number of nonlinearities - they could both be zero, one
          // could have zero and one nonzero, or they could both be nonzero
          if (firstNz.VariablePtr.NumNonLinear == 0 ||
            secondNz.VariablePtr.NumNonLinear == 0)
          {
            // The variable with no nonlinearities is preferred as the one to substitute, so that
            // no new nonlinear appearances are introduced.
            if (firstNz.VariablePtr.NumNonLinear == 0)
            {
              if (firstNz.Coefficient != 0.0)
              {
                RuleTerm subTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
                RuleTerm replTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
                replFactor = (-replTerm.Coeff/subTerm.Coeff);
                AddSubstitutionRule(eqn,
                  subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                  replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                  replFactor);
              }
              else if (secondNz.Coefficient != 0.0)
              {
                RuleTerm subTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient,  secondNz.VariablePtr);
                RuleTerm replTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient, firstNz.VariablePtr);
                replFactor = (-replTerm.Coeff/subTerm.Coeff);
                AddSubstitutionRule(eqn,
                  subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                  replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                  replFactor);
              }
            }
            else if (secondNz.Coefficient != 0.0)
            {
              RuleTerm subTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient,  secondNz.VariablePtr);
              RuleTerm replTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient, firstNz.VariablePtr);
              replFactor = (-replTerm.Coeff/subTerm.Coeff);
              AddSubstitutionRule(eqn,
                subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                replFactor);
            }
            else if (firstNz.Coefficient != 0.0)
            {
              RuleTerm subTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
              RuleTerm replTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
              replFactor = (-replTerm.Coeff/subTerm.Coeff);
              AddSubstitutionRule(eqn,
                subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                replFactor);
            }
          }
          else
          {
            // Each of these substitutions introduces one or more nonlinearities
            if ((firstNz.Coefficient == 1.0)||(firstNz.Coefficient == -1.0))
            {
              RuleTerm subTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
              RuleTerm replTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
              replFactor = (-replTerm.Coeff/subTerm.Coeff);
              AddSubstitutionRule(eqn,
                subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                replFactor);
            }
            else if ((secondNz.Coefficient == 1.0)||(secondNz.Coefficient == -1.0))
            {
              RuleTerm subTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
              RuleTerm replTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
              replFactor = (-replTerm.Coeff/subTerm.Coeff);
              AddSubstitutionRule(eqn,
                subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                replFactor);
            }
            else if (firstNz.Coefficient != 0.0)
            {
              RuleTerm subTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
              RuleTerm replTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
              replFactor = (-replTerm.Coeff/subTerm.Coeff);
              AddSubstitutionRule(eqn,
                subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                replFactor);
            }
            else if (secondNz.Coefficient != 0.0)
            {
              RuleTerm subTerm = RecursiveSubstitutionOnVariable(secondNz.Coefficient, secondNz.VariablePtr);
              RuleTerm replTerm = RecursiveSubstitutionOnVariable(firstNz.Coefficient,  firstNz.VariablePtr);
              replFactor = (-replTerm.Coeff/subTerm.Coeff);
              AddSubstitutionRule(eqn,
                subTerm.Var,  subTerm.TightestLoBnd,  subTerm.TightestUpBnd,
                replTerm.Var, replTerm.TightestLoBnd, replTerm.TightestUpBnd,
                replFactor);
            }
          }
        }
      }
      ++identifyGenLinPass;
    }

    // Provide debugging outputs to the logstream
    public void DumpRBALSubstitutionTables()
    {
      if (LogStream == null)  return;

      LogStream.WriteLine();
      LogStream.WriteLine("**** Dump of RBAL Substitution Tables ****");
      LogStream.WriteLine();
      IDictionaryEnumerator enumer = rbalSubVarToSubRecord.GetEnumerator();
      enumer.Reset();
      while(enumer.MoveNext())
      {
        LogStream.WriteLine();
        RBALsubRecord rec = (RBALsubRecord)enumer.Value;
        LogStream.WriteLine("RBAL Row: " + rec.RbalEqn.Name +
          " Collector Column to Sub: " + rec.RbalCollVar.Name + " ...");
        foreach (SubstitutionLinearEntry entry in rec.SubEntries.Values)
        {
          LogStream.WriteLine("     Repl Term = " + entry.Coeff.ToString() + " * " + entry.Var.Name);
        }
      }
      LogStream.WriteLine();
      LogStream.WriteLine();
      LogStream.WriteLine("**** Dump of RBAL Variable Substitution Matrix ****");
      LogStream.WriteLine();
      enumer = rbalReplVarToEntryTable.GetEnumerator();
      enumer.Reset();
      while(enumer.MoveNext())
      {
        LogStream.WriteLine();
        LogStream.WriteLine("RBAL Repl Var: " + ((IXLPVariable)enumer.Key).Name + " ...");
        ArrayList replEntryList = (ArrayList)enumer.Value;
        foreach (SubstitutionLinearEntry entry in replEntryList)
        {
          LogStream.WriteLine("     Repl Term = " + entry.Coeff.ToString() + " * " + entry.Var.Name);
        }
      }
      LogStream.WriteLine();
    }

    // Provide debugging outputs to the logstream
    public void DumpGenLinSubstitutionTables()
    {
      if (LogStream == null)  return;

      LogStream.WriteLine();
      LogStream.WriteLine("**** Dump of General Linear Substitution Tables ****");
      LogStream.WriteLine();
      IDictionaryEnumerator enumer = lin2SubVarToRow.GetEnumerator();
      enumer.Reset();
      while(enumer.MoveNext())
      {
        LogStream.WriteLine();
        GenLinSubRecord rec = (GenLinSubRecord)enumer.Value;
        LogStream.WriteLine("Elim Row: " + rec.ElimRow.Name + " Sub Var: " + rec.SubVar.Name + " / Repl Var: " + rec.ReplVar.Name + " ReplFactor = " + rec.ReplCoeff);
      }
      LogStream.WriteLine();
      LogStream.WriteLine();
      LogStream.WriteLine("**** General Linear Substitution Order ****");
      LogStream.WriteLine();
      foreach (IXLPVariable var in lin2SubOrder)
      {
        LogStream.WriteLine();
        LogStream.WriteLine("    " + var.Name);
      }
      LogStream.WriteLine();
    }

    // Provide debugging outputs to the logstream
    protected void DumpMasterSubTable()
    {
      LogStream.WriteLine();
      LogStream.WriteLine("**** Dump of Master Substitution Table ****");
      LogStream.WriteLine();
      foreach(object sub in masterSubTable.Values)
      {
        LogStream.WriteLine();
        if (sub is RBALsubRecord)
        {
          RBALsubRecord rec = (RBALsubRecord)sub;
          LogStream.WriteLine("RBAL Row: " + rec.RbalEqn.Name +
            " Collector Column to Sub: " + rec.RbalCollVar.Name + " ...");
        }
        else
        {
          GenLinSubRecord rec = (GenLinSubRecord)sub;
          LogStream.WriteLine("Elim Row: " + rec.ElimRow.Name +
            " Sub Var: " + rec.SubVar.Name + " / Repl Var: " + rec.ReplVar.Name + " ReplFactor = " + rec.ReplCoeff);
        }
      }
      LogStream.WriteLine();
    }

    // Go back through the general linear substitutions and change coefficients to reflect reality
    protected void UpdateMasterSubTable()
    {
      // Replacements are collected first and written after the loop, because changing a Hashtable
      // while enumerating it throws InvalidOperationException.
      ArrayList newEntries = new ArrayList();
      IDictionaryEnumerator enumer = masterSubTable.GetEnumerator();
      enumer.Reset();
      while(enumer.MoveNext())
      {
        if (enumer.Value is GenLinSubRecord)
        {
          GenLinSubRecord rec = (GenLinSubRecord)enumer.Value;
          // Resolves each rule to its final non-substituted variable. Example: x = 2*y and y = 3*z
          // become x = 6*z.
          RuleTerm newRule = RecursiveSubstitutionOnVariable(1.0, rec.SubVar);
          newEntries.Add(new GenLinSubRecord(rec.ElimRow, rec.SubVar, rec.SubTightLoBnd, rec.SubTightUpBnd,
            newRule.Var, newRule.TightestLoBnd, newRule.TightestUpBnd, newRule.Coeff));
        }
      }
      foreach(GenLinSubRecord rec in newEntries)
      {
        masterSubTable[rec.SubVar] = rec;
      }
    }
				/// <summary>
				/// This function narrows the upper and lower bounds on the remaining
				/// variables in the compact model where the upper and lower bounds have
				/// been tightened because of their appearance on equations that were
				/// removed by substitution and their movement to the variables bounds.
				/// </summary>
    public void ProcessTightestReplacementVarBounds()
    {
      IDictionaryEnumerator enumer = masterSubTable.GetEnumerator();
      enumer.Reset();
      while(enumer.MoveNext())
      {
        if (enumer.Value is GenLinSubRecord)
        {
          GenLinSubRecord rec = (GenLinSubRecord)enumer.Value;
          IXLPVariable transReplVar = origVarIdx2TrfVar[rec.ReplVar.Index];

          // Bounds only ever narrow here, because Max is taken with the existing lower bound and
          // Min with the existing upper bound.
          transReplVar.BoundLower = GPoolPreprocess.BoundedValue(Math.Max(transReplVar.BoundLower, rec.ReplTightLowerBound));
          transReplVar.BoundUpper = GPoolPreprocess.BoundedValue(Math.Min(transReplVar.BoundUpper, rec.ReplTightUpperBound));
        }
      }
    }

    protected void FinalizeTransformations()
    {
      // The collection is processed first so that the NumNZ values are current before empty
      // columns are chosen.
      transXNLPprob.ProcessFullCollection();

      // Remove columns with zero NZ
      ArrayList zeroCols = new ArrayList();
      foreach (IXLPVariable var in transXNLPprob.IVariableCollection)
      {
        if (var.NumNZ == 0)
          zeroCols.Add(var);
      }
      foreach (IXLPVariable var in zeroCols)
      {
        transXNLPprob.IVariableCollection.RemoveVariable(var);
      }

      // Processed again so that the collection reflects the removed columns.
      transXNLPprob.ProcessFullCollection();

      // Go through and reset the inactive columns back to active status ...
      foreach (IXLPEquation eqn in origXNLPprob.IEquationCollection)
      {
        if (eqn.Index < 0)
          eqn.Index = (-eqn.Index);
      }
      foreach (IXLPVariable var in origXNLPprob.IVariableCollection)
      {
        if (var.Index < 0)
          var.Index = (-var.Index);
      }
    }

    // Provide debugging outputs to the logstream
    public void DumpTransformedOriginalProblem()
    {
      transXNLPprob.ProcessFullCollection();
      transXNLPprob.DisplayHeading(LogStream);
      transXNLPprob.AlgebraicDisplay(LogStream);
    }
    #endregion
    /// <summary>
    /// Runs the identify passes on the original (RBAL and general linear substitutions, as the
    /// switches say), then builds TransformedXNLPProblem from the original with the
    /// substitutions applied. With bInitialCR no pass runs and the target is a plain copy.
    /// </summary>
    public void PerformTransformationSuite(bool bInitialCR)
    {
      // A target that is missing or already holds a copy from an earlier run is started afresh.
      if (transXNLPprob == null || transXNLPprob.NumVariables != 0 || transXNLPprob.NumEquations != 0)
        InitializeTargetXNLP();

      // The identify passes create their tables only on pass 0, and the general linear pass reads
      // the RBAL tables even when no RBAL pass ran.
      identifyRBALPass = 0;
      identifyGenLinPass = 0;
      rbalSubVarToSubRecord = new Hashtable();
      rbalRowToSubRecord = new Hashtable();
      rbalReplVarToEntryTable = new Hashtable();

      PrepareTargetXNLPForTransformations();
      if (!bInitialCR)
      {
        if (PerformRBALSubstitutions != 0)
        {
          IdentifyRBALSubstitutions();
          if (TraceLevel > 0) DumpRBALSubstitutionTables();
        }
        if (PerformGeneralLinearSubstitutions != 0)
        {
          IdentifyGenLinSubstitutions();
          RefreshRbalSubstitutionsForGenLin();
          UpdateMasterSubTable();
          if (TraceLevel > 0)
          {
            DumpGenLinSubstitutionTables();
            DumpMasterSubTable();
          }
        }
      }

      BuildTransformedProblem();

      if (!bInitialCR && PerformGeneralLinearSubstitutions != 0)
        ProcessTightestReplacementVarBounds();
      FinalizeTransformations();
    }

    /// <summary>
    /// Copies the original into the target: every variable that is not substituted, every row
    /// that is still active (positive Index), and each row's linear and product terms with the
    /// substituted variables replaced by their replacement terms.
    /// </summary>
    protected void BuildTransformedProblem()
    {
      IXLPModelBuilder mdBuilder = transXNLPprob.GetModelBuilderIntf();
      origVarIdx2TrfVar = new IXLPVariable[origXNLPprob.NumVariables + 1];
      origEqnIdx2TrfEqn = new IXLPEquation[origXNLPprob.NumEquations + 1];

      foreach (IXLPVariable var in origXNLPprob.IVariableCollection)
      {
        if (masterSubTable.ContainsKey(var))
          continue;
        origVarIdx2TrfVar[var.Index] = GPoolPreprocess.CopyVariable(mdBuilder, var);
      }

      IXLPMatrix curMat = origXNLPprob.IMatrix;
      foreach (IXLPEquation eqn in origXNLPprob.IEquationCollection)
      {
        // Rows eliminated by the identify passes carry a negated Index.
        if (eqn.Index <= 0)
          continue;
        IXLPEquation tEqn = (IXLPEquation)eqn.Clone();
        transXNLPprob.IEquationCollection.AddEquationObject(tEqn);
        origEqnIdx2TrfEqn[eqn.Index] = tEqn;

        // Several terms may land on one kept variable; the builder adds them up on its nonzero.
        IXLPNonZero nz = curMat.RowFrstNonZeroObject(eqn);
        while (nz != null)
        {
          if (nz.NumNonLinear == 0 || nz.Coefficient != 0)
          {
            foreach (RuleTerm term in ResolveSubstitutedVariable(nz.VariablePtr, nz.Coefficient))
              mdBuilder.MakeAddLinearNonZeroNew(tEqn, origVarIdx2TrfVar[term.Var.Index], term.Coeff);
          }
          nz = curMat.RowNextNonZeroObject();
        }
      }

      foreach (IXLPNonLinearity nonLin in origXNLPprob.INonLinearityCollection)
      {
        if (nonLin.EquationPtr.Index <= 0)
          continue;

        // A product expands into one product per combination of replacement terms of its
        // variable entries, e.g. C*Q with C = 2*A - B gives 2*A*Q and -B*Q.
        ArrayList prodCoefs = new ArrayList();
        ArrayList prodVars = new ArrayList();
        prodCoefs.Add(nonLin.FrstNLConst().Value);
        prodVars.Add(new ArrayList());
        for (IXLPVariable var = nonLin.FrstVar(); var != null; var = nonLin.NextVar())
        {
          if (masterSubTable.ContainsKey(var) && nonLin.NlrType != (short)XLPNLRType.Product)
            throw new Exception("Non Product type nonlinearity with a substitution variable");
          ArrayList terms = ResolveSubstitutedVariable(var, 1.0);
          ArrayList newCoefs = new ArrayList();
          ArrayList newVars = new ArrayList();
          for (int i = 0; i < prodCoefs.Count; i++)
          {
            foreach (RuleTerm term in terms)
            {
              ArrayList vars = new ArrayList((ArrayList)prodVars[i]);
              vars.Add(term.Var);
              newCoefs.Add((double)prodCoefs[i] * term.Coeff);
              newVars.Add(vars);
            }
          }
          prodCoefs = newCoefs;
          prodVars = newVars;
        }

        for (int i = 0; i < prodCoefs.Count; i++)
        {
          IXLPNonLinearity nlnClone = ((IXLPNonLinearityList)transXNLPprob.INonLinearModel).CreateNonLinearityObject(nonLin.NlrType);
          nlnClone.EquationPtr = origEqnIdx2TrfEqn[nonLin.EquationPtr.Index];
          foreach (IXLPVariable var in (ArrayList)prodVars[i])
            nlnClone.AddVariableObject(origVarIdx2TrfVar[var.Index]);
          // The first constant is the product coefficient; any later constants are copied as they are.
          nlnClone.AddNLConstantObject((double)prodCoefs[i]);
          nonLin.FrstNLConst();
          for (IXLPNLConstant nlcst = nonLin.NextNLConst(); nlcst != null; nlcst = nonLin.NextNLConst())
            nlnClone.AddNLConstantObject(nlcst.Value);
          mdBuilder.AddNonLinearity(nlnClone);
        }
      }

      if (origXNLPprob.ObjectiveRow != null && origXNLPprob.ObjectiveRow.Index > 0)
        transXNLPprob.ObjectiveRow = origEqnIdx2TrfEqn[origXNLPprob.ObjectiveRow.Index];
      if (origXNLPprob.ObjectiveVar != null)
        transXNLPprob.ObjectiveVar = origVarIdx2TrfVar[origXNLPprob.ObjectiveVar.Index];

      transXNLPprob.ProcessFullCollection();
    }

    /// <summary>
    /// Expands coef * var into terms on variables that are kept: a general linear substituted
    /// variable becomes its ReplCoeff * ReplVar, and an RBAL collector the sum of its
    /// SubEntries, each followed down further substitutions.
    /// </summary>
    protected ArrayList ResolveSubstitutedVariable(IXLPVariable var, double coef)
    {
      ArrayList terms = new ArrayList();
      object sub = masterSubTable[var];
      if (sub is GenLinSubRecord)
      {
        GenLinSubRecord rec = (GenLinSubRecord)sub;
        terms.AddRange(ResolveSubstitutedVariable(rec.ReplVar, coef * rec.ReplCoeff));
      }
      else if (sub is RBALsubRecord)
      {
        foreach (SubstitutionLinearEntry entry in ((RBALsubRecord)sub).SubEntries.Values)
          terms.AddRange(ResolveSubstitutedVariable(entry.Var, coef * entry.Coeff));
      }
      else
      {
        terms.Add(new RuleTerm(coef, var, var.BoundLower, var.BoundUpper));
      }
      return terms;
    }
  }
}
