/*
 * Named integer constants, each a static readonly field holding the number its name spells.
 */
namespace Metal
{
	public class ConstInt
	{
		public static readonly int MINUS_ONE = -1;
		public static readonly int ZERO = 0;
		public static readonly int ONE = 1;
		public static readonly int TWO = 2;
		public static readonly int THREE = 3;
		public static readonly int NINE = 9;
	}
}
