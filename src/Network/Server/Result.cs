namespace Metal.Network.Server
{
	/// <summary>
	/// サーバの処理結果.
	/// </summary>
	public enum Result
	{
		OK = 0,
		NG = 9,
	}

	/// <summary>
	/// サーバのエラー理由.
	/// </summary>
	public enum Cause
	{
		/// <summary>
		/// プレイヤー名にNGWORDが含まれている.
		/// </summary>
		NgWord = 1000004,
	}
}
