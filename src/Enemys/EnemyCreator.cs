/*
 * Builds the enemy line-up for the current quest step. Every slot is deactivated and the suffix
 * list is cleared. Each slot is then filled as a treasure box or from the step's enemy list, and
 * its pixel width is recorded. Align places the active slots centered around x = 0, and the slots
 * are enabled with their meshes hidden so that the Advent step in Enemy reveals them.
 */
using Metal;
using Metal.Enemys;
using Metal.Quest;
using UnityEngine;

namespace Metal.Enemys
{

	[System.Serializable]
	public class EnemyCreator
	{
		[SerializeField]
		private Texture2D closeTexture;

		public void CreateEnemys()
		{
			SingletonBehaviour<QuestManager>.Instance.DeactiveAllEnemys();

			// 敵にできるだけ被らないよう名前を付ける.
			EnemySuffix.ClearDictionary();

			bool[] enemyActive = new bool[SingletonBehaviour<QuestManager>.Instance.Enemys.Length];
			int[] widths = new int[SingletonBehaviour<QuestManager>.Instance.Enemys.Length];

			for (int i = 0; i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; i++) {
				
				// Random.Range(0, 100) returns 0–99, so treasureBoxPercent 30 turns a treasure-box
				// slot into a box 30% of the time. This happens only when the step lists 1 to 4
				// enemies.
				if ((SingletonBehaviour<QuestManager>.Instance.Enemys[i] as TreasureBox) && Random.Range(0, 100) < SingletonBehaviour<QuestManager>.Instance.quest.Current.treasureBoxPercent
					&& 0 < SingletonBehaviour<QuestManager>.Instance.quest.Current.enemyInformations.Length && SingletonBehaviour<QuestManager>.Instance.quest.Current.enemyInformations.Length < 5) {
						
					enemyActive[i] = true;
						
					CreateEnemy(null, i, widths);
				
				} else {
					
					// Slots beyond the listed enemies stay inactive.
					if (SingletonBehaviour<QuestManager>.Instance.quest.Current.enemyInformations.Length <= i) {
						
						enemyActive[i] = false;
					
					} else {
						
						enemyActive[i] = true;
						
						CreateEnemy(SingletonBehaviour<QuestManager>.Instance.quest.Current.enemyInformations[i], i, widths);
					}
				
				}

			}

			Align(widths, enemyActive);

			for (int i = 0; i < SingletonBehaviour<QuestManager>.Instance.Enemys.Length; i++) {
				if (enemyActive[i]) {
					// The mesh stays hidden until Advent enables it after OnEnable.
					SingletonBehaviour<QuestManager>.Instance.Enemys[i].MeshRenderer.enabled = false;
					SingletonBehaviour<QuestManager>.Instance.Enemys[i].gameObject.SetActive(true);
				}
			}
		}
		
		public void CreateEnemy(Metal.Quest.Quest.Party.EnemyRegister enemyRegister, int i, int[] widths, bool isHero = false)
		{
			var enemy = SingletonBehaviour<QuestManager>.Instance.Enemys[i];

			// Treasure boxes use the closed texture for both layers and skip table setup.
			if (enemy as TreasureBox) {
				enemy.PixelManager.Repaint(closeTexture, closeTexture, enemy.Health);
			}
			else {
				var index = Enemy.SearchTableIndex(enemyRegister.id);
				enemy.SetParameter(index, enemyRegister.level, isHero);
				EnemySuffix.TryAddSuffix(ref enemy);
				// Odd floors use the rare textures, except for bosses.
				bool isRare = SingletonBehaviour<QuestManager>.Instance.quest.Floor % 2 == 1;
				if (enemy.IsBoss) {
					isRare = false;
				}
				// Repaint runs after SetParameter, so the level-scaled Health is used.
				enemy.PixelManager.Repaint(GetTexture(index, isRare), GetMetalTexture(index, isRare), enemy.Health);
			}

			// widths is optional; pass null when no alignment follows.
			if (widths != null) {
				widths[i] = enemy.PixelManager.Width;
			}
		}

		public Texture2D GetTexture(int i, bool isRare)
		{
			var textureNumber = int.Parse(Enemy.Table[i, 0]);
			// The rare texture uses the next texture number; for example, 12 loads Enemy_13.
			if (isRare) {
				textureNumber += 1;
			}
			return Resources.Load<Texture2D>("Textures/Enemy/Enemy_" + textureNumber);
		}

		public Texture2D GetMetalTexture(int i, bool isRare)
		{
			// Same as GetTexture but reads table column 3 for the metal texture.
			var textureNumber = int.Parse(Enemy.Table[i, 3]);
			if (isRare) {
				textureNumber += 1;
			}
			return Resources.Load<Texture2D>("Textures/Enemy/Enemy_metal_" + textureNumber);
		}
		
		private Enemy AddComponent(GameObject enemyObject, int i, int level)
		{
			var enemy = enemyObject.AddComponent<Enemy>();
			enemy.SetParameter(i, level);
			return enemy;
		}
		
		private void Align(int[] widths, bool[] enemyActive)
		{
			float sumWidth = 0;
			for (int i = 0; i < widths.Length; i++) {
				if (enemyActive[i]) {
					// Each active enemy takes its width plus a 10% margin on each side.
					sumWidth += widths[i] + (widths[i] * 2 * 0.1f);
				}
			}
			
			Vector3 position = new Vector3(-(sumWidth / 2), 0);
			for (int i = 0; i < widths.Length; i++) {
				if (enemyActive[i]) {
					position.y = 12;
					if (SingletonBehaviour<QuestManager>.Instance.Enemys[i] != null) {
						position.y -= SingletonBehaviour<QuestManager>.Instance.Enemys[i].PixelManager.Height / 2f;
					}
					// Steps half a slot to the center, places the enemy, then steps to the slot's
					// end. For example, widths 40 and 60 give a total of 120, a start of -60, and
					// centers at -36 and 24.
					position += new Vector3(widths[i] * 0.1f + widths[i] / 2f, 0);
					SingletonBehaviour<QuestManager>.Instance.Enemys[i].Transform.position = position;
					position += new Vector3(widths[i] * 0.1f + widths[i] / 2f, 0);
				}
			}
		}
	}
}
