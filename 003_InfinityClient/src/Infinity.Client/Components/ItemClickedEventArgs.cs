/*
 * Pairs a clicked data object with the mouse event that clicked it.
 */
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components
{
	public class ItemClickedEventArgs
	{
		public IDataObject Item { get; set; }
		public MouseEventArgs MouseEventArgs { get; set; }
	}
}
