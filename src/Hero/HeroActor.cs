/*
 * Moves the hero beside an enemy, plays its attack animation, and returns it to a fixed base
 * position afterward. Start subscribes Behaviour to QuestManager's hero-acting event and
 * WarpToEnemy to its warp-to-boss event, so the quest side drives every move. Behaviour chooses
 * between a boss attack, which keeps the hero beside the boss until the quest level changes, and a
 * normal attack, which lasts one animation or an extra wait. Only the normal attack's coroutine is
 * tracked, so a new normal attack can cut off the previous one.
 */
using UnityEngine;
using System.Collections;
using Metal.Enemys;
using Metal.Quest;
using Metal.Yield;


namespace Metal.Hero
{
	/// <summary>
	/// ヒーローのコントロール.
	/// </summary>
	public class HeroActor : MonoBehaviour
	{
		/// <summary>
		/// アニメーター.
		/// </summary>
		[SerializeField]
		private Animator animator;

		/// <summary>
		/// Handle of the running AttackToEnemy coroutine; it is only meaningful while isActiong is
		/// true.
		/// </summary>
		private Coroutine coroutine;
		
		private Transform transform_;

		/// <summary>
		/// 行動中かどうか.
		/// </summary>
		private bool isActiong;

		/// <summary>
		/// 位置ずれ防止
		/// </summary>
		private readonly float deviatedPosition = 2f;

		/// <summary>
		/// 戻る座標.
		/// </summary>
		private Vector3 basePosition = Vector3.zero;

		/// <summary>
		/// transform参照.
		/// </summary>
		private Transform Transform
		{
			get
			{
				// Stores the component's transform on first use so later calls reuse that
				// reference.
				if(transform_ == null)
				{
					transform_ = transform;
				}

				return transform_;
			}
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Start()
		{
			QuestManager.Instance.OnHeroActing += Behaviour;
			QuestManager.Instance.OnWarpToBoss += WarpToEnemy;
			// Fixed world position the hero snaps back to after each attack.
			basePosition = new Vector3(-24.5f, -18f, 0f);
			isActiong = false;
		}

		/// <summary>
		/// 攻撃アニメーション開始.
		/// </summary>
		/// <param name="enemy">敵の情報.</param>
		public void Behaviour(Enemy enemy, float waitSecond)
		{
			// The boss path is taken only when the current stage is a boss stage,
			// GetBossCrushLevel() is still below the quest level, and the enemy passed in is
			// itself a boss; every other case uses the normal attack.
			if(QuestManager.Instance.quest.Current.IsBoss && QuestManager.Instance.GetBossCrushLevel() < QuestManager.Instance.quest.Level && enemy.IsBoss)
			{
				StartCoroutine(AttackToBoss(enemy));
			}
			else
			{
				WarpToEnemy(enemy);

				if(isActiong)
				{
					// Stops the previous normal attack before starting a new one, so two
					// coroutines never both reset the Attack flag and the position.
					StopCoroutine(coroutine);
				}

				coroutine = StartCoroutine(AttackToEnemy(enemy, waitSecond));
			}
		}

		/// <summary>
		/// 雑魚的を攻撃.
		/// </summary>
		private IEnumerator AttackToEnemy(Enemy enemy, float waitSecond)
		{
			isActiong = true;
			animator.SetBool("Attack", true);
			// Waits one frame so the animator has entered the attack state; Play then restarts
			// that state at normalized time 0, so back-to-back attacks replay from the start.
			yield return null;
			var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			animator.Play(stateInfo.fullPathHash, 0, 0.00f);
			// ボタンが押されたら上乗せ値の分だけ待機.
			if(waitSecond <= 0)
			{
				yield return new WaitForAnimation(animator, 0);
			}
			else
			{
				yield return new WaitForSeconds(waitSecond);
			}
			animator.SetBool("Attack", false);
			WarpToBase();
			Transform.localEulerAngles = new Vector3(0, 0, 0);
			isActiong = false;
		}

		/// <summary>
		/// ボスを攻撃.
		/// </summary>
		/// <returns>The to enemy.</returns>
		private IEnumerator AttackToBoss(Enemy enemy)
		{
			var questLevel = QuestManager.Instance.quest.Level;
			animator.SetBool("Attack", true);
			yield return null;
			var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			animator.Play(stateInfo.fullPathHash, 0, 0.00f);
			var currentQuestLevel = questLevel;
			//ボスの画像回り込みが開始するまで待機.
			yield return new WaitForAnimation(animator, 0);
			// Checks once per frame until the quest level differs from the value captured at the
			// start, keeping the hero beside the boss until then.
			while(currentQuestLevel == questLevel)
			{
				questLevel = QuestManager.Instance.quest.Level;
				yield return null;
			}
			animator.SetBool("Attack", false);
			WarpToBase();
		}
		
		/// <summary>
		/// 敵の横に移動.
		/// </summary>
		/// <param name="enemy">敵.</param>
		private void WarpToEnemy(Enemy enemy)
		{
			Transform.position = enemy.transform.position;
			Transform.localEulerAngles = new Vector3(0, 180, 0);
			// Offsets the hero along local X by half the enemy's pixel width plus
			// deviatedPosition; for a width of 10 that is 5 + 2 = 7.
			Transform.AddLocalPositionX(enemy.PixelManager.Width / 2f + deviatedPosition);
			Transform.SetLocalPositionY(enemy.CenterPosition.y);
			Transform.SetLocalPositionZ(-2);
		}

		private void WarpToBase()
		{
			Transform.localEulerAngles = new Vector3(0, 0, 0);
			Transform.position = basePosition;
		}
	}
}
