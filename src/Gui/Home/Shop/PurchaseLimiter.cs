/*
 * Tracks paid purchases per calendar month and the player's birth year and month, all stored in
 * SecurePrefs. Shop items add to TotalPaymentOfMonth on each charge. Init clears that total and
 * the caution flag whenever the stored month differs from the current one. Age is derived from
 * Birthday, which TryRegisterBirthday sets once through a dialog.
 */
using System;
using System.Collections;
using UnityEngine;
using Metal.Security;

namespace Metal.Gui.Home.Shop
{
    public static class PurchaseLimiter
    {
        /// <summary>
        /// 今月の支払い総額
        /// </summary>
        public static int TotalPaymentOfMonth
        {
            get { return SecurePrefs.GetInt("TotalPaymentOfMonth", 0); }
            set
            {
                SecurePrefs.SetInt("TotalPaymentOfMonth", value);
            }
        }

        /// <summary>
        /// 集計月
        /// </summary>
        static int Month
        {
            get
            {
                return SecurePrefs.GetInt("TotalPaymentCheckMonth", 0);
            }
            set
            {
                SecurePrefs.SetInt("TotalPaymentCheckMonth", value);
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            // A first launch reads 0, which matches no month number, so the first run also records
            // the month and resets the total.
            if (Month != DateTime.Now.Month)
            {
                Month = DateTime.Now.Month;
                TotalPaymentOfMonth = 0;
                Caution100000 = false;
            }
        }

        /// <summary>
        /// 注意覧10万円以上
        /// </summary>
        public static bool Caution100000
        {
            get
            {
                // Stored as 1 or 0; any other stored value reads as false.
                return SecurePrefs.GetInt("Caution100000", 0) == 1;
            }
            set
            {
                SecurePrefs.SetInt("Caution100000", value ? 1 : 0);
            }
        }

        /// <summary>
        /// 誕生日
        /// </summary>
        public static DateTime Birthday
        {
            get
            {
                // The day is always 1; without a stored birthday this is year 1, month 1.
                return new DateTime(SecurePrefs.GetInt("BirthdayYear", 1), SecurePrefs.GetInt("BirthdayMonth", 1), 1);
            }
            private set
            {
                SecurePrefs.SetInt("BirthdayYear", value.Year);
                SecurePrefs.SetInt("BirthdayMonth", value.Month);
            }
        }

        /// <summary>
        /// 年齢
        /// </summary>
        public static int Age
        {
            get
            {
                var today = DateTime.Today;
                int age = today.Year - Birthday.Year;
                // Subtracts one while this year's birthday is still ahead. For someone born in
                // month 6 of year Y, the raw 20 becomes 19 in month 5 of year Y+20. Because the
                // stored day is 1, the birthday counts as reached on the first of its month.
                age -= (Birthday > today.AddYears(-age)) ? 1 : 0;
                return age;
            }
        }

        /// <summary>
        /// 誕生日登録
        /// 登録済みの場合は何もしない
        /// </summary>
        /// <param name="birthdayRegister"></param>
        public static IEnumerator TryRegisterBirthday(BirthdayRegister birthdayRegister)
        {
            // The year key marks a birthday as registered; the coroutine then ends without showing
            // the dialog.
            if (SecurePrefs.HasKey("BirthdayYear")) yield break;

            bool dialogEnter = false;
            // The callback stores the chosen birthday, marks the dialog done and hides it; the
            // loop below waits one frame at a time until that happens.
            birthdayRegister.Show(dt =>
            {
                Birthday = dt;
                dialogEnter = true;
                birthdayRegister.Hide();
            });
            while (!dialogEnter)
                yield return null;
        }
    }
}
