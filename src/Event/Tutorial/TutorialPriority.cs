/*
 * Runs tutorials in array order. Each one runs only if its CanExecute is true at that moment, and
 * each finishes before the next is checked.
 */
using System.Collections;
using UnityEngine;

namespace Metal.Event.Tutorial
{
    public class TutorialPriority : MonoBehaviour
    {
        [SerializeField] private Base[] tutorials;

        private IEnumerator Start()
        {
            for (int i = ConstInt.ZERO; i < tutorials.Length; i++)
            {
                if (tutorials[i].CanExecute())
                {
                    yield return tutorials[i].Execute();
                }
            }
        }
    }
}
