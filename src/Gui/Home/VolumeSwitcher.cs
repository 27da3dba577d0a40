/*
 * Toggles all game audio from a home-screen button, keeping the local flag, AudioManager's Mute
 * and the button sprite in step. Sprite 0 means sound on and sprite 1 means off.
 */
using UnityEngine;
using UnityEngine.UI;
using Metal.Audio;

namespace Metal.Gui.Home
{
    public class VolumeSwitcher : MonoBehaviour
    {
        [SerializeField]
        private Image soundButton;
        [SerializeField]
        private Sprite[] soundIcon;
        private bool isSound = true;

        private void Start()
        {
            // Takes the flag from AudioManager so the icon matches the existing mute state; home
            // music is requested either way.
            isSound = !AudioManager.Instance.Mute;
            soundButton.sprite = soundIcon[isSound ? 0 : 1];
            AudioManager.Instance.PlayMusic( "bgm_home_01", 30 );
        }

        public void VolumeSwitching()
        {
            isSound = !isSound;
            // Mute changes before the click and music calls, so those calls run under the new
            // setting.
            AudioManager.Instance.Mute = !isSound;
            if (isSound)
            {
                soundButton.sprite = soundIcon[0];
                AudioManager.Instance.PlaySound("se_ui_button_def_01");
                AudioManager.Instance.PlayMusic("bgm_home_01", 30);
            }
            else
            {
                soundButton.sprite = soundIcon[1];
                AudioManager.Instance.StopMusic(30);
            }
        }
    }
}
