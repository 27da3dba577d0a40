using System.Linq;
using Metal.Ad;
using Metal.Event.Tutorial;
using Metal.Gui;
using Metal.Gui.Home;
using Metal.Gui.Home.Ranking;
using Metal.Gui.Home.Shop;
using Metal.Gui.Home.Shop.Items;
using Metal.Network.Server;
using Metal.Purchase;
using UnityEngine;
using UnityEngine.UI;

namespace Metal.Host.Scenes
{
	/// <summary>
	/// The home screen: money, floor and rank, the shop, paid items, options, ranking, ads,
	/// sharing and the tutorials, wired as the scene file would.
	/// </summary>
	public static class Home
	{
		private static Canvas canvas;

		private static Dialog dialog;

		private static GameObject server;

		private static Owner owner;

		private static Canvas shopCanvas;

		/// <summary>
		/// The paid buttons, in the order of the Purchaser's product ids.
		/// </summary>
		private static Button[] payButtons;

		public static void Build()
		{
			Editor.Add<Camera>("Main Camera");
			Title.EventSystem();
			canvas = Editor.Canvas("HomeCanvas");
			dialog = Editor.Dialog(canvas);
			server = Editor.Object("Server");
			// One RequestPlayerId is shared: HomeConnect gets it here, and RankingConnect gets it
			// through Ranking(register).
			var register = server.AddComponent<RequestPlayerId>();
			Editor.Add<HomeConnect>("HomeConnect")
				.Set("arrivalQuest", server.AddComponent<UpdateArrivalQuest>())
				.Set("playerId", register)
				.Set("rankingInfo", Editor.Text("Rank", canvas));
			Editor.Add<QuestFloorViewer>("QuestFloorViewer").Set("questFloor", Editor.Text("Floor", canvas));
			var quest = Editor.Add<QuestStart>("QuestStart");
			quest.Set("questButton", Editor.Button("Quest", canvas, "クエスト", quest.TransitionQuestScene));
			var volume = Editor.Add<VolumeSwitcher>("VolumeSwitcher");
			volume.Set("soundButton", Editor.Button("Sound", canvas, volume.VolumeSwitching).gameObject.AddComponent<Image>())
				.Set("soundIcon", Icons("SoundOn", "SoundOff"));
			// Shop must run before the steps below. The money viewer needs shopCanvas, Purchases
			// needs owner and payButtons, and Tutorials looks up the shop buttons by name.
			Shop();
			var money = Editor.Add<HomeMoneyViewer>("Money", canvas);
			money.Set("playerMoneyText", Editor.Text("PlayerMoney", money))
				.Set("pickUpMoneyText", Editor.Text("PickUpMoney", money))
				.Set("shopMoneyText", Editor.Text("ShopMoney", shopCanvas));
			var movie = Editor.Add<MovieAdvertiser>("MovieAdvertiser", money);
			movie.Set("movieAd", Editor.Button("MovieAd", canvas, "どうが", movie.MovieAdShow).gameObject);
			Editor.Add<HomeAdViewer>("HomeAdViewer");
			Options();
			Ranking(register);
			Purchases();
			var social = Editor.Add<SocialNetwork>("SocialNetwork");
			Editor.Button("Twitter", canvas, "ツイート", social.ConnectionTwitter);
			Editor.Button("Facebook", canvas, "シェア", social.ConnectionFacebook);
			// This runs last because Find needs Shop, PowerUp, Quest, MovieAd, FairyTab and the
			// other named buttons built already.
			Tutorials();
		}

		private static Sprite[] Icons(params string[] names)
		{
			// The sprites carry only a name, in the order given.
			return names.Select(n => new Sprite { name = n }).ToArray();
		}

