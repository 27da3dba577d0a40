using Metal.Security;
using UnityEngine;
using Xunit;

namespace Metal.Tests
{
	public class SecurePrefsTests
	{
		[Fact]
		public void ValuesSurviveARestart()
		{
			System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString()));
			Engine.Reset();
			SecurePrefs.SetInt(Const.KEY_PLAYER_MONEY, 1234);
			SecurePrefs.SetString(Const.KEY_USER_ID, "ゆうしゃ");
			PlayerPrefs.Save();
			Engine.Reset();
			Assert.Equal(1234, SecurePrefs.GetInt(Const.KEY_PLAYER_MONEY));
			Assert.Equal("ゆうしゃ", SecurePrefs.GetString(Const.KEY_USER_ID));
		}
	}
}
