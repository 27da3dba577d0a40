/*
 * Drives the witch's body and hand animators. Awake clears the "Attack" bool on both. IsAttack and
 * AttackSpeed act on the hand animator only. PlayAttack restarts the hand's "Attack" state from
 * its start on layer 0.
 */
namespace Metal.Witch
{
	using Metal.Player;
	using Metal.Security;
	using UnityEngine;
	using Metal.Gui.Home.Shop.Items;

	public class WitchActor : MonoBehaviour
	{
		[SerializeField]
		private Animator witchAnimator;

		[SerializeField]
		private Animator witchHandAnimator;

		private string animationKeyward = "Attack";

		public bool IsAttack
		{
			set
			{
				witchHandAnimator.SetBool(animationKeyward, value);
			}
		}

		public float AttackSpeed
		{
			get
			{
				return witchHandAnimator.speed;
			}
			set
			{
				witchHandAnimator.speed = value;
			}
		}

		private void Awake()
		{
			witchAnimator.SetBool(animationKeyward, false);
			witchHandAnimator.SetBool(animationKeyward, false);
		}

		public void PlayAttack()
		{
			witchHandAnimator.Play("Attack", 0, 0);
		}
	}
}