		/// <summary>
		/// The shop: weapon items, the fairy side behind its tab, the owner who sells them.
		/// </summary>
		private static void Shop()
		{
			shopCanvas = Editor.Canvas("ShopCanvas", canvas, false);
			var content = Editor.Rect("ShopContent", shopCanvas);
			Text level;

			var power = Editor.Add<Power>("PowerItem", content);
			var powerButton = Editor.Button("PowerUp", power);
			power.Set("powerItem", powerButton).Set("levelText", level = Editor.Text("PowerLevel", powerButton)).Set("costText", Editor.Text("PowerCost", powerButton));

			var size = Editor.Add<Size>("SizeItem", content);
			var sizeButton = Editor.Button("SizeUp", size);
			var sizePay = Editor.Button("SizePay", size);
			// level is assigned inside this chain and read by its last Set. C# runs the calls left
			// to right, so the RectTransform goes on this item's level text. Moved ahead of the
			// levelText Set, it would land on PowerLevel instead.
			size.Set("sizeItem", sizeButton).Set("paySizeItem", sizePay).Set("payText", Editor.Text("SizePayText", sizePay, "120円"))
				.Set("levelText", level = Editor.Text("SizeLevel", sizeButton)).Set("costText", Editor.Text("SizeCost", sizeButton))
				.Set("levelRectTransform", level.gameObject.AddComponent<RectTransform>());

			var rapid = Editor.Add<Rapid>("RapidItem", content);
			var rapidButton = Editor.Button("RapidUp", rapid);
			var rapidPay = Editor.Button("RapidPay", rapid);
			// This chain relies on the same left-to-right order for level as the size item.
			rapid.Set("rapidItem", rapidButton).Set("payRapidItem", rapidPay).Set("payText", Editor.Text("RapidPayText", rapidPay, "120円"))
				.Set("levelText", level = Editor.Text("RapidLevel", rapidButton)).Set("costText", Editor.Text("RapidCost", rapidButton))
				.Set("levelRectTransform", level.gameObject.AddComponent<RectTransform>());

			var all = Editor.Add<WeaponAll>("WeaponAllItem", content);
			var allButton = Editor.Button("WeaponAllPay", all);
			all.Set("fullsetButton", allButton).Set("text", Editor.Text("WeaponAllText", allButton, "ぜんぶ強化 240円")).Set("fullsetIcon", Editor.Image("WeaponAllIcon", allButton));
			var powerPay = Editor.Button("PowerPay", power, "120円");

			var fairyShop = Editor.Rect("FairyShop", content, false);
			var optionLevel = Editor.Add<OptionLevel>("FairyLevelItem", fairyShop);
			var optionButton = Editor.Button("FairyLevelUp", optionLevel);
			optionLevel.Set("optionLevel", optionButton).Set("levelText", Editor.Text("FairyLevel", optionButton)).Set("costText", Editor.Text("FairyLevelCost", optionButton));
			var fairyLevelPay = Editor.Button("FairyLevelPay", optionLevel, "240円");

			var follow = Editor.Add<OptionFollow>("FairyFollowItem", fairyShop);
			var followButton = Editor.Button("FairyFollowUp", follow);
			var followPay = Editor.Button("FairyFollowPay", follow);
			Editor.Text("FairyFollowPayLabel", followPay);
			// followRectTransform reads level after optionFollowText sets it in this same chain.
			follow.Set("optionFollow", followButton).Set("payFollowItem", followPay).Set("payText", Editor.Text("FairyFollowPayText", followPay, "240円"))
				.Set("options", Enumerable.Range(1, 5).Select(i => Editor.Image("Fairy" + i, fairyShop)).ToArray())
				.Set("fullInformation", Editor.Object("FairyFull", fairyShop, false))
				.Set("optionFollowText", level = Editor.Text("FairyFollowText", followButton)).Set("costText", Editor.Text("FairyFollowCost", followButton))
				.Set("followRectTransform", level.gameObject.AddComponent<RectTransform>());
			Editor.Add<OptionLevelViewer>("FairyUnlocked", fairyShop).Set("unlockOption", Enumerable.Range(1, 5).Select(i => Editor.Image("FairyUnlocked" + i, fairyShop)).ToArray());
			Editor.Add<OptionFollowViewer>("FairyNext", fairyShop).Set("nextOption", Enumerable.Range(1, 5).Select(i => Editor.Image("FairyNext" + i, fairyShop)).ToArray());

			// WeaponAll has no level button, so it is in the Owner's list below but not in this
			// one.
			var check = Editor.Add<CheckAvailableBuy>("CheckAvailableBuy", content)
				.Set("weaponItem", new[] { powerButton, sizeButton, rapidButton })
				.Set("optionItem", new[] { optionButton, followButton })
				.Set("employee", new Employee[] { power, size, rapid, optionLevel, follow });
			owner = Editor.Add<Owner>("Owner", content).Set("emplpyee", new Employee[] { power, size, rapid, all, optionLevel, follow });
			// The argument is the index in the Owner's employee array: 0 power, 1 size, 2 rapid, 4
			// fairy level, 5 follow. Index 3 is WeaponAll, which has only its paid button here.
			powerButton.onClick.AddListener(() => owner.Upgrade(0));
			sizeButton.onClick.AddListener(() => owner.Upgrade(1));
			rapidButton.onClick.AddListener(() => owner.Upgrade(2));
			optionButton.onClick.AddListener(() => owner.Upgrade(4));
			followButton.onClick.AddListener(() => owner.Upgrade(5));

			var switcher = content.gameObject.AddComponent<FairyShopSwitcher>();
			// The switcher exists before the tab, since the tab's click is bound to its
			// SwitchShop.
			var tab = Editor.Button("FairyTab", content, switcher.SwitchShop);
			switcher.Set("checkBuy", check).Set("animator", content.gameObject.AddComponent<Animator>()).Set("fairyShop", fairyShop.gameObject)
				.Set("fairyShopBackPanel", Editor.Object("FairyShopBackPanel", content, false)).Set("switchButtonText", Editor.Text("FairyTabLabel", tab))
				.Set("switchButton", tab).Set("switchButtonFrame", Editor.Image("FairyTabFrame", tab)).Set("frame", Editor.Image("FairyFrame", content));

			var shopButton = Editor.Add<ShopGuiButton>("ShopGuiButton");
			Editor.Button("Shop", canvas, "きょうか", shopButton.ShowShopCanvas);
			Editor.Button("ShopBack", shopCanvas, "もどる", shopButton.HideShopCanvas);
			var icon = Editor.Image("ShopIcon", canvas);
			shopButton.Set("fairyShop", switcher).Set("checkBuy", check).Set("animator", icon.gameObject.AddComponent<Animator>())
				.Set("shopCanvas", shopCanvas).Set("shopIcon", icon);
			// Index i here becomes the number passed to Purchaser.Purchase, so this order must
			// follow the Purchaser's product ids. It lines up with the Owner's employee order,
			// WeaponAll at 3 included.
			payButtons = new[] { powerPay, sizePay, rapidPay, allButton, fairyLevelPay, followPay };
		}

