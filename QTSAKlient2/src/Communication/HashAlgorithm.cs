namespace QTSAKlient2.Communication
{
	/// <summary>
	/// Enumerator of possible alforithm with length of message digest 
	/// </summary>
	public enum HashAlgorithm
	{
		/// <summary>
		/// Names give the digest size in bits; values follow declaration order starting at 0.
		/// </summary>
		SHA256,
		SHA384,
		SHA512
	}
}
