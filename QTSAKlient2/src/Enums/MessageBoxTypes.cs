namespace QTSAKlient2.Enums
{
	/// <summary>
	/// Enum for different types of message boxes, options: Information, warning, error, question, okcancel
	/// </summary>
	public enum MessageBoxTypes
	{
		/// <summary>
		/// Values follow declaration order starting at 0, so inserting a member shifts the ones
		/// after it.
		/// </summary>
		Information,
		Warning,
		Error,
		Question,
		OkCancel,
	}
}
