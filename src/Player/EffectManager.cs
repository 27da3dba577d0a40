/*
 * Singleton that looks up effect prefabs by object name and instantiates them as its children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metal.Player
{
    public class EffectManager : SingletonBehaviour<EffectManager>
    {
        [SerializeField]
        private GameObject[] effectSprites;

        private Dictionary<string, GameObject> effectDictionary;

        private void Awake()
        {
            Instance = this;
            effectDictionary = new Dictionary<string, GameObject>();

            for (int i = 0; i < effectSprites.Length; i++)
            {
                // Keys are prefab names. Two prefabs with the same name make Dictionary.Add throw
                // while the game is loading.
                effectDictionary.Add(effectSprites[i].name, effectSprites[i]);
            }
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException. Each call makes a new instance parented
        /// under this manager.
        /// </summary>
        public GameObject CreateEffect(string name)
        {
            GameObject effect = Instantiate(effectDictionary[name]);
            effect.transform.SetParent(transform);
            return effect;
        }
    }
}
