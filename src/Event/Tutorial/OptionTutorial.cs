/*
 * Once the contact level reaches nine, walks the player through opening a chest for 1500 gold and
 * buying fairy upgrades in the shop. Dialogue alternates with masked button presses, and each
 * WaitButtonPress opens a hole over one button. If a run was started but not finished, CanExecute
 * grants the gold and applies the upgrades directly, then returns false so the sequence is not
 * replayed. The money key, written by either PlayMoneySound or CanExecute, keeps the gold from
 * being given twice.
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
    public class OptionTutorial : Message
    {
        [SerializeField] private Owner owner;

        [SerializeField] private Button shopButton;

        [SerializeField] private Button tabButton;

        [SerializeField] private Button optionButton;

        [SerializeField] private Button followButton;

        protected override string Name
        {
            get { return @"妖精強化"; }
        }

        public override bool CanExecute()
        {
            // A missing key reads as -1, which fails the check.
            if (SecurePrefs.GetInt("ContactLevel", ConstInt.MINUS_ONE) >= ConstInt.NINE)
            {
                if (!SecurePrefs.HasKey(GetType().ToString()))
                {
                    return true;
                }
                else
                {
                    if (!SecurePrefs.HasKey(GetType().ToString() + "Money"))
                    {
                        // Gold is granted here only if the chest step never credited it.
                        SingletonBehaviour<Player.Player>.Instance.Money += 1500;
                        SecurePrefs.SetInt(GetType().ToString() + "Money", ConstInt.ZERO);
                    }

                    // A follow level below one gets a single upgrade of item 5.
                    if (SecurePrefs.GetInt(OptionFollow.KEY_OPTION_FOLLOW, ConstInt.ZERO) < ConstInt.ONE)
                    {
                        owner.Upgrade(5);
                    }

                    // Keeps upgrading item 4 until the stored option level reaches three, so each
                    // Upgrade(4) call has to raise that stored value for the loop to end.
                    while (SecurePrefs.GetInt(OptionLevel.KEY_OPTION_LEVEL, ConstInt.ZERO) < ConstInt.THREE)
                    {
                        owner.Upgrade(4);
                    }
                }
            }

            return false;
        }
        
        private IEnumerator PlayMoneySound()
        {
            SingletonBehaviour<AudioManager>.Instance.PlaySound("se_btl_treasure_open_01");
            yield return new WaitForSeconds(0.5f);
            SingletonBehaviour<Player.Player>.Instance.Money += 1500;
            SecurePrefs.SetInt(GetType().ToString() + "Money", ConstInt.ZERO);
            // Re-enables the current event system only after the gold has been credited.
            SingletonBehaviour<EventSystemManager>.Instance.current.enabled = true;
        }

        protected override IEnumerator Sequence()
        {
            // Written first, so if this run is cut short, a later CanExecute takes the catch-up
            // branch.
            SecurePrefs.SetInt(GetType().ToString(), ConstInt.ZERO);
            yield return new WaitForSeconds(Const.FLOAT_ONE);

            Text = "王様\n「まほうつかいよ　どうしたのじゃ？\n" +
                   "　かおがつかれておるぞ。";
            yield return WaitMouseUp();

            Text = "王様\n「なんと！　まおうにそうぐうしたと！";
            yield return WaitMouseUp();

            Text = "王様\n「ダメゆうしゃを　つれていながら\n" +
                   "　よくぞ　もどってこれたものじゃ。";
            yield return WaitMouseUp();

            Text = "王様\n「このさきは　おぬしらふたりでは\n" +
                   "　きびしいたたかいと　なるであろう。";
            yield return WaitMouseUp();

            Text = "王様\n「ようせいと　はなしはつけてある\n" +
                   "　つれてゆくがよい。";
            yield return WaitMouseUp();

            Text = "王様\n「えーと。　ようせいをつれていくには\n" +
                   "　ゴールドがいるのじゃ。";
            yield return WaitMouseUp();

            Text = "王様\n「そこのたからばこを　あけるのじゃ。";
            // Opens a hole over the chest without the finger; the tap is taken by WaitMouseUp, not
            // by a button.
            inputMask.Mask(new Rect(200.0f, 863.0f, 260.0f, 100.0f), false);
            yield return WaitMouseUp();

            Text = "まほうつかいは　たからばこをあけた。\n" +
                   "１５００ゴールドを　手に入れた。";
            // Runs alongside the dialogue, so the gold arrives 0.5 s later while the next tap is
            // awaited.
            StartCoroutine(PlayMoneySound());
            yield return WaitMouseUp();
            // A zero rect covers the screen again.
            inputMask.Mask(new Rect());

            Text = "王様\n「さっそく装備していくかい？\n" +
                   "　もちろんようせいのことじゃ。";
            yield return WaitMouseUp();
            inputMask.Mask(new Rect(580.0f, 670.0f, 100.0f, 100.0f));

            yield return WaitButtonPress(shopButton);
            // The dialogue is hidden while the player works through the shop.
            message.SetActive(false);
            inputMask.Mask(new Rect(188.0f, 949.5f, 374.0f, 80.0f));
            yield return WaitButtonPress(tabButton);
            inputMask.Mask(new Rect(124.0f, 605.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(followButton);
            inputMask.Mask(new Rect(124.0f, 774.0f, 500.0f, 150.0f));
            // The option button is pressed three times in a row, through the same hole each time.
            yield return WaitButtonPress(optionButton);
            inputMask.Mask(new Rect(124.0f, 774.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(optionButton);
            inputMask.Mask(new Rect(124.0f, 774.0f, 500.0f, 150.0f));
            yield return WaitButtonPress(optionButton);
            message.SetActive(true);

            Text = "王様\n「ようせいのさたも　かねしだい！";
            yield return WaitMouseUp();
        }
    }
}
