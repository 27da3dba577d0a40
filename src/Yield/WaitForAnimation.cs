/*
 * Yield instruction that waits while the given animator layer stays in the state it had when
 * created and that state's normalized time is below 1. Waiting ends when the state changes or
 * completes one pass.
 */
namespace Metal.Yield
{
	using UnityEngine;

	public class WaitForAnimation : CustomYieldInstruction
	{
		private Animator animator;

		private int lastState;

		private int layerNumber;

		public WaitForAnimation(Animator animator, int number)
		{
			this.Init(
				animator,
				number,
				animator.GetCurrentAnimatorStateInfo(number).fullPathHash);
		}

		public override bool keepWaiting
		{
			get
			{
				var info = this.animator.GetCurrentAnimatorStateInfo(this.layerNumber);
				return info.fullPathHash == this.lastState && info.normalizedTime < 1.0f;
			}
		}

		private void Init(Animator animator, int number, int hash)
		{
			this.layerNumber = number;
			this.animator = animator;
			this.lastState = hash;
		}
	}
}
