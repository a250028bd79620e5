namespace SBXMLCore
{
	/// <summary>Tells whether the parser accepts the character.</summary>
	public delegate bool TElXMLValidationFunc(char C);
}
