namespace ElsaRen.Helpers
{
	/// <summary>
	/// An enumeration of the Master Inter System Lines that are used within the system
	/// </summary>
	public enum MasterInterSystemLines
	{
		/// <summary>
		/// Sources joins
		/// </summary>
		Sources,

		/// <summary>
		/// Lights joins
		/// </summary>
		Lights,

		/// <summary>
		/// Shades joins
		/// </summary>
		Shades,

		/// <summary>
		/// Audio joins
		/// </summary>
		Audio,

		/// <summary>
		/// VideoWalls joins
		/// </summary>
		VideoWalls
	}
}
