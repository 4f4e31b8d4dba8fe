namespace Mu
{
	/// <summary>
	/// Defines the possible exporter formats
	/// </summary>
	public enum Exporter
	{
		/// <summary>
		/// Specifies the ability to disable telemetry exports
		/// </summary>
		None,

		/// <summary>
		/// Specifies the Comma Seperated Value (.csv) export format
		/// </summary>
		Csv,

		/// <summary>
		/// Specifies the MoTeC Binary Log (.ld) export format
		/// </summary>
		Motec,
	}
}
