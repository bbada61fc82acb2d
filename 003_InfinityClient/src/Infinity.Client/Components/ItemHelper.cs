/*
 * Holds fixed integer constants for an item's width, height and text margin; the class has no
 * other members.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Shared.Dtos;
using Infinity.Shared.Enums;
using IColoured = Infinity.Shared.Dtos.IColoured;

namespace Infinity.Client.Components
{
	public class ItemHelper
	{
		public const int ITEM_WIDTH = 90;
		public const int ITEM_HEIGHT = 50;
		public const int ITEM_TEXT_MARGIN = 3;
	}
}
