/*
 * Represents a product of two variables, one in the X role and one in the Q role, whose names and
 * indices live in BilinearityBase. Bilinearity adds a coefficient, the equation the term sits in,
 * the source non-linearity and a link to a UniqueBilinearity parent. Its main constructor walks
 * the non-linearity's unique variables and assigns roles by name prefix and index, while the other
 * constructors take the roles as given. Equality compares the two indices role by role; the hash
 * code combines the two names.
 */
using System;
using System.Threading;
using PimsGOxlp;

namespace PimsGOalgorithm
{
    public class Bilinearity : BilinearityBase
    {
        protected double termCoefficient;
        protected IXLPEquation termRow;
        protected IXLPNonLinearity xnlpNonLinearity;
        protected UniqueBilinearity uniqueParent;
        /// <summary>
        /// Construct Bilinearity instance from a non-linearity with product term.
        /// </summary>
        /// <param name="biLinearTerm">Non-linearity with product term.</param>
        public Bilinearity(IXLPNonLinearity biLinearTerm)
        {
            // Setting the UI culture makes resource lookups, such as the Strings message thrown
            // below, follow the thread's culture.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            IXLPVariable xnlpVar = biLinearTerm.FrstUniqueVar();
            while (xnlpVar != null)
            {
                // A name starting with 'Q' is a Q candidate unless its next three characters are
                // "VBL" or "WBL"; every other variable goes to the else branch below.
                if (xnlpVar.Name[0] == 'Q' && !((xnlpVar.Name[1] == 'V' || xnlpVar.Name[1] == 'W') && (xnlpVar.Name[2] == 'B') && (xnlpVar.Name[3] == 'L')))
                {
                    //Found a Q prefixed variable not QVBL or QWBL
                    if (QVarIndex != -1)
                    {
                        //Name ends in "i"
                        if (QVarName.EndsWith("i"))
                        {
                            // If the Q held so far has a name ending in "i", it is demoted to X
                            // and the newly seen variable takes Q.
                            XVarName = QVarName;
                            XVarIndex = QVarIndex;
                            XVar = QVar;
                            QVarName = xnlpVar.Name;
                            QVarIndex = xnlpVar.Index;
                            QVar = xnlpVar;
                        }
                        else if (xnlpVar.Index < QVarIndex)
                        {
                            // Otherwise the lower index becomes X. Example: QA with index 5 is
                            // held, then QB with index 3 arrives; since 3 < 5, QB becomes X and QA
                            // keeps Q.
                            XVarName = xnlpVar.Name;
                            XVarIndex = xnlpVar.Index;
                            XVar = xnlpVar;
                        }
                        else
                        {
                            // The newer Q candidate has the higher index, so it takes Q and the
                            // old Q moves to X; any earlier X is discarded.
                            XVarName = QVarName;
                            XVarIndex = QVarIndex;
                            XVar = QVar;
                            QVarName = xnlpVar.Name;
                            QVarIndex = xnlpVar.Index;
                            QVar = xnlpVar;
                        }
                    }
                    else
                    {
                        QVarName = xnlpVar.Name;
                        QVarIndex = xnlpVar.Index;
                        QVar = xnlpVar;
                    }
                }
                else
                {
                    // The first variable not prefixed by Q fills an empty X role.
                    if (XVarIndex < 0)
                    {
                        XVarName = xnlpVar.Name;
                        XVarIndex = xnlpVar.Index;
                        XVar = xnlpVar;
                    }
                    else if (xnlpVar.Name.StartsWith("QVBL") || xnlpVar.Name.StartsWith("QWBL"))
                    {
                        //previous X variable is being treated as Q variable
                        QVarName = XVarName;
                        QVarIndex = XVarIndex;
                        QVar = XVar;
                        // The QVBL/QWBL variable takes the X role.
                        XVarName = xnlpVar.Name;
                        XVarIndex = xnlpVar.Index;
                        XVar = xnlpVar;
                    }
                    else
                    {
                        //current X variable is being treated as the secondary bilinear variable.
                        QVarName = xnlpVar.Name;
                        // Any earlier Q holder is overwritten, not moved, so with several plain
                        // variables the last one seen ends as Q.
                        QVarIndex = xnlpVar.Index;
                        QVar = xnlpVar;
                    }
                }

                xnlpVar = biLinearTerm.NextUniqueVar();
            }

            // Both roles must be filled, or the constructor fails with the term text appended.
            // Example: a term whose only unique variable is "QA" sets Q but leaves X at -1 and
            // throws.
            if (QVarIndex < 0 || XVarIndex < 0)
            {
                throw (new Exception(Strings.BilinearityNotIdentifyRolesInVars + biLinearTerm.TermString));
            }
            else
            {
                xnlpNonLinearity = biLinearTerm;
                // The coefficient is taken from the first non-linear constant of the term.
                Coefficient = biLinearTerm.FrstNLConst().Value;
            }
        }
        /// <summary>
        /// Assigns roles directly, skipping the name rules, and records the equation holding the
        /// term and its coefficient.
        /// </summary>
        public Bilinearity(IXLPVariable xVar, IXLPVariable qVar, IXLPEquation pTermEqn, double coeff)
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            QVar = qVar;
            QVarName = qVar.Name;
            QVarIndex = qVar.Index;
            XVar = xVar;
            XVarName = xVar.Name;
            XVarIndex = xVar.Index;
            TermRow = pTermEqn;
            Coefficient = coeff;

        }