		private static void Options()
		{
			var options = Editor.Add<OptionCanvas>("OptionCanvas");
			var optionCanvas = Editor.Canvas("OptionPanel", canvas, false);
			var nameField = Editor.Rect("NameInput", optionCanvas, false);
			var speaker = Editor.Button("OptionSpeaker", optionCanvas, options.SwitchVolume);
			options.Set("saveName", server.AddComponent<SaveName>()).Set("optionCanvas", optionCanvas)
				.Set("speaker", speaker.gameObject.AddComponent<Image>()).Set("speakerIcon", Icons("SpeakerOn", "SpeakerOff"))
				.Set("nameInputFieldObject", nameField.gameObject).Set("inputName", Editor.Input("Name", nameField))
				.Set("currentName", Editor.Text("CurrentName", optionCanvas)).Set("dialog", dialog);
			Editor.Button("Option", canvas, "オプション", options.ShowOptionCanvas);
			Editor.Button("OptionClose", optionCanvas, "とじる", options.HideOptionCanvas);
			Editor.Button("NameChange", optionCanvas, "なまえ", options.ShowInputField);
			Editor.Button("NameSave", nameField, "けってい", options.SaveUserName);
		}

		private static void Ranking(RequestPlayerId register)
		{
			var connect = Editor.Add<RankingConnect>("RankingConnect");
			var rankingCanvas = Editor.Canvas("RankingCanvas", canvas, false);
			var row = Engine.Prefab("RankingRow", prefab =>
			{
				prefab.AddComponent<Image>();
				foreach (var column in new[] { "RankingRank", "RankingName", "RankingFloor" })
				{
					Editor.Text(column, prefab.transform);
				}
			});
			var panel = Editor.Add<UserNameSave>("RankingNamePanel", rankingCanvas, false);
			// Options and the ranking name panel each get their own SaveName on Server.
			var nameSave = server.AddComponent<SaveName>();
			panel.Set("saveName", nameSave).Set("ranking", connect).Set("inputName", Editor.Input("RankingName", panel)).Set("dialog", dialog);
			Editor.Button("RankingNameSave", panel, "けってい", panel.SaveUserName);
			connect.Set("ranking", server.AddComponent<Ranking>()).Set("playerId", register)
				.Set("myRankView", Editor.Button("RankingMine", rankingCanvas, "じぶん")).Set("nextPage", Editor.Button("RankingNext", rankingCanvas, "つぎ"))
				.Set("prevButton", Editor.Button("RankingPrev", rankingCanvas, "まえ")).Set("topRankView", Editor.Button("RankingTop", rankingCanvas, "トップ"))
				.Set("rankingItemsParent", Editor.Object("RankingRows", rankingCanvas)).Set("rankingInfo", row)
				.Set("saveNameObject", panel.gameObject).Set("rankingCanvas", rankingCanvas)
				.Set("backButton", Editor.Button("RankingBack", rankingCanvas, "もどる", connect.GoHome)).Set("dialog", dialog);
			Editor.Button("Ranking", canvas, "ランキング", connect.RankingShow);
		}

