/*
 * Declares the steps that turn a source nonlinear problem into convex relaxation structures. These
 * collect unique product, bilinear and trilinear terms and build collateralization maps. They then
 * transform nonlinear rows, construct RLT rows and convex envelopes, and form a minimum
 * infeasibility version. Most collecting and constructing steps have a matching Dump method.
 */
using PimsGOxlp;
using System.IO;

namespace PimsGOalgorithm
{
    public interface IGPoolPreprocess
    {
        IXLPMgr XNLPSourceProblem { get; set; }
        /// <summary>
        /// Both structure sets are get-only, so callers can read them but not replace them.
        /// </summary>
        OriginalNLPStructures OrigNLPStructures { get; }
        ConvexRlxStructures ConvexRlxStructures { get; }
        StreamWriter LogStream { get; set; }
        void CollectUniqueProductTerms();

        void CollectUniqueBilinearTerms();
        void DumpUniqueBilinearTermsCollection();

        void CollectUniqueTrilinearTerms();
        void DumpUniqueTrilinearTermsCollection();

        void CollectBuildCollateralizationMaps();
        void DumpBilinearTermRowsCollections();

        void InitializeConvexRelaxationStructures();
        void DumpConvexRelaxationStructures();

        void TransformOriginalNonlinearRows();

        void ConstructCnvxRlxRLTRows();
        void ConstructAllConvexEnvelopes();
        void ConstructOriginalTermConvexEnvelopes();
        void ConstructRLTConvexEnvelopes();
        void DumpConvexRelaxationProblem();
        void CreateMinInfeasFormOfConvexRelaxation();

        void IdentifyCollectorColumnRows();
    }// end of Interface IGPoolPreprocess
}
