/*
 * Sets one bound of a target variable to the product of the matching bound of three source
 * variables: upper bounds give the upper bound, lower bounds give the lower bound. The constructor
 * chooses the bound kind, then calls SetTargetBound once. It then records the source bound and the
 * product as both the initial and the previous values.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for TrilinearWBoundUpdate.
	/// </summary>
	public class TrilinearWBoundUpdate : BilinearWBoundUpdate
	{
		protected IXLPVariable otherSourceVar1;
		protected IXLPVariable otherSourceVar2;

		public TrilinearWBoundUpdate( BoundUpdateType bndUpdType, IXLPVariable boundSrcVar, 
							IXLPVariable otherSrcVar1, IXLPVariable otherSrcVar2, IXLPVariable targetVar )
		{
			typeOfBoundUpdate = bndUpdType;
			sourceXLPVar = boundSrcVar;			
			targetXLPVar = targetVar;
			otherSourceVar1 = otherSrcVar1;
			otherSourceVar2 = otherSrcVar2;
			if( bndUpdType == BoundUpdateType.BoundUpper )
				targElemType = MatrixElementType.VariableUpperBound;
			else
				targElemType = MatrixElementType.VariableLowerBound;
			// Must run before the four copies below, because it fills inputValue and termValue,
			// which they snapshot.
			SetTargetBound();
			inputPrevValue = inputValue;
			inputInitValue = inputValue;
			termInitValue = termValue;
			termPrevValue = termValue;
		}

		protected override void SetTargetBound()
		{
			if( typeOfBoundUpdate ==  BoundUpdateType.BoundUpper )
			{
				inputValue = sourceXLPVar.BoundUpper;
				// Example: source upper 2 and other uppers 3 and 4 give 24, which passes through
				// GPoolPreprocess.BoundedValue before it is written as the target's upper bound.
				termValue = GPoolPreprocess.BoundedValue( inputValue * otherSourceVar1.BoundUpper * otherSourceVar2.BoundUpper );
				targetXLPVar.BoundUpper = termValue;
			}
			else
			{
				inputValue = sourceXLPVar.BoundLower;
				// Uses only the three lower bounds, never mixing in any upper bound.
				termValue = GPoolPreprocess.BoundedValue( inputValue * otherSourceVar1.BoundLower * otherSourceVar2.BoundLower );
				targetXLPVar.BoundLower = termValue;
			}
		}

	}
}
