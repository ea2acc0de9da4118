/*
 * Pairs an equation row with a list of nonlinearities. The constructor leaves both unset; the row
 * has a setter, while the list has only a getter and this class never creates it.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for NonLinearTerm.
	/// </summary>
	public class NonLinearTerm
	{
        protected IXLPEquation termRow;
        protected System.Collections.ArrayList xnlpNonLinearityList;

        public NonLinearTerm()
        {
        }

        public IXLPEquation TermRow
        {
            get
            {
                return termRow;
            }
            set
            {
                termRow = value;
            }
        }

        public System.Collections.ArrayList NonLinearityList
        {
            get
            {
                return xnlpNonLinearityList;
            }
        }
	}
}
