/*
 * Runs one battle enemy from setup to removal. SetParameter fills its stats from a row of the CSV
 * table and clears the level-scaled caches. OnEnable builds or reuses the counter text and the
 * info panel, then plays the Advent entry. Update counts the attack timer down, shows the seconds
 * left and starts Attack when the timer stops. Paint turns a hit into a negative pixel paint
 * divided by Defense and restarts the shake timer, which Update uses to jitter the body and panel
 * around their home positions. Health, Defense, Money and Experience are computed on first read
 * and cached in fields that hold -1 until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Metal.Animation;
using Metal.Audio;
using Metal.Data;
using Metal.Enemys.Pixel;
using Metal.Gui;
using Metal.Player;
using Metal.Quest;
using Metal.Time;
using Metal.Zoom;
using UnityEngine;


namespace Metal.Enemys
{

	public class Enemy : MonoBehaviour
	{
		[SerializeField]
		private EnemyGloss gloss;
		public Weapon weapon;
		public GameObject counterPrefab;
		private TextMesh counterText;
		public GameObject informationPrefab;
		private EnemyInformation information;
		public GameObject healingEffectPrefab;
		/// <summary>
		/// One particle system shared by every enemy; the first Healing call creates it and later
		/// calls reuse it.
		/// </summary>
		private static ParticleSystem healingEffect;

		/// <summary>
		/// Static flag, so clearing it stops Update on all enemies at once.
		/// </summary>
		public static bool running = true;
		public event Action OnCountDown = () => { };
		public event Action OnResetAttackTimer = () => { };

		private Timer attackTimer;
		public Timer AttackTimer {
			get {
				return attackTimer;
			}
		}
		private Timer shakeTimer;
		public static readonly float SHAKE_PERIOD = 0.1f;

		/// <summary>
		/// Enemy.csvの列.
		/// </summary>
		public enum TableItem
		{
			IsBoss = 16,
		}

		protected Vector3 homePosition = Vector3.zero;
		private float flyTime;

		/// <summary>
		/// Loaded from the CSV file on first access and then kept for the rest of the run.
		/// </summary>
		private static string[,] table;
		public static string[,] Table {
			get {
				if (table == null) {
					table = CsvParser.Load(Application.persistentDataPath + "/Parameter/Enemy.csv");
				}
				return table;
			}
		}

		private Transform transform_;
		public Transform Transform {
			get {
				if (transform_ == null) {
					transform_ = transform;
				}
				return transform_;
			}
		}

		protected Vector3 meshHomePosition = Vector3.zero;

		private MeshRenderer meshRenderer;
		public MeshRenderer MeshRenderer {
			get {
				if (meshRenderer == null) {
					meshRenderer = GetComponent<MeshRenderer>();
				}
				return meshRenderer;
			}
		}

		private PixelManager pixelManager;
		public PixelManager PixelManager {
			get {
				if (pixelManager == null) {
					pixelManager = GetComponent<PixelManager>();
				}
				return pixelManager;
			}
		}

		public Vector3 CenterPosition {
			get {
				// Middle of the body: the current home position plus half the pixel height, plus
				// 5.
				return this.meshHomePosition + new Vector3(0f, PixelManager.Height / 2f + 5);
			}
		}

		public int Life {
			get {
				// Life is the share of pixels not yet metal times Health, rounded up. For example,
				// Count 1000, MetalCount 250 and Health 80 give ceil(0.75 × 80) = 60.
				float decrease = 1f - ((float)PixelManager.MetalCount / PixelManager.Count);
				int value = Mathf.CeilToInt(decrease * Health);
				return value;
			}
		}

		protected int level;
		public int Level {
			get {
				return level;
			}
		}
		public string Id { get; protected set; }
		public string Name { get; set; }
		public float AttackInterval { get; protected set; }
		public float AttackDuration { get; protected set; }

		protected int health;
		protected float leveledHealth = -1f;
		public float Health {
			get {
				// The cache is filled only while it is negative. SetParameter resets it to -1, or
				// presets it to 10 so that this loop is skipped.
				if (leveledHealth < 0) {
					leveledHealth = health;
					// Each level above 1 adds growth. Up to level 139 the value is multiplied by
					// 1.01, from 140 to 209 it gains +5, from 210 to 279 +3, and from 280 on +0.5.
					// For example, health 100 at level 3 becomes 100 × 1.01² = 102.01, which is
					// floored to 102.
					for (int i = 1; i < Level; i++) {
						if (i >= 280) {
							leveledHealth += 0.5f;
						}
						else if (i >= 210) {
							leveledHealth += 3;
						}
						else if (i >= 140) {
							leveledHealth += 5;
						}
						else {
							leveledHealth *= 1.01f;
						}
					}
				}
				return Mathf.FloorToInt(leveledHealth);
			}
		}

		public float DieHealthRatio { get; protected set; }
		protected float defense;
		protected float leveledDefense = -1f;
		public float Defense {
			get {
				if (leveledDefense < 0) {
					leveledDefense = defense;
					// Grows 0.5% per level, is capped at 60 and is returned rounded to one
					// decimal; for example, 20 at level 2 becomes 20.1.
					for (int i = 1; i < Level; i++) {
						leveledDefense *= 1.005f;
					}
					float MAX_DEFENSE = 60;
					if (leveledDefense > MAX_DEFENSE) {
						leveledDefense = MAX_DEFENSE;
					}
				}
				return Mathf.Round(leveledDefense * 10) / 10;
			}
		}

		public int Heal {
			get {
				// Linear in level; for example, heal 2 at level 5 restores 10. A value of 0 marks
				// an enemy that attacks instead of healing.
				return Mathf.FloorToInt(heal * Level);
			}
		}

		protected int heal;
		protected int money;
		protected float leveledMoney = -1f;
		public int Money {
			get {
				if (leveledMoney < 0) {
					leveledMoney = money;
					// Growth slows in tiers, first 2%, then 0.5%, then 0.1% per level. The random
					// 45–50% cut is applied once, when the cache is filled, so later reads return
					// the same amount.
					for (int i = 1; i < Level; i++) {
						if (i < 140) {
							leveledMoney *= 1.02f;
						}
						else if (i < 280) {
							leveledMoney *= 1.005f;
						}
						else {
							leveledMoney *= 1.001f;
						}
					}
					leveledMoney *= UnityEngine.Random.Range(0.45f, 0.5f);
				}
				return Mathf.FloorToInt(leveledMoney);
			}
		}

		protected int experience;
		protected float leveledExperience = -1f;
		public int Experience {
			get {
				if (leveledExperience < 0) {
					leveledExperience = experience;
					for (int i = 1; i < Level; i++) {
						leveledExperience *= 1.005f;
					}
				}
				return Mathf.FloorToInt(leveledExperience);
			}
		}

		public float ZoomDistance { get; protected set; }
		public bool IsFly { get; protected set; }
		public bool IsBoss { get; protected set; }

		public static int SearchTableIndex(string enemyId)
		{
			// Linear scan that matches the id in column 1 and returns the first matching row. If
			// no row matches, it throws KeyNotFoundException.
			for (int i = 0; i < Table.GetLength(0); i++) {
				if (Table[i, 1] == enemyId) {
					return i;
				}
			}
			throw new KeyNotFoundException();
		}

		public bool IsAdvent { get; private set; }

		protected IEnumerator Advent(int frame = 15)
		{
			// While true, Paint ignores hits.
			IsAdvent = true;

			// A random fly phase keeps several flying enemies from bobbing in step.
			flyTime = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
			this.TryFly();
			Vector3 angles = new Vector3();
			Vector3 scales = new Vector3(1.8f, 1.8f, 1.8f);
			// On quest levels ending in 4, the enemy spins in from the other side and also shrinks
			// from 1.8× to normal size.
			if (SingletonBehaviour<QuestManager>.Instance.quest.Level % 10 == 4) {
				angles.y = UnityEngine.Random.Range(-20f, -200f);
			}
			else {
				angles.y = UnityEngine.Random.Range(20f, 200f);
			}
			// The start angle is unwound evenly. For example, 150° over 15 frames turns back 10°
			// per frame.
			float deltaRotation = angles.y / frame;
			float deltaScale = (scales.x - 1) / frame;
			Transform.eulerAngles = angles;
			// The renderer is switched on here because EnemyCreator enables the object with its
			// mesh hidden.
			MeshRenderer.enabled = true;
			while (frame > 0) {
				Transform.eulerAngles = angles;
				angles.y -= deltaRotation;
				if (SingletonBehaviour<QuestManager>.Instance.quest.Level % 10 == 4) {
					Transform.localScale = scales;
					scales -= new Vector3(deltaScale, deltaScale, deltaScale);
				}
				frame--;
				yield return null;
			}
			angles.y = 0;
			// Snaps to the exact rest pose, because the per-frame steps can leave a small
			// remainder.
			Transform.eulerAngles = new Vector3(0, 0, 0);
			Transform.localScale = new Vector3(1, 1, 1);
			IsAdvent = false;
		}

		protected void OnEnable()
		{
			// With no texture painted yet, no timer, counter or panel is set up.
			if (PixelManager.texture == null) {
				return;
			}
			
			if (this.AttackInterval > 0) {
				// The first countdown starts only after the reset delay, and only for enemies that
				// attack.
				StartCoroutine(ResetAttackTimer(0.34f, 0.0f));
			}
			shakeTimer = new Timer(0);
			// The counter text and the info panel survive Destroy, which only deactivates them, so
			// re-enabling reuses them.
			if (counterText == null) {
				counterText = Instantiate(counterPrefab).GetComponent<TextMesh>();
				counterText.transform.SetParent(this.Transform);
			}
			else {
				counterText.gameObject.SetActive(true);
			}
			// Placed above the top of the pixel body, plus the offset from table columns 13 and
			// 14.
			counterText.transform.localPosition = (new Vector3(0, PixelManager.Height)) + this.counterOffsetPosition;
			counterText.text = string.Empty;

			// Resetting this lets the last-seconds emphasis fire again on the next countdown.
			this.oldAttackTime = 0;

			if (information == null) {
				information = Instantiate(informationPrefab).GetComponent<EnemyInformation>();
			}
			else {
				information.gameObject.SetActive(true);
			}
			// ステータス情報を設定する.
			information.SetEnemy(this, weapon);

			// Captured before Advent and before any shake; Update and TryFly offset from these.
			homePosition = Transform.position;
			meshHomePosition = Transform.position;
			informationHomePosition = information.RectTransform.position;

			AppearLog();

			StartCoroutine(Advent());
		}

		protected Vector3 informationHomePosition = Vector3.zero;
		protected Vector3 counterOffsetPosition = Vector3.zero;

		private int oldAttackTime;
		private Coroutine coroutine;
		
		protected void Update()
		{
			if (!running) {
				return;
			}

			if (SingletonBehaviour<TimeManager>.Instance != null && SingletonBehaviour<TimeManager>.Instance.Timer.IsStop) {
				return;
			}

			// TryFly must run before the shake step below, which reads meshHomePosition.
			this.TryFly();
			this.TryTransparent();
			
			// 攻撃タイマーを作動させる.
			if (attackTimer != null) {
				
				attackTimer.CountDown();
				
				OnCountDown();

				if (AttackInterval > 0) {
					int time = Mathf.CeilToInt(attackTimer.Second);
					
					// While the camera zooms on another enemy, this counter is blanked and its
					// pulse is stopped.
					if (SingletonBehaviour<LockOnManager>.Instance.IsZoom && SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy != this) {
						
						if (coroutine != null) {
							StopCoroutine(coroutine);
						}

						counterText.text = string.Empty;
						counterText.transform.localScale = new Vector3(1, 1, 1);
					}
					else {
						counterText.text = time.ToString();
						if (time <= 3) {
							// Pulses once per whole-second change in the last three seconds. The
							// wait lines the pulse up with the fractional second; for example,
							// Second 2.7 gives time 3 and wait 0.5.
							if (time != oldAttackTime) {
								var wait = 0.8f + attackTimer.Second - time;
								coroutine = StartCoroutine(GraphicEmphasis.Play(counterText, 1, 2, 1, 1, wait));
							}
							counterText.color = new Color(1, 0, 0);
						}
					}
					oldAttackTime = time;
					
					if (attackTimer.IsStop) {
						// Attack starts ResetAttackTimer, which sets attackTimer to null before
						// its first yield. The next frame therefore skips this block instead of
						// starting a second attack.
						StartCoroutine(Attack(AttackDuration));
					}
				}
			}
			
			shakeTimer.CountDown();
			if (shakeTimer.IsStop) {
				Transform.position = meshHomePosition;
				information.RectTransform.position = informationHomePosition;
			}
			else {
				// During a shake, the body moves by up to 0.5 on x and y, and the panel by up to
				// 0.05, in positive directions only.
				Transform.position = meshHomePosition + (new Vector3(UnityEngine.Random.value, UnityEngine.Random.value)) * 0.5f;
				information.RectTransform.position = informationHomePosition + (new Vector3(UnityEngine.Random.value, UnityEngine.Random.value)) * 0.05f;
			}
		}

		public void Destroy()
		{
			// DieHealthRatio is zero when table column 7 is 100, so only other enemies get the
			// final SetLife call.
			if (DieHealthRatio > 0) {
				PixelManager.SetLife(Health, 0f);
			}
			// Only deactivated, so OnEnable can reuse them.
			if (counterText != null) {
				counterText.gameObject.SetActive(false);
			}
			if (information != null) {
				information.gameObject.SetActive(false);
			}
		}

		public void Gloss(int frame)
		{
			gloss.Gloss(frame);
		}

		private void TryFly()
		{
			if (!IsFly) {
				return;
			}
			// Bobs within ±2 on x and 0 to 16 above home on y; the phase advances 0.02 per call,
			// once per Update frame.
			meshHomePosition = homePosition + new Vector3(Mathf.Sin(flyTime * 3) * 2, 8 + Mathf.Cos(flyTime) * 8);
			flyTime += 0.02f;
		}

		private void TryTransparent()
		{
			// While zoomed, only the target is drawn opaque and the others fade to alpha 0.2.
			if (SingletonBehaviour<LockOnManager>.Instance.IsZoom) {
				if (this == SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy) {
					PixelManager.SetAlpha(1);
				}
				else {
					PixelManager.SetAlpha(0.2f);
				}
			}
			else {
				PixelManager.SetAlpha(1);
			}
		}

		public void SetParameter(int i, int level, bool isHero = false)
		{
			// Clears every cache so the stat getters recompute with the new level and base values.
			leveledHealth = -1f;
			leveledDefense = -1f;
			leveledMoney = -1f;
			leveledExperience = -1f;
			
			if (isHero) {
				this.level = level;
			}
			else {
				// Non-hero levels gain 70 per quest floor; for example, level 5 on floor 2 becomes
				// 145.
				this.level = level + (SingletonBehaviour<QuestManager>.Instance.quest.Floor * 70);
			}
			this.Id = Table[i, 1];
			this.Name = Table[i, 2];
			this.AttackInterval = float.Parse(Table[i, 4]);
			this.AttackDuration = float.Parse(Table[i, 5]);

			this.health = int.Parse(Table[i, 6]);
			// Table column 7 is a percentage; for example, 30 gives a ratio of 0.7.
			this.DieHealthRatio = 1f - (int.Parse(Table[i, 7]) / 100f);
			this.defense = int.Parse(Table[i, 8]);
			this.heal = int.Parse(Table[i, 9]);
			this.money = int.Parse(Table[i, 10]);
			this.experience = int.Parse(Table[i, 11]);

			ZoomDistance = int.Parse(Table[i, 12]);
			counterOffsetPosition = new Vector3(float.Parse(Table[i, 13]), float.Parse(Table[i, 14]));
			IsFly = BoolParser.Parse(Table[i, 15]);
			IsBoss = BoolParser.Parse(Table[i, (int)TableItem.IsBoss]);

			// Heroes keep their table stats; only quest enemies get the adjustment below.
			if (isHero) {
				return;
			}

			// When the boss-crush level is at least the quest level, bosses have their base health
			// halved. Other enemies get their caches preset to 10, so Health and Defense return 10
			// without scaling.
			if (IsBoss) {
				// ボス殺しのレベルより高い場合
				var isLoseLevel = SingletonBehaviour<QuestManager>.Instance.GetBossCrushLevel() >= SingletonBehaviour<QuestManager>.Instance.quest.Level;
				if (isLoseLevel) {
					// 体力を半分にする.
					health /= 2;
				}
			}
			else {
				// ボス殺しのレベルより高い場合
				var isLoseLevel = SingletonBehaviour<QuestManager>.Instance.GetBossCrushLevel() >= SingletonBehaviour<QuestManager>.Instance.quest.Level;
				if (isLoseLevel) {
					// 防御力、体力を10にする.
					this.leveledHealth = 10;
					this.leveledDefense = 10;
				}
			}
		}

		public IEnumerator ResetAttackTimer(float startDelay, float endDelay)
		{
			// A null timer stops Update's countdown for the whole reset.
			attackTimer = null;
			yield return new WaitForSeconds(startDelay);

			counterText.text = string.Empty;
			counterText.transform.localScale = new Vector3(1, 1);
			counterText.color = Color.black;

			OnResetAttackTimer();
			yield return new WaitForSeconds(endDelay);
			// A fresh countdown starts only after both delays.
			attackTimer = new Timer(AttackInterval);
		}

		public void ResetShakeTimer()
		{
			// Each call restarts the shake, so repeated hits keep it going.
			shakeTimer = new Timer(SHAKE_PERIOD);
		}

		public virtual void Paint(Vector3 targetPosition, float power, int diameter, float loss, bool attenuation)
		{
			// Hits are ignored during a time stop, during the entry animation, or when the camera
			// is zoomed on another enemy.
			if (SingletonBehaviour<TimeManager>.Instance != null && SingletonBehaviour<TimeManager>.Instance.Timer.IsStop) {
				return;
			}
			if (IsAdvent) {
				return;
			}
			if (SingletonBehaviour<LockOnManager>.Instance != null) {
				if ((SingletonBehaviour<LockOnManager>.Instance.IsZoom && SingletonBehaviour<LockOnManager>.Instance.detection.TargetEnemy != this)) {
					return;
				}
			}

			SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_freeze_01");
			var inPosition = PixelManager.PixelPosition.WorldToPixelPosition(targetPosition, this);
			// Negative paint, weaker with defense: power 30 against Defense 10 paints -3.
			PixelManager.PaintRegister(inPosition.x, inPosition.y, -Mathf.Abs(power / Defense), diameter, loss, attenuation);

			ResetShakeTimer();
		}

		private void Healing()
		{
			var min = Mathf.Infinity;
			var minIndex = 0;
			// Picks the active enemy with the lowest Life/Health ratio, which can be this enemy.
			// If no enemy qualifies, index 0 is used.
			for (int i = 0; i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; i++) {
				if (SingletonBehaviour<QuestManager>.Instance.Enemys[i] != null && SingletonBehaviour<QuestManager>.Instance.Enemys[i].isActiveAndEnabled) {
					if (min > (SingletonBehaviour<QuestManager>.Instance.Enemys[i].Life / SingletonBehaviour<QuestManager>.Instance.Enemys[i].Health)) {
						min = SingletonBehaviour<QuestManager>.Instance.Enemys[i].Life / SingletonBehaviour<QuestManager>.Instance.Enemys[i].Health;
						minIndex = i;
					}
				}
			}

			if (healingEffect == null) {
				healingEffect = Instantiate(healingEffectPrefab).GetComponent<ParticleSystem>();
			}
			healingEffect.transform.position = SingletonBehaviour<QuestManager>.Instance.Enemys[minIndex].CenterPosition;
			healingEffect.Emit(100);
			// Positive paint at pixel (0, 0) with diameter 0 restores this enemy's Heal amount to
			// the chosen target.
			SingletonBehaviour<QuestManager>.Instance.Enemys[minIndex].PixelManager.PaintRegister(0, 0, this.Heal, 0, 0, false);
		}

		private IEnumerator Attack(float duration)
		{
			// The next countdown starts 1.5 s from now, whatever happens below.
			StartCoroutine(ResetAttackTimer(1, 0.5f));
			SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_attack_cry_01");
			AttackLog();
			yield return new WaitForSeconds(1);
			// The enemy may have been disabled during the one-second wind-up; in that case the
			// attack is dropped.
			if (!isActiveAndEnabled) {
				yield break;
			}
			
			// Healers heal instead of stunning the weapon.
			if (this.Heal > 0) {
				Healing();
				yield break;
			}
			
			SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_ene_attack_blow_01");
			weapon.Stun(duration);
		}

		private void AppearLog()
		{
			if (SingletonBehaviour<MessageManager>.Instance == null) {
				return;
			}

			// Bosses get no appear message.
			if (IsBoss) {
				return;
			}

			// Levels where Level+1 is a multiple of 5, such as 4, 9 and 14, use the prefixed
			// message.
			if ((SingletonBehaviour<QuestManager>.Instance.quest.Level + 1) % 5 == 0) {
				SingletonBehaviour<MessageManager>.Instance.Enqueue(("てごわい " + Name + " があらわれた"));
			}
			else {
				SingletonBehaviour<MessageManager>.Instance.Enqueue((Name + " があらわれた"));
			}
		}

		private void AttackLog()
		{
			if (SingletonBehaviour<MessageManager>.Instance == null) {
				return;
			}

			if (this.Heal > 0) {
				SingletonBehaviour<MessageManager>.Instance.Enqueue((Name + " のかいふく！"));
			}
			else {
				SingletonBehaviour<MessageManager>.Instance.Enqueue((Name + " のこうげき！"));
			}
		}
	}

	public static class BoolParser
	{
		public static bool Parse(string value)
		{
			// Only this exact mark counts as true; any other text is false.
			if (value == "○") {
				return true;
			}
			return false;
		}
	}
}
