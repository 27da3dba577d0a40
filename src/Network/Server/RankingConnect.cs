/*
 * Drives the ranking screen. It wires the page and view buttons to coroutines that call
 * Ranking.Post, then turn each entry in ranking.rankingList into a row under rankingItemsParent.
 * The isConnection flag is shared state: each refresh sets it, and Update reads it every frame to
 * lock all buttons until the request and the row building finish. The entry point RankingShow
 * first makes sure a player id and a user name exist. It shows error dialogs for timeouts, failed
 * responses and empty rankings, and swaps the upper and lower ads as the canvas opens and closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Metal;
using Metal.Json;
using Metal.Ad;
using Metal.Security;
using Metal.Gui;

namespace Metal.Network.Server
{
    public class RankingConnect : MonoBehaviour
    {
        [SerializeField]
        private Ranking ranking;
        [SerializeField]
        private RequestPlayerId playerId;
        [SerializeField]
        private Button myRankView;
        [SerializeField]
        private Button nextPage;
        [SerializeField]
        private Button prevButton;
        [SerializeField]
        private Button topRankView;
        [SerializeField]
        private GameObject rankingItemsParent;
        [SerializeField]
        private GameObject rankingInfo;
        [SerializeField]
        private GameObject saveNameObject;
        [SerializeField]
        private Canvas rankingCanvas;
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Dialog dialog;

        /// <summary>
        /// True while a page request or row rebuild is running. Update disables every button while
        /// it is set, so a second request cannot start mid-rebuild. Every path out of the refresh
        /// coroutines that clears it does so before showing the error dialog.
        /// </summary>
        private bool isConnection = false;

        /// <summary>
        /// Holds the row objects currently on screen so RankInfoDestroy can remove them.
        /// CreateRankingObject replaces it with an array sized to the fetched list.
        /// </summary>
        private GameObject[] rankInfo = new GameObject[14];

        public long Rank
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public long Stage
        {
            get;
            private set;
        }

        /// <summary>
        /// Reset and set only by the my-rank refresh. It becomes true when that request times out,
        /// fails, returns an error code or finds no ranking data.
        /// </summary>
        public bool IsError
        {
            get;
            private set;
        }

        /// <summary>
        /// Each listener only starts a coroutine. Next and prev pass +1 and -1 as offsets from the
        /// current ranking.Page.
        /// </summary>
        private void Start()
        {
            myRankView.onClick.AddListener(() =>
            {
                ShowMyRank();
            });
            topRankView.onClick.AddListener(() =>
            {
                ShowTopRank();
            });
            nextPage.onClick.AddListener(() =>
            {
                ChangePage(1);
            });
            prevButton.onClick.AddListener(() =>
            {
                ChangePage(-1);
            });
        }

        /// <summary>
        /// Runs every frame. While connected, all five buttons are off. Otherwise the view and back
        /// buttons are re-enabled and ShowPageButton decides the two page buttons.
        /// </summary>
        private void Update()
        {
            if (isConnection)
            {
                myRankView.interactable = false;
                topRankView.interactable = false;
                backButton.interactable = false;
                nextPage.interactable = false;
                prevButton.interactable = false;
            }
            else
            {
                myRankView.interactable = true;
                topRankView.interactable = true;
                backButton.interactable = true;
                ShowPageButton();
            }
        }

        /// <summary>
        /// Removes the rows before hiding the canvas, so the next RankingShow starts with an empty
        /// list. It also swaps the ads back to the home layout.
        /// </summary>
        public void GoHome()
        {
            RankInfoDestroy();
            rankingCanvas.gameObject.SetActive(false);
            Advertiser.Hide(Advertiser.HOME_UPPER_SMALL);
            Advertiser.Show(Advertiser.HOME_LOWER_BIG);
        }

        public void RankingShow()
        {
            StartCoroutine(RequestRankingData());
        }

        /// <summary>
        /// Runs the first-open sequence: player id, then user name, then ranking data. Each failure
        /// exits early and leaves the canvas closed, except the missing-name case, which opens the
        /// canvas with only the name input.
        /// </summary>
        private IEnumerator RequestRankingData()
        {
            // A PlayerId of 0 means no id has been issued yet, so one is requested with a 5-second
            // timeout. The result is not checked here.
            if (playerId.PlayerId == 0)
            {
                yield return playerId.Post(5);
            }

            // ユーザ名が未登録の場合は名前入力欄を表示する
            if (string.IsNullOrEmpty(ranking.UserName))
            {
                ShowNameInputField();
                Advertiser.Show(Advertiser.HOME_UPPER_SMALL);
                Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
                yield break;
            }

            // Requests page 0 with a 5-second timeout, the same request the my-rank refresh sends.
            yield return ranking.Post(0, 5);

            // ランキングデータが存在しない場合の判定とダイアログの表示
            if (ranking.NoRankingData)
            {
                // The large lower ad is hidden only while the dialog is up and is restored once
                // the player confirms it.
                Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
                yield return ranking.WaitDialogEnter(dialog, "エラー", "王様\n「まだランキングは　みれないのじゃ\n　じかんを　おいて　またくるのじゃ！");
                Advertiser.Show(Advertiser.HOME_LOWER_BIG);
                yield break;
            }

            // The empty-ranking case is checked before these flags, so it gets its own message
            // instead of the generic network error.
            if (ranking.IsTimeOut || ranking.IsResponceError || ranking.HasErrorCode)
            {
                Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
                yield return ranking.WaitDialogEnter(dialog, "通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");
                Advertiser.Show(Advertiser.HOME_LOWER_BIG);
                yield break;
            }
            // The canvas is shown only after every row has been built.
            yield return CreateRankingObject();
            rankingCanvas.gameObject.SetActive(true);
            Advertiser.Show(Advertiser.HOME_UPPER_SMALL);
            Advertiser.Hide(Advertiser.HOME_LOWER_BIG);
        }

        private void ShowNameInputField()
        {
            rankingCanvas.gameObject.SetActive(true);
            saveNameObject.SetActive(true);
        }

        public void ShowMyRank()
        {
            StartCoroutine(CreateArroundOfMyRank());
        }

        /// <summary>
        /// Refreshes the list with the page-0 request. Old rows are destroyed only after a
        /// successful response, so on any error the previous rows stay on screen.
        /// </summary>
        private IEnumerator CreateArroundOfMyRank()
        {
            // ボタン類のタッチを切る
            isConnection = true;
            IsError = false;
            yield return ranking.Post(0, 5);
            if (ranking.IsTimeOut ||
                       ranking.IsResponceError ||
                       ranking.HasErrorCode ||
                       ranking.NoRankingData)
            {
                isConnection = false;
                IsError = true;
                yield return ranking.WaitDialogEnter(dialog, "通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");
                yield break;
            }
            RankInfoDestroy();
            yield return CreateRankingObject();
            isConnection = false;
        }

        private void ShowTopRank()
        {
            StartCoroutine(CreateArroundOfAssignRank(1));
        }

        /// <summary>
        /// Loads a numbered page. Pages outside 1..MaximumPage return at once without setting
        /// isConnection, so no request is sent. For example, page 0 or MaximumPage + 1 are both
        /// ignored.
        /// </summary>
        private IEnumerator CreateArroundOfAssignRank(long page)
        {
            if (page < 1 || page > ranking.MaximumPage)
            {
                yield break;
            }

            // ボタン類のタッチを切る
            isConnection = true;

            yield return ranking.Post(page, 5);
            if (ranking.IsTimeOut ||
                       ranking.IsResponceError ||
                       ranking.HasErrorCode ||
                       ranking.NoRankingData)
            {
                isConnection = false;
                yield return ranking.WaitDialogEnter(dialog, "通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");
                yield break;
            }
            RankInfoDestroy();
            yield return CreateRankingObject();
            isConnection = false;
        }

        /// <summary>
        /// Builds one row per list entry and yields a frame after each, so rows appear one per
        /// frame. The row prefab's children are read by position: child 0 holds the rank, child 1
        /// the name and child 2 the stage. The player's own entry (me == 1) is tinted yellow and
        /// shows the locally stored UserName instead of the server name.
        /// </summary>
        private IEnumerator CreateRankingObject()
        {
            rankInfo = new GameObject[ranking.rankingList.Count];

            for(int i=0;i < rankInfo.Length;i++)
            {
                rankInfo[i] = Instantiate(rankingInfo);
                rankInfo[i].transform.SetParent(rankingItemsParent.transform);
                // The scale is reset to 1 after reparenting so the row is not scaled by the
                // parent's transform.
                rankInfo[i].transform.localScale = new Vector3(1, 1, 1);
                rankInfo[i].transform.GetChild(0).GetComponent<Text>().text = ranking.rankingList[i].rank.ToString();
                rankInfo[i].transform.GetChild(2).GetComponent<Text>().text = ranking.rankingList[i].stg.ToString();

                if(ranking.rankingList[i].me == 1)
                {
                    rankInfo[i].GetComponent<Image>().color = Color.yellow;
                    rankInfo[i].transform.GetChild(1).GetComponent<Text>().text = ranking.UserName;
                }
                else
                {
                    rankInfo[i].GetComponent<Image>().color = Color.white;
                    rankInfo[i].transform.GetChild(1).GetComponent<Text>().text = ranking.rankingList[i].name;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Destroys rows from last to first. The array itself is kept, so calling this twice
        /// destroys the same references again.
        /// </summary>
        private void RankInfoDestroy()
        {
            if (rankInfo == null)
            {
                return;
            }
            for(int a=rankInfo.Length - 1;a >= 0;a--)
            {
                Destroy(rankInfo[a]);
            }
        }

        /// <summary>
        /// Clears the current rows before starting the request. The target page is the current page
        /// plus the offset, so from page 3 an offset of -1 requests page 2.
        /// </summary>
        public void ChangePage(long feedpage)
        {
            RankInfoDestroy();
            StartCoroutine(CreateArroundOfAssignRank(ranking.Page + feedpage));
        }

        /// <summary>
        /// Prev is enabled only above page 1, and next only below MaximumPage. For example, with
        /// Page 1 and MaximumPage 3, prev is off and next is on.
        /// </summary>
        private void ShowPageButton()
        {
            if(ranking.Page > 1)
            {
                prevButton.interactable = true;
            }
            else
            {
                prevButton.interactable = false;
            }

            if(ranking.Page < ranking.MaximumPage)
            {
                nextPage.interactable = true;
            }
            else
            {
                nextPage.interactable = false;
            }
        }
    }
}
