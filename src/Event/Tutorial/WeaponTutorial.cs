/*
 * Guides the player through collecting 1000 gold from a chest and two rounds of power, rapid and
 * size upgrades, then back home and on to the quest button. Page scrolling is locked for the whole
 * run. If a run was interrupted, CanExecute grants any gold not yet given and raises all three
 * levels to two directly, then returns false.
 */
using System.Collections;
using Metal.Audio;
using Metal.Gui;
using Metal.Gui.Home.Shop;
using Metal.Gui.Home.Shop.Items;
using Metal.Player;
using Metal.Security;
using UnityEngine;
using UnityEngine.UI;

namespace Metal.Event.Tutorial
{
    public class WeaponTutorial : Message
    {
        [SerializeField] private Owner owner;

        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private Button shopButton;

        [SerializeField] private Button strongButton;

        [SerializeField] private Button rapidButton;

        [SerializeField] private Button sizeButton;

        [SerializeField] private Button backButton;

        [SerializeField] private Button questButton;

        protected override string Name
        {
            get { return @"武器強化"; }
        }

        public override bool CanExecute()
        {
            // The cases work out as follows. With neither "FirstQuest" nor this type's key, it
            // returns true. With this type's key present, it runs the catch-up and returns false.
            // With "FirstQuest" set but no own key, it returns false and does nothing.
            if (!SecurePrefs.HasKey("FirstQuest") || SecurePrefs.HasKey(GetType().ToString()))
            {
                if (!SecurePrefs.HasKey(GetType().ToString()))
                {
                    return true;
                }
                else
                {
                    if (!SecurePrefs.HasKey(GetType().ToString() + "Money"))
                    {
                        SingletonBehaviour<Player.Player>.Instance.Money += 1000;
                        SecurePrefs.SetInt(GetType().ToString() + "Money", ConstInt.ZERO);
                    }

                    // Each loop raises one stored level to two: power through item 0, rapid
                    // through item 2, size through item 1. Each Upgrade call has to advance its
                    // level for the loop to end.
                    while (SecurePrefs.GetInt(Power.KEY_POWER_LEVEL, ConstInt.ZERO) < ConstInt.TWO)
                    {
                        owner.Upgrade(0);
                    }

                    while (SecurePrefs.GetInt(Rapid.KEY_RAPID_LEVEL, ConstInt.ZERO) < ConstInt.TWO)
                    {
                        owner.Upgrade(2);
                    }

                    while (SecurePrefs.GetInt(Size.KEY_SIZE_LEVEL, ConstInt.ZERO) < ConstInt.TWO)
                    {
                        owner.Upgrade(1);
                    }
                }
            }

            return false;
        }

        private IEnumerator PlayMoneySound()
        {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_treasure_open_01");
            yield return new WaitForSeconds(0.5f);
            SingletonBehaviour<Player.Player>.Instance.Money += 1000;
            SecurePrefs.SetInt(GetType().ToString() + "Money", ConstInt.ZERO);
            SingletonBehaviour<EventSystemManager>.Instance.current.enabled = true;
        }

        protected override IEnumerator Sequence()
        {
            // Setting "FirstQuest" at the start ends the controls guide; this tutorial's own key
            // makes CanExecute finish an interrupted run instead of replaying it.
            SecurePrefs.SetInt("FirstQuest", ConstInt.ONE);
            SecurePrefs.SetInt(GetType().ToString(), ConstInt.ZERO);
            // Scrolling is off so the holes stay over fixed button positions. It is turned back on
            // only after the quest button press.
            scrollRect.vertical = false;
            yield return new WaitForSeconds(Const.FLOAT_ONE);

            Text = "王様\n「おお　まほうつかい！";
            yield return WaitMouseUp();

            Text = "王様\n「あれだけのかずしか　メタルにぬれないとは\n" +
                   "　なにごとだ！";
            yield return WaitMouseUp();

            Text = "王様\n「っていうか　マジごめん！\n" +
                   "　これをわたすのを　わすれていたのじゃ！";
            yield return WaitMouseUp();

            Text = "王様\n「そこのたからばこを　あけるのじゃ。";
            inputMask.Mask(new Rect(200.0f, 863.0f, 260.0f, 100.0f), false);
            yield return WaitMouseUp();

            Text = "まほうつかいは　たからばこをあけた。\n" +
                   "１０００ゴールドを　手に入れた。";
            // Runs alongside the dialogue; the gold lands 0.5 s later while the next tap is
            // awaited.
            StartCoroutine(PlayMoneySound());
            yield return WaitMouseUp();
            inputMask.Mask(new Rect());

            Text = "王様\n「さっそくきたえていくかい？\n" +
                   "　もちろんまほうのつえのことじゃ。";
            yield return WaitMouseUp();

            Text = "アイコンをタッチして　強化画面をひらきましょう\nやじるしにしたがって　強化をしてください";
            // The instruction stays on screen while the player taps the shop icon.
            inputMask.Mask(new Rect(580.0f, 670.0f, 100.0f, 100.0f));

            yield return WaitButtonPress(shopButton);
            message.SetActive(false);
            // The strong, rapid and size holes sit at y 774, 605 and 439, each 150 high. The round
            // of three presses is done twice, which matches the catch-up target of level two.
            inputMask.Mask(new Rect(124.0f, 774.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(strongButton);
            inputMask.Mask(new Rect(124.0f, 605.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(rapidButton);
            inputMask.Mask(new Rect(124.0f, 439.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(sizeButton);
            inputMask.Mask(new Rect(124.0f, 774.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(strongButton);
            inputMask.Mask(new Rect(124.0f, 605.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(rapidButton);
            inputMask.Mask(new Rect(124.0f, 439.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(sizeButton);
            inputMask.Mask(new Rect(15.0f, 1059.0f, 150.0f, 150.0f));
            yield return WaitButtonPress(backButton);
            // Hides the home lower big ad after returning from the shop.
            Ad.Advertiser.Hide(Ad.Advertiser.HOME_LOWER_BIG);
            message.SetActive(true);

            Text = "王様\n「これで　さっきよりはぬれるじゃろう。\n" +
                   "　つぎはじかんいっぱいまで　ぬってくるのじゃ！";
            yield return WaitMouseUp();
            // The final hole sits over the quest button, and the tutorial ends when that button is
            // pressed.
            inputMask.Mask(new Rect(280.0f, 625.0f, 190.0f, 190.0f));

            yield return WaitButtonPress(questButton);
            scrollRect.vertical = true;
        }
    }
}
