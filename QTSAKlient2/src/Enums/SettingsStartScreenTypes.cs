namespace QTSAKlient2.Enums
{
	/// <summary>
	/// Indication which part to show first when opening settings window
	/// </summary>
	public enum SettingsStartScreenTypes
	{
		/// <summary>
		/// Values follow declaration order starting at 0; BasicSettings is the default value.
		/// </summary>
		BasicSettings,
		TsaSettings,
		AtsaSettings
	}
}
