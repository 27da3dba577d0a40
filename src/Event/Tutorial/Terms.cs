/*
 * Shows the terms panel whenever asked, since CanExecute is always true. Sequence plays a click,
 * hooks Accept to both the OK button and the backdrop mask, and returns at once. Accept plays a
 * sound and hides the canvas.
 */
using System.Collections;
using Metal.Audio;
using UnityEngine.UI;

namespace Metal.Event.Tutorial
{
    public class Terms : Base
    {
        protected override string Name
        {
            get { return null; }
        }

        public override bool CanExecute()
        {
            return true;
        }

        protected override void Update()
        {
        }

        private void Accept()
        {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");
            canvas.enabled = false;
        }

        protected override IEnumerator Sequence()
        {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_ui_button_def_01");
            okButton.onClick.AddListener(Accept);
            mask.onClick.AddListener(Accept);
            yield break;
        }
        
        [UnityEngine.SerializeField] private Button okButton;
        
        [UnityEngine.SerializeField] private Button mask;
    }
}
