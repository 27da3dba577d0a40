/*
 * Shared constants: the 750 by 1334 reference screen size, screen ratios, level caps and level-up
 * steps, costs, and the key names used for saved player data.
 */
namespace Metal
{
	/// <summary>
	/// Holds only static readonly members, so values are read through the class name and no
	/// instance is needed.
	/// </summary>
	public class Const
	{
		//  基準画面サイズ横、縦
		public static readonly float BASE_SCREEN_SIZE_WIDTH = 750f;
		public static readonly float BASE_SCREEN_SIZE_HEIGHT = 1334f;

		//  画面の割合
		public static readonly float SCREENPARCENT_NORMAL = 0.6f;
		public static readonly float SCREENPARCENT_WIDE = 0.1f;

		public static readonly float FLOAT_ZERO = 0f;
		public static readonly float FLOAT_ONE = 1f;

		public static readonly int WEAPON_POWER_LEVEL_MAX = 200;
		public static readonly int WEAPON_SIZE_LEVEL_MAX = 50;
		public static readonly int WEAPON_RAPID_LEVEL_MAX = 20;

		public static readonly int OPTION_LEVEL_MAX = 200;
		public static readonly int OPTION_FOLLOW_NUMBER_MAX = 5;

		public static readonly int CHARGE_POWER_LEVEL_UP = 10;
		public static readonly int CHARGE_SIZE_LEVEL_UP = 2;
		public static readonly int CHARGE_RAPID_LEVEL_UP = 1;
		public static readonly int CHARGE_OPTION_LEVEL_UP = 10;

		public static readonly int WEAPON_POWER_COST = 101000;
		public static readonly int OPTION_LEVEL_COST = 101000;

		//  以下PlayerPrefs用
		public static readonly string KEY_PLAYER_MONEY = "playerMoney";
		public static readonly int PLAYER_MONEY_MAX = 999999999;
		public static readonly string KEY_PLAYER_LEVEL = "playerLevel";

		public static readonly string KEY_USER_ID = "userNameId";
		public static readonly string KEY_USER_RANK = "userRank";
		public static readonly string KEY_ARRIVAL_FLOOR = "arrivalFloorNumber";
		public static readonly string KEY_MAXIMUM_ARRIVAL_FLOOR = "maximumArrivalFloor";

		/// <summary>
		/// MovieAdvertiser uses the mere presence of this key as its watched flag.
		/// </summary>
		public static readonly string KEY_VIEW_AD = "isViewAd";
	}
}
