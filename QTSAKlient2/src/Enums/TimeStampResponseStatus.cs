namespace QTSAKlient2.Enums
{
	using System.ComponentModel;

	/// <summary>
	/// Enum for time stamp response status
	/// Set description for authentificate
	/// </summary>
	public enum TimeStampResponseStatus
	{
		/// <summary>
		/// The Czech descriptions are the text shown for each status; the member order matches the
		/// PKIStatus values 0 to 5 defined for time-stamp responses, so keep it.
		/// </summary>
		[Description("Časové razítko vydáno")]
		Granted,

		[Description("Časové razítko vydáno s modifikacemi")]
		GrantedWithMods,

		[Description("Vydání časového razítka zamítnuto")]
		Rejected,

		[Description("Čekání na vydání razítka")]
		Waiting,

		[Description("Varování o nastávajícím odvoláním časového razítka")]
		RevocationWarning,

		[Description("Upozornění o výskytu odvolání časového razítka")]
		RevocationNotification
	}
}