		private static void Purchases()
		{
			var birthday = Editor.Add<BirthdayRegister>("Birthday", canvas, false);
			var caution = Editor.Text("BirthdayCaution", birthday, "ただしく いれてください").gameObject;
			caution.SetActive(false);
			birthday.Set("ok", Editor.Button("BirthdayOK", birthday, "OK")).Set("cautionText", caution)
				.Set("year", Editor.Input("BirthdayYear", birthday)).Set("month", Editor.Input("BirthdayMonth", birthday));
			var purchaser = Editor.Add<Purchaser>("Purchaser");
			// owner is set by Shop(), so Purchases must run after it or this passes null.
			purchaser.Set("owner", owner).Set("dialog", dialog).Set("birthdayRegister", birthday)
				.Set("startPurchase", server.AddComponent<StartPurchase>()).Set("finishPurchase", server.AddComponent<FinishPurchase>());
			for (int i = 0; i < payButtons.Length; i++)
			{
				// The index is copied on each pass. Otherwise the lambdas would share i and all
				// call Purchase(6), its value after the loop.
				int number = i;
				payButtons[i].onClick.AddListener(() => purchaser.Purchase(number));
			}
		}

		/// <summary>
		/// A tutorial's own canvas (off until it runs), its input mask and its message window.
		/// </summary>
		private static T Tutorial<T>(string name) where T : Base
		{
			var tutorial = Editor.Add<T>(name);
			var tutorialCanvas = Editor.Canvas(name + "Canvas", tutorial);
			tutorialCanvas.enabled = false;
			var mask = Editor.Add<InputMask>(name + "Mask", tutorialCanvas);
			mask.Set("finger", Editor.Rect(name + "Finger", mask)).Set("panels", Enumerable.Range(0, 4).Select(i => Editor.Rect(name + "Panel" + i, mask)).ToArray());
			var message = Editor.Rect(name + "Message", tutorialCanvas);
			tutorial.Set("canvas", tutorialCanvas).Set("inputMask", mask).Set("message", message.gameObject);
			// Only Message tutorials get text, a scroll sound and a typeface animator. Other Base
			// types keep the bare message object.
			if (tutorial is Message)
			{
				tutorial.Set("textComponent", Editor.Text(name + "Text", message))
					.Set("textScrollSoundPrefab", Title.Sound("se_text_scroll_01"))
					.Set("typefaceAnimator", message.gameObject.AddComponent<TypefaceAnimator>());
			}
			return tutorial;
		}

