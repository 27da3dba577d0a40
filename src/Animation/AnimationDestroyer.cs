/*
 * Replays the object's Animator from its current state each time the object is enabled, and
 * deactivates the object once layer 0 has played past one full cycle.
 */
using UnityEngine;

namespace Metal.Animation
{
	public class AnimationDestroyer : MonoBehaviour
	{
		private Animator animator;

		private void Awake()
		{
			animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			this.animator.Play(this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash);
		}

		private void OnDisable()
		{
			gameObject.SetActive(false);
		}

		void Update()
		{
			if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
