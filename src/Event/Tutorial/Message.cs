/*
 * Base for scripted tutorial dialogue: subclasses set Text one line at a time and yield
 * WaitMouseUp or WaitButtonPress between lines. Setting Text restarts the typewriter animation.
 * Execute wires that animation's start and complete events to a looping scroll sound, runs the
 * base sequence, and then destroys the sound and this object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Metal.Event.Tutorial
{
    public abstract class Message : Base
    {
        [SerializeField] protected Text textComponent;

        [SerializeField] private GameObject textScrollSoundPrefab;

        private AudioSource textScrollSound;

        [SerializeField] protected TypefaceAnimator typefaceAnimator;

        protected static string Slime
        {
            // Name taken from the enemy table at row zero, column two.
            get { return Enemys.Enemy.Table[ConstInt.ZERO, ConstInt.TWO]; }
        }

        protected string Text
        {
            get { return textComponent.text; }
            set
            {
                typefaceAnimator.progress = Const.FLOAT_ZERO;
                // Typing time grows at 0.02 s per character, so a 50-character line takes 1 s.
                typefaceAnimator.duration = 0.02f * value.Length;
                typefaceAnimator.Play();
                // A trailing space is appended, so the getter returns the assigned value plus one
                // space.
                textComponent.text = value + " ";
            }
        }

        protected IEnumerator WaitMouseUp(float delay = 0.1f)
        {
            yield return new WaitUntil(() => Input.GetMouseButtonUp(ConstInt.ZERO));

            // A tap while the line is still typing only completes it; a second release is then
            // needed to move on.
            if (typefaceAnimator.isPlaying)
            {
                typefaceAnimator.progress = Const.FLOAT_ONE;
                // Skipping a frame stops the same button-up from satisfying the next wait.
                yield return null;
                yield return new WaitUntil(() => Input.GetMouseButtonUp(ConstInt.ZERO));
            }

            yield return new WaitForSeconds(delay);
        }

        protected IEnumerator WaitButtonPress(Button button, float delay = 0.1f)
        {
            // Only a release inside the mask's hole counts. The button is then pressed by message,
            // and the mask closes over the whole screen until the caller opens the next hole.
            yield return new WaitUntil(() => Input.GetMouseButtonUp(ConstInt.ZERO) && inputMask.IsInRange());
            button.SendMessage("Press");
            inputMask.Mask(new Rect(0.0f, 0.0f, 0.0f, 0.0f));

            if (typefaceAnimator.isPlaying)
            {
                typefaceAnimator.progress = Const.FLOAT_ONE;
            }

            yield return new WaitForSeconds(delay);
        }

        public override IEnumerator Execute()
        {
            // The sound loops from typing start to typing complete; the sound and this object are
            // destroyed once the sequence ends.
            textScrollSound = Instantiate(textScrollSoundPrefab).GetComponent<AudioSource>();
            textScrollSound.loop = true;
            typefaceAnimator.onStart.AddListener(() => textScrollSound.Play());
            typefaceAnimator.onComplete.AddListener(() => textScrollSound.Stop());
            yield return base.Execute();
            Destroy(textScrollSound.gameObject);
            Destroy(gameObject);
        }
    }
}