		private static void Tutorials()
		{
			var tutorials = new Base[]
			{
				Tutorial<WeaponTutorial>("WeaponTutorial").Set("owner", owner).Set("scrollRect", canvas.gameObject.AddComponent<ScrollRect>())
					.Set("shopButton", Find("Shop")).Set("strongButton", Find("PowerUp")).Set("rapidButton", Find("RapidUp"))
					.Set("sizeButton", Find("SizeUp")).Set("backButton", Find("ShopBack")).Set("questButton", Find("Quest")),
				Tutorial<AdTutorial>("AdTutorial").Set("adButton", Find("MovieAd")),
				Tutorial<OptionTutorial>("OptionTutorial").Set("owner", owner).Set("shopButton", Find("Shop")).Set("tabButton", Find("FairyTab"))
					.Set("optionButton", Find("FairyLevelUp")).Set("followButton", Find("FairyFollowUp")),
				Tutorial<CrushBoss1Floor1>("CrushBoss1Floor1").Set("shopCanvas", shopCanvas.gameObject),
				Tutorial<CrushBoss2Floor1>("CrushBoss2Floor1"),
				Tutorial<CrushBoss3Floor1>("CrushBoss3Floor1"),
				Tutorial<CrushBoss4Floor1>("CrushBoss4Floor1"),
				Tutorial<CrushBoss5Floor1>("CrushBoss5Floor1"),
				Tutorial<CrushBoss6Floor1>("CrushBoss6Floor1"),
				Tutorial<CrushBoss7Floor1>("CrushBoss7Floor1"),
				Tutorial<CrushBoss1Floor2>("CrushBoss1Floor2"),
				Tutorial<CrushBoss7Floor2>("CrushBoss7Floor2"),
				Tutorial<CrushBoss3Floor3>("CrushBoss3Floor3"),
				Tutorial<CrushBoss7Floor3>("CrushBoss7Floor3"),
				Tutorial<CrushBoss5Floor4>("CrushBoss5Floor4"),
				Tutorial<CrushBoss7Floor4>("CrushBoss7Floor4"),
				Tutorial<CrushHero>("CrushHero"),
			};
			Editor.Add<TutorialPriority>("TutorialPriority").Set("tutorials", tutorials);
			// Terms is kept out of TutorialPriority's list and opens from the TermsOpen button.
			var terms = Tutorial<Terms>("Terms");
			// GetComponentInChildren reaches the canvas that Tutorial built under the Terms
			// object.
			terms.Set("okButton", Editor.Button("TermsOK", terms.GetComponentInChildren<Canvas>(), "OK")).Set("mask", Editor.Button("TermsBackdrop", terms.GetComponentInChildren<Canvas>()));
			Editor.Button("TermsOpen", canvas, "きやく", terms.OnClick);
		}

		/// <summary>
		/// The buttons the tutorials guide to, found by name among those built above.
		/// </summary>
		private static Button Find(string name)
		{
			// First throws when no object has the name, and with duplicates the first found wins,
			// so button names must stay unique.
			return Engine.AllObjects().First(o => o.name == name).GetComponent<Button>();
		}
	}
}
