using System.Collections;
using Metal.Audio;
using Metal.Quest;
using Metal.Player;
using UnityEngine;

namespace Metal.Enemys
{
  /// <summary>
  /// Enemy that opens on its first paint and pays out gold based on the enemies present in the
  /// current quest.
  /// </summary>
  public class TreasureBox : Enemy
  {
    /// <summary>
    /// 表示画像
    /// </summary>
    [SerializeField]
    private Texture2D openTexture;

    /// <summary>
    /// 開いたときのエフェクト
    /// </summary>
    [SerializeField]
    private ParticleSystem openEffectPrefab;

    /// <summary>
    /// 開いたかどうか
    /// </summary>
    private bool isOpen;

    /// <summary>
    /// 開いたときもらえる金
    /// </summary>
    private int saveMoney;

    /// <summary>
    /// お金用のエフェクト
    /// </summary>
    private static ParticleSystem openEffect = null;

    /// <summary>
    /// 開いているかどうか
    /// </summary>
    /// <param name="treasureBox">宝箱</param>
    /// <returns>開いているか</returns>
    public static bool IsOpen( Enemy treasureBox )
    {
      // The cast returns null for any other Enemy type, so non-chest enemies always report false.
      if (treasureBox as TreasureBox) {
        return (treasureBox as TreasureBox).isOpen;
      }
      return false;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
      // These fixed stats make the chest a non-attacking target that gives no kill money or
      // experience of its own.
      level          = 1;
      Id             = "宝箱";
      Name           = "宝箱";
      AttackInterval = 0.0f;
      AttackDuration = 0.0f;
      // The very large health keeps the chest from being treated as defeated by normal damage.
      health         = 99999;
      defense        = 0.0f;
      heal           = 0;
      money          = 0;
      experience     = 0;
      ZoomDistance   = 100.0f;
      IsFly          = false;
      IsBoss         = false;
    }

    private void OnEnable()
    {
      // Reset on every enable, so a pooled chest can be opened again.
      isOpen = false;

      // Without a quest manager there is no enemy list, so the payout and appearance are skipped.
      if (SingletonBehaviour<QuestManager>.Instance == null) {
        return;
      }

      // Adds the Money of every enemy slot the quest currently reports as present, starting from
      // zero on each appearance.
      this.saveMoney = 0;
      for (int index = 0; index < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; ++index) {
        if (SingletonBehaviour<QuestManager>.Instance.HasEnemy(index)) {
          this.saveMoney += SingletonBehaviour<QuestManager>.Instance.Enemys[index].Money;
        }
      }
      // The home position is taken before Advent starts so the appearance moves relative to where
      // the chest was placed.
      meshHomePosition = Transform.position;
      StartCoroutine(Advent(15));
    }

    private void Update()
    {
      if (isOpen) {
        return;
      }
    }

    /// <summary>
    /// 塗られたときの処理
    /// </summary>
    /// <param name="targetPosition">塗られた場所</param>
    /// <param name="power">塗る力</param>
    /// <param name="diameter">塗る幅</param>
    /// <param name="loss">ロス</param>
    /// <param name="attenuation">減衰が発生するか</param>
    public override void Paint( Vector3 targetPosition, float power, int diameter, float loss, bool attenuation )
    {
      // Only the first paint pays out. Later strokes during the open delay are ignored.
      if (isOpen) {
        return;
      }
      isOpen = true;
      // The payout is saveMoney times a random factor from 1.05 to 1.25, rounded down. For
      // example, 100 gives between 105 and 125.
      SingletonBehaviour<Player.Player>.Instance.PickUpMoney += Mathf.FloorToInt(saveMoney * UnityEngine.Random.Range(1.05f, 1.25f));
      StartCoroutine(Open(2.0f));
    }

    /// <summary>
    /// 開ける
    /// </summary>
    /// <param name="delay">開いてから消えるまでのディレイ</param>
    public IEnumerator Open( float delay )
    {
      // 画像を変更
      PixelManager.Repaint(openTexture, openTexture, Health);
      // 効果音を鳴らす
      SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_treasure_open_01");

      // A single particle system is shared by every chest and created on the first open only.
      if (openEffect == null) {
        openEffect = Instantiate(openEffectPrefab).GetComponent<ParticleSystem>();
      }
      openEffect.transform.position = CenterPosition;
      openEffect.Emit(100);
      yield return new WaitForSeconds(delay);
      // Deactivating rather than destroying lets OnEnable set the chest up again later.
      gameObject.SetActive(false);
    }

  }

}
