/*
 * Animation-event handler that sets the brush's scale. The "Stance" event sets half size, and
 * "Attack" and the wait event set full size. Full size comes from WeaponParameter for the saved
 * size level and is cached on first use.
 */
namespace Metal.Witch
{
	using Metal.Player;
	using Metal.Security;
	using Metal.Gui.Home.Shop.Items;
	using UnityEngine;
	
	public class BrushSizeChange : MonoBehaviour
	{
		[SerializeField]
		private GameObject brush;
		
		private Vector3 scale = Vector3.zero;

		private Vector3 Scale
		{
			get
			{
				// A zero vector means not yet computed. If the lookup itself yields zero, it is
				// recomputed on every read.
				if (this.scale == Vector3.zero)
				{
					this.scale = new Vector3(
						WeaponParameter.GetScaleX(SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL, 0)),
						WeaponParameter.GetScaleY(SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL, 0)),
						1.0f
					);
				}

				return this.scale;
			}
		}

		public void AttackAnimationEvent(string state)
		{
			if (state == "Stance")
			{
				this.brush.transform.SetLocalScale(Scale.x / 2.0f, Scale.y / 2.0f);
			}
			
			if (state == "Attack")
			{
				this.brush.transform.SetLocalScale(Scale.x, Scale.y);
			}
		}

		public void WaitAnimationEvent()
		{
			this.brush.transform.SetLocalScale(Scale.x, Scale.y);
		}
	}
}
