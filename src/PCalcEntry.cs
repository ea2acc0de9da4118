namespace PimsGOalgorithm
{
	/// <summary>
	/// Summary description for PCalcEntry.
	/// </summary>
	public class PCalcEntry
	{
		private string srcID;
		private string targID;
		private string propID;
		/// <summary>
		/// The A factor defaults to 1, but every constructor sets it, so the default never takes
		/// effect.
		/// </summary>
		private double aFactor = 1.0;
		private double bFactor;
		/// <summary>
		/// The entry stores the factors of V = A * x + B, which map a source stream property x onto
		/// the target stream.
		/// </summary>
		public PCalcEntry(string sID, string tID, string pID, double aFact, double bFact)
		{
			srcID = sID;
			targID = tID;
			propID = pID;
			aFactor = aFact;
			bFactor = bFact;
		}

		/// <summary>
		/// SourceStrmID is the identification string of the source steam for the 
		/// property calculation factors
		/// </summary>
		public string SourceStrmID
		{
			get
			{
				return srcID;
			}
			set
			{
				srcID = value;
			}
		}

		/// <summary>
		/// TargetStrmID is the target stream identification string to which
		/// the property precalculated from the source steam is mixed
		/// </summary>
		public string TargetStrmID
		{
			get
			{
				return targID;
			}
			set
			{
				targID = value;
			}
		}

		/// <summary>
		/// PropertyID is the identification string of the target stream's property
		/// </summary>
		public string PropertyID
		{
			get
			{
				return propID;
			}
			set
			{
				propID = value;
			}
		}

		/// <summary>
		/// AFactor is the first factor for the quality equation V = A * x + B
		/// for source stream property x.
		/// </summary>
		public double AFactor
		{
			get
			{
				return aFactor;
			}
			set
			{
				aFactor = value;
			}
		}

		/// <summary>
		/// BFactor is the second factor for the property calculation equation
		/// Property value = A * x + B
		/// </summary>
		public double BFactor
		{
			get
			{
				return bFactor;
			}
			set
			{
				bFactor = value;
			}
		}

		/// <summary>
		/// EvaluateProperty evaluates the property value for the provided source
		/// stream property value and calculation factors contained in this
		/// </summary>
		/// <param name="srcPropVal">srcPropVal is the source stream property value</param>
		/// <returns>evaluated stream property for the target stream based on the source stream property</returns>
		public double EvaluateProperty(double srcPropVal)
		{
			// With A of 0.9, B of 2 and a source value of 10, the result is 11.
			return (AFactor * srcPropVal + BFactor);
		}




	}
}
