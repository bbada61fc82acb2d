/*
 * Plain data holder for a rectangle's position, size and four edges as doubles, with no logic
 * linking them.
 */
namespace Infinity.Client.Js
{
	public class BoundingClientRect
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public double Left { get; set; }
	}
}
