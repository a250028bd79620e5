namespace SBConstants
{
	public sealed partial class __Global
	{
		/// <summary>The result code of a call that succeeded.</summary>
		public const int SB_ERROR_SUCCESS = 0;
	}
}
