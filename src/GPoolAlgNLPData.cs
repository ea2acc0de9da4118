/*
 * Holds NLP state for the pool algorithm: an objective bound, the current initial point and
 * updated lower and upper bound arrays, a name sublist, and references to a working and an
 * original XLP manager. UpdateBestPoint copies the current arrays into a best-so-far snapshot.
 */
using System;
using PimsGOxlp;

namespace PimsGOalgorithm
{

	public class GPoolAlgNLPData
	{
		protected double nlpObjBound;

	// Initial point/update vbl bnd data members.

		protected double[] iniPtUpdateArray;
		protected double[] updLoBndsArray;
		protected double[] updUpBndsArray;
		protected string[] origNLPVnameSublistArr;

	// Best update state data members

		protected double[] bestIniPtArray;
		protected double[] bestLoBndsArray;
		protected double[] bestUpBndsArray;

		private IXLPMgr workingNLP;
		private IXLPMgr originalNLP;

		public double NLPObjBound
		{ get { return nlpObjBound;  } set { nlpObjBound = value; } }

		public double[] InitialPtUpdateArray
		{ get { return iniPtUpdateArray;  } set { iniPtUpdateArray = value; } }

		public double[] UpdatedLowerBoundsArray
		{ get { return updLoBndsArray;  } set { updLoBndsArray = value; } }

		public double[] UpdatedUpperBoundsArray
		{ get { return updUpBndsArray;  } set { updUpBndsArray = value; } }

		public string[] OriginalNLPVnameSubListArray
		{ get { return origNLPVnameSublistArr;  } set { origNLPVnameSublistArr = value; } }

		public double[] BestInitialPtArray
		{ get { return bestIniPtArray;  } set { bestIniPtArray = value; } }

		public double[] BestLowerBoundsArray
		{ get { return bestLoBndsArray;  } set { bestLoBndsArray = value; } }

		public double[] BestUpperBoundsArray
		{ get { return bestUpBndsArray;  } set { bestUpBndsArray = value; } }

	// Unique to this member

		public void UpdateBestPoint()
		{
			// The best arrays are allocated once, all sized from iniPtUpdateArray. The three
			// update arrays must therefore be set first, and the bound arrays must be no longer
			// than it, or CopyTo throws.
			if(bestIniPtArray == null)
			{
				int n = iniPtUpdateArray.Length;

			// storage allocated only once and equal to NLP FULL size

				bestIniPtArray = new double[n];
				bestUpBndsArray = new double[n];
				bestLoBndsArray = new double[n];
			}

			// Values are copied rather than referenced, so later changes to the update arrays do
			// not alter the saved best point.
			iniPtUpdateArray.CopyTo(bestIniPtArray,0);
			updLoBndsArray.CopyTo(bestLoBndsArray,0);
			updUpBndsArray.CopyTo(bestUpBndsArray,0);
		}

	// XLP structures

		public IXLPMgr XLPWorkingNLP
		{ get { return workingNLP; } set { workingNLP = value; } }

		public IXLPMgr XLPOriginalNLP
		{ get { return originalNLP; } set { originalNLP = value; } }

	}
}
