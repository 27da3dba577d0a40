/*
 * Plays the closing dialogue once. It runs only after the "CrushHero" key exists and while this
 * type's own key does not. The sequence writes its own key before the first line, so an
 * interrupted run is not shown again. Each Text assignment restarts the typing animation, and
 * WaitMouseUp holds that line until the player taps.
 */
using System.Collections;
using Metal.Security;
using UnityEngine;

namespace Metal.Event.Tutorial
{
    public class CrushHero : Message
    {
        protected override string Name
        {
            get { return @"ダメゆうしゃ"; }
        }

        public override bool CanExecute()
        {
            // Both keys are only tested for presence and their stored values are ignored, so
            // writing zero is enough to mark the event as seen.
            return SecurePrefs.HasKey("CrushHero") && !SecurePrefs.HasKey(GetType().ToString());
        }

        protected override IEnumerator Sequence()
        {
            // Marked as seen before any dialogue plays, so leaving partway through never replays
            // the ending.
            SecurePrefs.SetInt(GetType().ToString(), ConstInt.ZERO);
            yield return new WaitForSeconds(Const.FLOAT_ONE);

            Text = "王様\n「おお　まほうつかい！みごとにまおうと\n" +
                   "　ダメゆうしゃを　たおしたようじゃの！";
            yield return WaitMouseUp();

            Text = "王様\n「まおうたちも　まともになったようじゃし";
            yield return WaitMouseUp();

            Text = "王様\n「みんなから\n" +
                   "　かんしゃのてがみが　とどいておるぞ。";
            yield return WaitMouseUp();

            // The stored user id is read twice; when it is missing or empty, the letter is
            // addressed with the fixed fallback name instead.
            Text = string.Format("まおうからのてがみ\n「{0}さん。",
                string.IsNullOrEmpty(SecurePrefs.GetString(Const.KEY_USER_ID, string.Empty))
                    ? "魔法使い"
                    : SecurePrefs.GetString(Const.KEY_USER_ID, string.Empty));
            yield return WaitMouseUp();

            Text = "　ここまであそんでくれてありがとう！\n" +
                   "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000まおういちどう　より」";
            yield return WaitMouseUp();

            Text = Message.Slime + "からのてがみ\n「わらったり　まがおになったりもしたけれど";
            yield return WaitMouseUp();

            Text = "　わたしたちは　げんきです。\n" +
                   "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000" + Message.Slime + "いちどう　より」";
            yield return WaitMouseUp();

            Text = "王様\n「さて　わしからも　さいごのメッセージじゃ。";
            yield return WaitMouseUp();

            Text = "王様\n「まほうつかいよ　ここからさきは\n" +
                   "　おのれとの　たたかいじゃ！";
            yield return WaitMouseUp();

            Text = "王様\n「つぎのせかい（アプリ）に\n" +
                   "　たびだつ　ことがあっても";
            yield return WaitMouseUp();

            Text = "王様\n「たまには　かおをみせに\n" +
                   "　もどってくるんじゃぞ。";
            yield return WaitMouseUp();
        }
    }
}
