namespace QTSAKlient2.ViewModels
{
	/// <summary>
	/// Command to be done
	/// </summary>
	public delegate void ToExecute();

	/// <summary>
	/// Command to be done
	/// </summary>
	/// <param name="param">command parameter</param>
	public delegate void ToExecuteWithParam(object param);

	/// <summary>
	/// Test if command can be enabled to execute
	/// </summary>
	/// <param name="param">command parameter</param>
	/// <returns>true if command can be executed</returns>
	public delegate bool CanExecute(object param);

}
