namespace appupdatercommon.helpers
{
	/// <summary>
	/// Ordered from most to least severe; Logger drops a message whose level compares greater
	/// than its own.
	/// </summary>
	public enum ErrorLevel
	{
		ERROR,
		WARNING,
		INFO,
		DEBUG
	}
}