        /// <summary>
        /// Same role assignment with no equation and a zero coefficient.
        /// </summary>
        public Bilinearity(IXLPVariable xVar, IXLPVariable qVar)
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            QVar = qVar;
            QVarName = qVar.Name;
            QVarIndex = qVar.Index;
            XVar = xVar;
            XVarName = xVar.Name;
            XVarIndex = xVar.Index;
            TermRow = null;
            Coefficient = 0;

        }

        /// <summary>
        /// Coefficient attribute setter and getter.
        /// </summary>
        public double Coefficient
        {
            get { return termCoefficient; }
            set { termCoefficient = value; }
        }
        public IXLPEquation TermRow
        {
            get { return termRow; }
            set { termRow = value; }
        }
        public IXLPNonLinearity XnlpNonLinearity
        {
            get { return xnlpNonLinearity; }
            set { xnlpNonLinearity = value; }
        }
        public UniqueBilinearity UniqueParent
        {
            get { return uniqueParent; }
            set { uniqueParent = value; }
        }
    }

    public class BilinearityBase : IBilinearity
    {
        protected string XName;
        protected IXLPVariable oXVar;
        protected string QName;
        protected IXLPVariable oQVar;
        /// <summary>
        /// -1 marks an unassigned role; the main constructor relies on it to detect a missing
        /// variable.
        /// </summary>
        protected int XIndex = -1;
        protected int QIndex = -1;

        public BilinearityBase()
        {
        }

        public int XVarIndex
        {
            get { return XIndex; }
            set { XIndex = value; }
        }
        public string XVarName
        {
            get { return XName; }
            set { XName = value; }
        }
        public IXLPVariable XVar
        {
            get { return oXVar; }
            set { oXVar = value; }
        }
        public int QVarIndex
        {
            get { return QIndex; }
            set { QIndex = value; }
        }
        public string QVarName
        {
            get { return QName; }
            set { QName = value; }
        }
        public IXLPVariable QVar
        {
            get { return oQVar; }
            set { oQVar = value; }
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so swapping the two names gives the same hash.
            return XName.GetHashCode() ^ QName.GetHashCode();
        }


        public override bool Equals(object o)
        {
            if (o is BilinearityBase)
            {
                BilinearityBase bil = (BilinearityBase)o;
                // Names, coefficients and rows are ignored. An instance with X and Q swapped is
                // not equal, because the indices are compared role by role.
                if (bil.XVarIndex == XVarIndex && bil.QVarIndex == QVarIndex)
                {
                    return true;
                }
            }
            return false;

        }
        public override string ToString()
        {
            // Example: X "XA" and Q "QB" print as "XA * QB".
            return (XVarName + " * " + QVarName);
        }
    }
}
