/*
 * Runs in-app purchases of six consumable items through Unity IAP and reports each step to the
 * game's server. Awake registers the products and starts store initialization, and the store calls
 * back OnInitialized, after which Start and Update can drain the pending table. Purchase starts a
 * coroutine that applies monthly spending and age limits, posts a start request to the server,
 * then hands the product to the store. ProcessPurchase validates the receipt, records the purchase
 * in a dictionary keyed by transaction ID and raises isFinishPurchase. Update turns that flag into
 * a ConsumePendingProduct run, which confirms each record with the store, calls owner.ItemCharging
 * and posts the result to the server.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Metal.Gui.Home.Shop;
using Metal.Gui;
using Metal.Network.Server;
using Metal.Json;

namespace Metal.Purchase
{
    /// <summary>
    /// Singleton MonoBehaviour that is also the store's IStoreListener, so Unity IAP delivers
    /// initialization and purchase callbacks to this instance.
    /// </summary>
    public class Purchaser : MonoBehaviourSingleton<Purchaser>, IStoreListener
    {
        /// <summary>
        /// 商品オーナ
        /// </summary>
        [SerializeField]
        private Metal.Gui.Home.Shop.Owner owner = null;

        /// <summary>
        /// ダイアログ
        /// </summary>
        [SerializeField]
        private Dialog dialog = null;

        /// <summary>
        /// 誕生日入力画面
        /// </summary>
        [SerializeField]
        private BirthdayRegister birthdayRegister = null;

        /// <summary>
        /// 購入開始
        /// </summary>
        [SerializeField]
        private StartPurchase startPurchase = null;

        /// <summary>
        /// 購入完了
        /// </summary>
        [SerializeField]
        private FinishPurchase finishPurchase = null;

        /// <summary>
        /// 課金ストアのコントローラー
        /// </summary>
        private IStoreController storeController;

        /// <summary>
        /// Set together with storeController in OnInitialized; IsInitialize requires both to be
        /// non-null.
        /// </summary>
        private IExtensionProvider extensionProvider;

        /// <summary>
        /// Receipt validator built in Awake from the Google Play and Apple tangle data and the
        /// bundle identifier; ProcessPurchase passes each raw receipt through it and treats any
        /// exception as a failed validation.
        /// </summary>
        private CrossPlatformValidator validate;

        /// <summary>
        /// 購入結果
        /// </summary>
        private BuyFailureReason purchaseResult;

        /// <summary>
        /// 商品情報
        /// </summary>
        private Product purchaseProduct;

        /// <summary>
        /// 保留中商品リスト
        /// </summary>
        private Dictionary<string, PendingProduct> pendingProduct;

        /// <summary>
        /// 初期化状態
        /// </summary>
        private InitializeState initPurchaseState;

        /// <summary>
        /// 商品ID
        /// </summary>
        private string productIdPurchased = string.Empty;

        /// <summary>
        /// 取引ID
        /// </summary>
        private string transactionId = string.Empty;

        /// <summary>
        /// レシート
        /// </summary>
        private string receipt = string.Empty;

        /// <summary>
        /// 購入中
        /// </summary>
        private bool isPurchasing;

        /// <summary>
        /// 購入完了
        /// </summary>
        private bool isFinishPurchase;

        /// <summary>
        /// 商品のインデックス
        /// </summary>
        private int productNumber;

        /// <summary>
        /// 商品IDリスト
        /// </summary>
        private string[] productIds = new string[]
        {
            "jp.co.peltalin.metal.strong",
            "jp.co.peltalin.metal.wide",
            "jp.co.peltalin.metal.rapid",
            "jp.co.peltalin.metal.all",
            "jp.co.peltalin.metal.fairylevel",
            "jp.co.peltalin.metal.fairyfollow",
        };

        /// <summary>
        /// 購入プラットフォーム
        /// </summary>
        private int PurchasePlatform
        {
            // Platform code sent with every finishPurchase post: 0 on Android, 1 on an iOS player
            // and -1 anywhere else, such as the editor.
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return 0;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
        }

        private void Awake()
        {
            // Skips setup when IsInitialize already reports both store references set, so a second
            // store initialization is not started.
            if (IsInitialize()) return;

            // 初期化中
            this.initPurchaseState = InitializeState.Initializing;

            // ビルダーを生成
            ConfigurationBuilder builder =
                ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Android のとき公開鍵を登録する
            builder.Configure<IGooglePlayConfiguration>().SetPublicKey(
                "GOOGLE_PLAY_PUBLIC_KEY"
            );

            // すべての商品を登録する
            foreach (var productId in productIds)
            {
                // PurchaseCoroutine reads storeController.products.all[number] but posts
                // productIds[number], so the same index must name the same product in both.
                builder.AddProduct(productId, ProductType.Consumable);
            }

            // 購入情報が正しいか検証するためのキーを生成
            this.validate = new CrossPlatformValidator(
                GooglePlayTangle.Data(),  // Android 用の鍵
                AppleTangle.Data(),       // iOS 用の鍵
                Application.bundleIdentifier  // バンドルID
            );

            // 課金ストア初期化
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Polls once per frame until OnInitialized has stored the controller, then creates the
        /// pending table and drains it.
        /// </summary>
        private IEnumerator Start()
        {
            while (!IsInitialize())
            {
                yield return null;
            }

            // The dictionary exists only from this point; until then GetPendingProducts returns
            // null.
            this.pendingProduct = new Dictionary<string, PendingProduct>(); 
            if (GetPendingProducts() != null)
            {
                yield return ConsumePendingProduct();
            }
        }

        private void Update()
        {
            if (!IsInitialize()) return;

            // ProcessPurchase raises this flag inside a store callback; clearing it before
            // starting the coroutine means each raise starts one ConsumePendingProduct run.
            if (isFinishPurchase)
            {
                isFinishPurchase = false;
                StartCoroutine(ConsumePendingProduct());
            }
        }

        /// <summary>
        /// 初期化済み
        /// </summary>
        /// <returns>初期化していればtrue、それ以外はfalse</returns>
        private bool IsInitialize()
        {
            // Both references are assigned only in OnInitialized, so a failed or still-running
            // initialization leaves this false.
            return storeController != null && extensionProvider != null;
        }

        /// <summary>
        /// 購入処理
        /// </summary>
        /// <param name="number">商品のインデックス</param>
        public void Purchase(int number)
        {
            // Blocks overlapping purchases: isPurchasing stays true from the coroutine's start
            // until a limit dialog, a server error, ProcessPurchase or OnPurchaseFailed clears it.
            if (isPurchasing) return;  // 購入中なら処理を抜ける

            StartCoroutine(PurchaseCoroutine(number));  // 購入開始
        }

        private IEnumerator PurchaseCoroutine(int number)
        {
            isPurchasing = true;

            // 商品情報を取得
            Product product = storeController.products.all[number];

            // The first time a purchase would push the month past 100000 (e.g. 95000 spent plus a
            // 6000 item gives 101000), only the warning is shown and the coroutine ends;
            // Caution100000 is then set, so the next tap skips it and goes on to the age checks.
            if (PurchaseLimiter.TotalPaymentOfMonth + product.metadata.localizedPrice > 100000 &&
                PurchaseLimiter.Caution100000 == false)
            {
                yield return WaitForDialogEnter(string.Empty, "このアイテムを購入すると今月の課金額が10万円を超えます。よろしいですか？");
                isPurchasing = false;
                PurchaseLimiter.Caution100000 = true;
                yield break;
            }

            // 購入したら 10000 を超える場合
            if (PurchaseLimiter.TotalPaymentOfMonth + product.metadata.localizedPrice > 10000)
            {
                // Age is read only after TryRegisterBirthday finishes; above 10000 the buyer must
                // be 20 or older. Example: 8000 spent plus a 3000 item gives 11000, so a
                // 17-year-old stops here.
                yield return PurchaseLimiter.TryRegisterBirthday(birthdayRegister);
                if (PurchaseLimiter.Age < 20)
                {
                    yield return WaitForDialogEnter(string.Empty, "このアイテムを購入すると今月の課金額が1万円を超えるため、20歳未満は購入できません。");
                    isPurchasing = false;
                    yield break;
                }
            }

            // 購入したら 5000 を超える場合
            if (PurchaseLimiter.TotalPaymentOfMonth + product.metadata.localizedPrice > 5000)
            {
                // Same flow for the 5000 threshold with a minimum age of 15; a purchase that
                // passed the 10000 check also reaches here and calls TryRegisterBirthday again.
                // Example: 4000 plus 1500 gives 5500, blocking a 14-year-old.
                yield return PurchaseLimiter.TryRegisterBirthday(birthdayRegister);
                if (PurchaseLimiter.Age < 15)
                {
                    yield return WaitForDialogEnter(string.Empty, "このアイテムを購入すると今月の課金額が5千円を超えるため、15歳未満は購入できません。");
                    isPurchasing = false;
                    yield break;
                }
            }

            // 購入に失敗したニュアンスを判断する
            if (BuyFailureResult(product, string.Empty) == BuyFailureReason.None)
            {
                // The server is told which product is starting before the store is involved,
                // passing 5.0f; the PaymentId from this request is later copied into pending
                // records and into the cancel report.
                yield return startPurchase.Post(productIds[number], 5.0f);
                if (startPurchase.IsTimeOut || startPurchase.IsResponceError || startPurchase.HasErrorCode)
                {
                    yield return WaitForDialogEnter("通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");
                    isPurchasing = false;
                    yield break;
                }

                // Kept in a field because ProcessPurchase arrives later through the store callback
                // without the index and uses this value for the pending record and for
                // owner.ItemCharging.
                productNumber = number;
                storeController.InitiatePurchase(product);
            }
            else
            {
                // Any reason other than None, whatever its value, ends here with the same generic
                // error dialog.
                yield return WaitForDialogEnter("エラー", "王様\n「よきせぬ　エラーが　はっせいしたのじゃ\n　すまぬが　じかんをおいて\n　もういちど　ためすのじゃ！");
                isPurchasing = false;
                yield break;
            }
        }

        /// <summary>
        /// 課金が成功するかの判定する
        /// </summary>
        /// <param name="product">商品</param>
        /// <param name="developerPayload">キーになるペイロード</param>
        /// <returns>購入失敗の理由</returns>
        private BuyFailureReason BuyFailureResult(Product product, string developerPayload)
        {
            // Checks run in order: store initialization, product availability, network
            // reachability, then on Android a non-null payload; the first failing one decides the
            // result, and any exception becomes Unknown.
            try
            {
                // 初期化されているかチェック
                if (!IsInitialize())
                {
                    BuyFailureReason reason = BuyFailureReason.Unknown;

                    // Every listed state maps to NotInitialization; a state not listed keeps
                    // Unknown.
                    switch (initPurchaseState)
                    {
                        case InitializeState.NotInitilization: reason = BuyFailureReason.NotInitialization; break;
                        case InitializeState.Failure: reason = BuyFailureReason.NotInitialization; break;
                        case InitializeState.Initializing: reason = BuyFailureReason.NotInitialization; break;
                    }

                    return reason;
                }

                // 商品に問題があるかチェック
                if (product == null || !product.availableToPurchase)
                {
                    return BuyFailureReason.NotInitialization;
                }

                // サーバとの通信が可能かチェック
                if (!HasNetworkConnection())
                {
                    return BuyFailureReason.NotInitialization;
                }

                if (Application.platform == RuntimePlatform.Android)
                {
                    if (developerPayload == null)
                    {
                        return BuyFailureReason.NotInitialization;
                    }
                }

                return BuyFailureReason.None;
            }
            catch (Exception)
            {
                return BuyFailureReason.Unknown;
            }
        }

        /// <summary>
        /// 未消費商品を処理する
        /// </summary>
        private IEnumerator ConsumePendingProduct()
        {
            // Works on a copy of the dictionary values, because ConfirmPendingPurchase removes
            // entries from pendingProduct while this loop runs.
            PendingProduct[] pendingProducts = GetPendingProducts();
            if (pendingProducts != null)
            {
                foreach (PendingProduct product in pendingProducts)
                {
                    // The store confirmation and the ItemCharging call happen before the result is
                    // posted to the server.
                    ConfirmPendingPurchase(product.product, product.number, product.status);
                    yield return finishPurchase.Post(product.paymentId, (int)product.status, product.transactionId, product.receipt, PurchasePlatform, 5.0f);
                    
                    int retryCount = 0;
                    // After the first post fails, it is retried while retryCount is 0 to 3, so one
                    // product gets at most five posts. The error dialog then ends the whole
                    // coroutine, and later products in the array are not processed in this run.
                    while (finishPurchase.IsTimeOut || finishPurchase.IsResponceError || finishPurchase.HasErrorCode)
                    {
                        if (retryCount > 3)
                        {
                            yield return WaitForDialogEnter("通信エラー", "王様\n「すまんが\n　でんぱのよい　ところで\n　リトライを　するのじゃ！");
                            yield break;
                        }

                        retryCount += 1;
                        yield return finishPurchase.Post(product.paymentId, (int)product.status, product.transactionId, product.receipt, PurchasePlatform, 5.0f);
                    }

                    // Waits one frame between products.
                    yield return null;
                }
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// サーバとの通信が可能をチェックする
        /// </summary>
        /// <returns>サーバ</returns>
        private bool HasNetworkConnection()
        {
            // Reports only whether Unity sees any reachable network; the server itself is not
            // contacted.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        /// <summary>
        /// ダイアログを待機する
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ</param>
        private IEnumerator WaitForDialogEnter(string title, string message)
        {
            // The dialog's callback sets this local flag and hides the dialog, and the loop polls
            // it each frame, so a caller yielding on this coroutine resumes only after the player
            // confirms.
            bool dialogEnter = false;
            dialog.Show(title, message, delegate { dialogEnter = true; dialog.Hide(); });

            // ダイアログを待機する
            while (!dialogEnter)
            {
                yield return null;
            }
        }

        /// <summary>
        /// 購入処理を確認する
        /// </summary>
        /// <param name="product">商品</param>
        /// <param name="number">商品のインデックス</param>
        /// <param name="reason">購入失敗の理由</param>
        private void ConfirmPendingPurchase(Product product, int number, BuyFailureReason reason)
        {
            // 初期化されていなかったら抜ける
            if (!IsInitialize()) return;

            // ネットワークが使用不可能なら抜ける
            if (!HasNetworkConnection()) return;

            // Reached only when the store is ready and a network is reachable; otherwise nothing
            // is confirmed or charged, yet ConsumePendingProduct still posts the status. Passing
            // Complete removes the entry for this transaction unless the product has no receipt,
            // since UpdatePendingProduct returns first in that case.
            this.storeController.ConfirmPendingPurchase(product);
            UpdatePendingProduct(product.transactionID, product, number, reason, PurchaseProcessingResult.Complete);

            // レシート検証に成功していなければ課金しない
            if (reason != BuyFailureReason.None) return;

            // 課金
            this.owner.ItemCharging(number);
        }

        /// <summary>
        /// 保留中の商品を取得
        /// </summary>
        /// <returns>保留中のプロダクト</returns>
        private PendingProduct[] GetPendingProducts()
        {
            // Returns null rather than an empty array when nothing is pending, so callers only
            // test for null.
            if (!IsInitialize()) return null;
            if (pendingProduct == null) return null;
            if (pendingProduct.Values.Count == 0) return null;

            PendingProduct[] pending = new PendingProduct[pendingProduct.Values.Count];
            pendingProduct.Values.CopyTo(pending, 0);

            return pending;
        }

        /// <summary>
        /// 保留中の製品を追加する
        /// </summary>
        /// <param name="transactionId">取引ID</param>
        /// <param name="product">商品</param>
        /// <param name="number">商品のインデックス</param>
        /// <param name="reason">購入失敗の理由</param>
        /// <param name="result">プロダクト処理の結果</param>
        private void UpdatePendingProduct(string transactionId, Product product, int number, BuyFailureReason reason, PurchaseProcessingResult result)
        {
            // レシートがなかったら抜ける
            if (!product.hasReceipt) return;

            // The record mixes the passed product and number with values captured elsewhere: the
            // payment ID from the last start request, plus the product ID, transaction ID and
            // escaped receipt stored by ProcessPurchase. pending.transactionId reads the field,
            // while the dictionary key is the transactionId parameter.
            PendingProduct pending = new PendingProduct();
            pending.product = product;
            pending.number = number;
            pending.paymentId = startPurchase.PaymentId;
            pending.productId = productIdPurchased;
            pending.transactionId = this.transactionId;
            pending.receipt = receipt;
            pending.status = reason;

            // Pending replaces any entry under the same key, so a repeated callback for one
            // transaction leaves one record with the newest values.
            if (result == PurchaseProcessingResult.Pending)
            {
                if (pendingProduct.ContainsKey(transactionId))
                {
                    pendingProduct.Remove(transactionId);
                }

                pendingProduct.Add(transactionId, pending);
            }
            else if(result == PurchaseProcessingResult.Complete)
            {
                // Complete only removes; any other result leaves the table unchanged.
                if (pendingProduct.ContainsKey(transactionId))
                {
                    pendingProduct.Remove(transactionId);
                }
            }
        }

        /// <summary>
        /// 初期化成功時の処理
        /// </summary>
        /// <param name="controller">ストアのコントローラ</param>
        /// <param name="extensions">ストアに定義されている拡張</param>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Setting both references is what makes IsInitialize true and releases Start's wait
            // loop.
            this.storeController = controller;
            this.extensionProvider = extensions;
            this.initPurchaseState = InitializeState.Successful;
        }

        /// <summary>
        /// 初期化失敗ときの処理
        /// </summary>
        /// <param name="error">失敗した理由</param>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // The references stay null, so Start keeps waiting and BuyFailureResult reports
            // NotInitialization.
            this.initPurchaseState = InitializeState.Failure;
        }

        /// <summary>
        /// 購入処理
        /// </summary>
        /// <param name="eventArgs">購入情報</param>
        /// <returns>常にPending</returns>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs eventArgs)
        {
            // Always returns Pending, so the transaction stays open until ConsumePendingProduct
            // calls ConfirmPendingPurchase for it.
            string id = eventArgs.purchasedProduct.definition.id;
            Product product = eventArgs.purchasedProduct;

            // 商品IDがなければ処理しない
            if (id == null)
            {
                // 購入失敗理由を初期化されていない
                this.purchaseResult = BuyFailureReason.NotInitialization;
                // With no ID the record is stored as NotInitialization, but isFinishPurchase is
                // not raised, so Update starts no consume run for it.
                this.isPurchasing = false;

                // 保留中にする
                UpdatePendingProduct(product.transactionID, product, productNumber, this.purchaseResult, PurchaseProcessingResult.Pending);
                return PurchaseProcessingResult.Pending;
            }

            try
            {
                // 商品情報を取得
                IPurchaseReceipt[] result = validate.Validate(eventArgs.purchasedProduct.receipt);

                //// 商品情報を取得
                foreach (IPurchaseReceipt receipt in result)
                {
                    // When several receipts are returned, each pass overwrites these fields, so
                    // the last receipt's values are the ones stored.
                    this.productIdPurchased = receipt.productID;
                    this.transactionId = receipt.transactionID;

                    // The raw receipt is parsed as AndroidPayload and its Payload URL-escaped as
                    // UTF-8 for the server post; a parse or validation exception jumps to the
                    // catch, which records Unknown instead of None.
                    AndroidPayload android = JsonParser.Deserialize<AndroidPayload>(eventArgs.purchasedProduct.receipt);
                    this.receipt = WWW.EscapeURL(android.Payload, System.Text.Encoding.UTF8);
                }

                // 購入理由を成功にする
                this.purchaseResult = BuyFailureReason.None;
                UpdatePendingProduct(product.transactionID, product, productNumber, this.purchaseResult, PurchaseProcessingResult.Pending);
            }
            catch (Exception)
            {
                // 購入理由を不明にする
                this.purchaseResult = BuyFailureReason.Unknown;
                UpdatePendingProduct(product.transactionID, product, productNumber, this.purchaseResult, PurchaseProcessingResult.Pending);
            }

            this.isPurchasing = false;
            // Both the success and catch paths end here, so Update consumes the record, and
            // ConfirmPendingPurchase calls ItemCharging only when the status is None.
            this.isFinishPurchase = true;

            // 未処理の商品はある
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// 購入失敗
        /// </summary>
        /// <param name="item">商品情報</param>
        /// <param name="reason">失敗した理由</param>
        public void OnPurchaseFailed(Product item, PurchaseFailureReason reason)
        {
            // A user cancel is posted to the server with status value 2, the last start request's
            // payment ID and the item's transaction data; any other reason only shows the error
            // dialog.
            this.isPurchasing = false;
            if (reason == PurchaseFailureReason.UserCancelled)
            {
                StartCoroutine(finishPurchase.Post(startPurchase.PaymentId, 2, item.transactionID, item.receipt, PurchasePlatform, 5.0f));
            }
            else
            {
                StartCoroutine(WaitForDialogEnter("エラー", "王様\n「よきせぬ　エラーが　はっせいしたのじゃ\n　すまぬが　じかんをおいて\n　もういちど　ためすのじゃ！"));
            }
        }

        /// <summary>
        /// 購入失敗の理由
        /// </summary>
        private enum BuyFailureReason : int
        {
            /// <summary>
            /// Only three distinct values exist: 0 for None, 1 shared by the five failure names,
            /// and 3 for Unknown. ConsumePendingProduct casts the value to int as the posted
            /// status.
            /// </summary>
            None = 0,                   // 正常に購入
            NotInitialization = 1,      // 初期化されていない
            Initializing = 1,           // 初期化中
            UnknownItem = 1,            // 不正な商品
            NotReceiveMessage = 1,      // 正常なメッセージを受信できなかった
            NetworkUnavailable = 1,     // ネットワークに接続していない
            Unknown = 3,                // 不明
        }

        /// <summary>
        /// Awake sets Initializing, then OnInitialized or OnInitializeFailed moves it to Successful
        /// or Failure; BuyFailureResult reads it only while IsInitialize is false.
        /// </summary>
        private enum InitializeState : int
        {
            NotInitilization = 0,
            Initializing,
            Successful,
            Failure,
        }

        /// <summary>
        /// 保留中の商品情報
        /// </summary>
        private struct PendingProduct
        {
            public Product product;                   // 商品情報
            public int number;                        // 商品番号
            /// <summary>
            /// Copied from startPurchase.PaymentId when the record is written.
            /// </summary>
            public long paymentId;                    // 支払いID
            public string productId;                  // 商品ID
            public string transactionId;              // 取引ID
            public string receipt;                    // レシート
            public BuyFailureReason status;           // 購入結果
        }
    }
}
