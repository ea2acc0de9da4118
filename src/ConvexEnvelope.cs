using PimsGOxlp;

namespace PimsGOalgorithm
{
	/// <summary>
	/// Structure for containing LWR SA convex envelopes
	/// </summary>
	public class ConvexEnvelope
	{
		#region Data Members here
		protected WVariable wVarSource; //source W variable object
		#endregion Data Members here

		#region Interface Implementation here
		public ConvexEnvelope(WVariable wVar)
		{
			wVarSource = wVar;
		}
		#endregion Interface Implementation here

        #region Virtual Method Implementation goes here
		#endregion Virtual Method Implementation goes here

		#region Base Class Implementation Goes Here
		public WVariable WVar
		{
			get{return wVarSource;}
		}
		#endregion Base Class Implementation goes Here
	}
}
