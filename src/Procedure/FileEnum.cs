namespace Metal.Procedure
{
	/// <summary>
	/// マスターファイルの並び(Enemy.csv, Player.csv, Quest.csv, Shop.csv).
	/// </summary>
	public enum FileEnum
	{
		ENEMY,
		PLAYER,
		QUEST,
		SHOP,
	}
}
