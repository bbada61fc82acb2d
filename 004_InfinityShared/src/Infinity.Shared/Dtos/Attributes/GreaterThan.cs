namespace Infinity.Shared.Dtos.Attributes
{
	/// <summary>
	/// Class GreaterThan.
	/// </summary>
	/// <seealso cref="Attribute" />
	[AttributeUsage(AttributeTargets.All)]
	internal class GreaterThan : Attribute
	{
		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public int Value { get; set; }
	}
}
