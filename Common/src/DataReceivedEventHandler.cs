namespace Common
{
	/// <summary>
	/// Represents the method that will handle a DataReceived event.
	/// </summary>
	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

} //end namespace Common.
