/*
 * Keeps the target variable's upper or lower bound equal to the bound source's matching bound
 * squared, times the other source's matching bound, passed through GPoolPreprocess.BoundedValue.
 * It derives from BilinearWBoundUpdate and overrides SetTargetBound. The constructor records the
 * variables and the bound side, then computes and applies the target bound once. It then copies
 * the resulting input and term values into the initial and previous fields.
 */
using PimsGOxlp;

namespace PimsGOalgorithm
{
    public class XQQTrilinearWBoundUpdate : BilinearWBoundUpdate
    {
        public XQQTrilinearWBoundUpdate(BoundUpdateType bndUpdType, IXLPVariable boundSrcVar,
            IXLPVariable otherSrcVar, IXLPVariable targetVar)
        {
            typeOfBoundUpdate = bndUpdType;
            sourceXLPVar = boundSrcVar;
            targetXLPVar = targetVar;
            otherSourceVar = otherSrcVar;

            // Any type other than BoundUpper, including BoundBoth and BoundNone, is handled as a
            // lower bound update.
            if(bndUpdType == BoundUpdateType.BoundUpper)
            {
                targElemType = MatrixElementType.VariableUpperBound;
            }
            else
            {
                targElemType = MatrixElementType.VariableLowerBound;
            }

            // Must run before the copies below, because it is what sets inputValue and termValue.
            SetTargetBound();

            // handle derived class initial values
            inputPrevValue = inputValue;
            inputInitValue = inputValue;
            termInitValue = termValue;
            termPrevValue = termValue;
        }
        protected override void SetTargetBound()
        {
            if (typeOfBoundUpdate == BoundUpdateType.BoundUpper)
            {
                inputValue = sourceXLPVar.BoundUpper;
                // Example: a source upper bound of 2 and another upper bound of 3 give 2 * 2 * 3 =
                // 12 before BoundedValue.
                termValue = GPoolPreprocess.BoundedValue(inputValue * inputValue * otherSourceVar.BoundUpper);
                targetXLPVar.BoundUpper = termValue;
            }
            else
            {
                inputValue = sourceXLPVar.BoundLower;
                termValue = GPoolPreprocess.BoundedValue(inputValue * inputValue * otherSourceVar.BoundLower);
                targetXLPVar.BoundLower = termValue;
            }

        }//end of method SetTargetBound
    }
}
