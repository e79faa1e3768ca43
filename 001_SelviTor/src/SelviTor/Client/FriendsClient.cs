/*
 * Runs the friends screen: it caches the screen's UI objects by name, wires its tab and back
 * buttons, and fills the pending and friends scroll lists from metagame friend data. Init runs the
 * base setup, stores the MetaClient and then runs PostInit, which registers a screen
 * initialization routine. RefreshObjectCache fills the cache and registers OpenPendingMenu as an
 * enable callback on the screen. Opening the Pending or Friends panel closes the other one. Each
 * list rebuild is a coroutine that recreates every row from the friend IDs, and each row button
 * calls the metagame and then rebuilds the list it belongs to.
 */
using System.Collections;
using System.Linq;
using SelviTor.Engine;
using SelviTor.Utility;
using SelviTor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client {

  public class FriendsClient : ClientBase{

    /// <summary>
    /// Assigned only in Init. Most accessors below dereference it, so they work only after Init has
    /// stored it.
    /// </summary>
    private MetaClient metaClient;

    public FriendsClient() {
    }

    private ClientHandler clientHandler {
      get { return metaClient.ClientHandler; }
    }

    /// <summary>
    /// This is the only accessor that checks for a missing metaClient. It falls back to the
    /// ClientHandler singleton, so it also works before Init.
    /// </summary>
    private ScreenHandler screenHandler {
      get {
        if(metaClient != null) {
          return clientHandler.ScreenHandler;
        }
        else {
          return ClientHandler.Instance.ScreenHandler;
        }
      }
    }

    private IGame gameEngine {
      get { return clientHandler.GameEngine; }
    }

    private IMetagame metagame {
      get { return gameEngine.Metagame; }
    }

    /// <summary>
    /// metaClient is assigned after base.Init finishes and before PostInit starts, so PostInit and
    /// later steps can use clientHandler.
    /// </summary>
    public IEnumerator Init(MetaClient metaClient) {
      yield return Coroutines.Start(base.Init());
      this.metaClient = metaClient;
      yield return Coroutines.Start(PostInit());
    }

    protected override IEnumerator PostInit() {
      yield return Coroutines.Start(base.PostInit());
      screenHandler.AddInitializationRoutine(ScreenType.Friends, FriendsInitializationRoutine());
      yield return null;
    }

    protected override IEnumerator RefreshObjectCache() {
      yield return Coroutines.Start(base.RefreshObjectCache());
      var screen = screenHandler.GetScreen(ScreenType.Friends);
      var oCI = screen.GetComponent<ObjectCacheInstance>();

      // When an ObjectCacheInstance is attached, outside play mode or when a cache is already
      // serialized, the cache is loaded from it instead of walking the hierarchy.
      if(oCI == null || (Application.isPlaying && oCI.IsCacheEmpty)) {
        yield return Coroutines.Start(RefreshFriendObjectCache());
      }
      else {
        DeserializeCache(oCI.SerializedCache);
      }
      // Registers OpenPendingMenu as the screen's enable callback, so the Pending panel is the tab
      // opened through this path.
      screen.AddEnableCallback(new System.Action[] { () => OpenPendingMenu() }, false);
    }

    /// <summary>
    /// The cache keys come from the prefixes in RefreshFriendObjectCache. The two tab buttons keep
    /// their Button component on a child named "Button", while BackButton carries the component
    /// itself.
    /// </summary>
    protected override void AddButtonListeners() {
      var pendingButton = objectCache.GetCachedObject("Main.PendingButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
      pendingButton.onClick.AddListener(() => OpenPendingMenu());
      var friendsButton = objectCache.GetCachedObject("Main.FriendsButton").transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
      friendsButton.onClick.AddListener(() => OpenFriendsMenu());
      var backButton = objectCache.GetCachedObject("Main.BackButton").GetComponent<Button>();
      clientHandler.SetBackListener(backButton, 100, () => screenHandler.GoToScreen(ScreenType.MainMenu, 0.1f));
    }

    private IEnumerator FriendsInitializationRoutine() {
      yield break;
    }

    /// <summary>
    /// Visits every Transform under the Friends screen, including inactive ones. Each name is tried
    /// against the fixed list, and a match is stored under its prefix plus its name, for example
    /// "Main.Pending".
    /// </summary>
    public IEnumerator RefreshFriendObjectCache() {
      var screen = screenHandler.GetScreen(ScreenType.Friends);
      var screenTransform = screen.transform;
      var transforms = screenTransform.GetComponentsInChildren<Transform>(true);
      foreach(var transform in transforms) {
        cache.TryAddToCache(transform, "BackButton", "Main.");
        cache.TryAddToCache(transform, "PendingButton", "Main.");
        cache.TryAddToCache(transform, "FriendsButton", "Main.");
        cache.TryAddToCache(transform, "Pending", "Main.");
        cache.TryAddToCache(transform, "Friends", "Main.");
        cache.TryAddToCache(transform, "FriendList", "Friends.");
        // This overload stores the object named "FriendsTitle" under the key "Friends.Title",
        // which RefreshFriendsMenuRoutine reads to set the header.
        cache.TryAddToCache(transform.name, transform.gameObject, "FriendsTitle", "Title", "Friends.");
        cache.TryAddToCache(transform, "PendingList", "Pending.");
        cache.TryAddToCache(transform, "FriendRequests", "Pending.");
        cache.TryAddToCache(transform, "Rewards", "Pending.");
        cache.TryAddToCache(transform, "CollectAllButton", "Pending.");
        // Only yields in play mode. Outside play mode the walk runs through without pausing.
        if(Application.isPlaying) {
          yield return Coroutines.WaitIfLowFrameRate();
        }
      }
    }

    /// <summary>
    /// Builds one row from the "FriendLayout" asset: name, status, rank, last-online text, the
    /// leader hero's card and the buttons for the friend's status. Passing false for
    /// enableStatusButtons leaves every child of Buttons hidden.
    /// </summary>
    private RectTransform InstantiateFriendLayout(FriendId friendId, bool enableStatusButtons = true) {
      var prefab = clientHandler.GetAsset<GameObject>("FriendLayout", "Menu/", false, false);
      var instance = GameObject.Instantiate(prefab).GetComponent<RectTransform>();
      var friendElement = instance.GetComponent<FriendElement>();
      var friendStatus = metagame.GetFriendStatus(friendId);
      var leaderHeroId = metagame.GetFriendLeaderHeroId(friendId);
      friendElement.Id = friendId;
      var friendInfo = instance.FindRecursiveBreadthFirst("PlayerInfo");
      var friendName = friendInfo.FindRecursiveBreadthFirst("PlayerName").GetComponent<Text>();
      var statusText = friendInfo.FindRecursiveBreadthFirst("FriendStatus").GetComponent<Text>();
      var rankText = friendInfo.FindRecursiveBreadthFirst("Rank").GetComponent<Text>();
      var lastOnlineText = friendInfo.FindRecursiveBreadthFirst("LastOnline").GetComponent<Text>();
      friendName.text = Str.Format("{0}", metagame.GetFriendName(friendId));
      statusText.text = Str.Format("{0}", friendStatus);
      rankText.text = Str.Format("{0}", metagame.GetFriendRank(friendId));
      // The limit is 3600*24*365*5 = 157,680,000 seconds, which still fits in an int. A value of
      // 7200 gives "Last Online:" plus the formatted time, while anything above the limit leaves
      // the text empty.
      lastOnlineText.text = metagame.GetLastActiveSeconds(friendId) > 3600 * 24 * 365 * 5 ? string.Empty : Str.Format("Last Online:{0}", Str.FormatToTime(metagame.GetLastActiveSeconds(friendId)));
      var heroCard = instance.FindRecursiveBreadthFirst("HeroCard").transform;
      // Clears whatever the prefab's HeroCard holds before the leader's small hero layout is
      // added.
      heroCard.DespawnChildren();
      var heroLayout = clientHandler.HeroHandler.InstantiateHeroLayoutSmall(leaderHeroId, clientHandler.metagame.GetHeroDataId(leaderHeroId), true);
      clientHandler.HeroHandler.RefreshLayout(heroLayout);
      heroLayout.SetParent(heroCard);
      // Stretch anchors with a zero size delta and zero position make the hero layout fill the
      // HeroCard rect exactly.
      heroLayout.anchorMin = Vector2.zero;
      heroLayout.anchorMax = Vector2.one;
      heroLayout.anchoredPosition = Vector2.zero;
      heroLayout.sizeDelta = Vector2.zero;
      heroLayout.localScale = Vector3.one;
      heroLayout.localPosition = Vector3.zero;
      var buttons = instance.FindRecursiveBreadthFirst("Buttons");
      // Iterating a Transform visits only its direct children, so each top-level button group is
      // hidden before the status decides which ones to show.
      foreach(Transform button in buttons) {
        button.gameObject.SetActive(false);
      }
      if(enableStatusButtons) {
        EnableStatusButtons(friendStatus, buttons, friendElement);
      }
      return instance;
    }

    /// <summary>
    /// Friend shows RemoveButton, Inviting shows AcceptButton and DenyButton, and Invited shows
    /// CancelButton. Any other status leaves all of them hidden. Removing the listeners first keeps
    /// a reused button from firing older callbacks. Each lambda reads friendElement.FriendId when
    /// it is clicked.
    /// </summary>
    private void EnableStatusButtons(FriendStatus friendStatus, Transform buttonsParent, FriendElement friendElement) {
      switch(friendStatus) {
      case FriendStatus.Friend:
        var removeButton = buttonsParent.FindRecursiveBreadthFirst("RemoveButton").GetComponent<Button>();
        removeButton.gameObject.SetActive(true);
        removeButton.onClick.RemoveAllListeners();
        // Remove rebuilds the friends list. The accept, deny and cancel actions below rebuild the
        // pending list instead, because that is where those rows appear.
        removeButton.onClick.AddListener(() => { gameEngine.RemoveFriend(friendElement.FriendId); RefreshFriendsMenu(); });
        break;
      case FriendStatus.Inviting:
        var requestButtons = buttonsParent.FindRecursiveBreadthFirst("RequestButtons");
        requestButtons.gameObject.SetActive(true);
        var acceptButton = requestButtons.FindRecursiveBreadthFirst("AcceptButton").GetComponent<Button>();
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(() => { metagame.AcceptFriend(friendElement.FriendId); RefreshPendingMenu(); });
        var denyButton = requestButtons.FindRecursiveBreadthFirst("DenyButton").GetComponent<Button>();
        denyButton.onClick.RemoveAllListeners();
        denyButton.onClick.AddListener(() => { gameEngine.RemoveFriend(friendElement.FriendId); RefreshPendingMenu(); });
        break;
      case FriendStatus.Invited:
        var cancelButton = buttonsParent.FindRecursiveBreadthFirst("CancelButton").GetComponent<Button>();
        cancelButton.gameObject.SetActive(true);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() => { gameEngine.RemoveFriend(friendElement.FriendId); RefreshPendingMenu(); });
        break;
      }
    }

    /// <summary>
    /// Shows Pending and rebuilds it before hiding the Friends panel, so the two panels are not
    /// shown at the same time.
    /// </summary>
    public void OpenPendingMenu() {
      var pending = ObjectCache.GetCachedObject("Main.Pending").GetComponent<CanvasGroup>();
      pending.Enable(true);
      RefreshPendingMenu();
      CloseFriendsMenu();
    }

    public void ClosePendingMenu() {
      var pending = ObjectCache.GetCachedObject("Main.Pending").GetComponent<CanvasGroup>();
      pending.Enable(false);
    }

    /// <summary>
    /// Starts the rebuild and returns at once. The list shows its loading state until the coroutine
    /// finishes.
    /// </summary>
    public void RefreshPendingMenu() {
      Coroutines.Start(RefreshPendingMenuRoutine());
    }

    /// <summary>
    /// Hides the content and shows the loading indicator, empties both scroll lists, and then
    /// rebuilds rows for collectable honor and for open friend requests.
    /// </summary>
    private IEnumerator RefreshPendingMenuRoutine() {
      var pendingList = ObjectCache.GetCachedObject("Pending.PendingList").transform;
      var loading = pendingList.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
      loading.Enable(true);
      var content = pendingList.FindRecursiveBreadthFirst("Content").GetComponent<CanvasGroup>();
      content.Enable(false);
      var friendRequests = ObjectCache.GetCachedObject("Pending.FriendRequests").GetComponent<ScrollList>();
      var rewards = ObjectCache.GetCachedObject("Pending.Rewards").GetComponent<ScrollList>();
      friendRequests.Reset();
      rewards.Reset();
      // ToArray takes a copy of the IDs, so the loop walks a fixed set even though it pauses
      // between frames.
      var friendIds = metagame.FriendIds.ToArray();
      int totalHonor = 0;
      // One friend can produce two rows: a reward row if it has honor above zero, and a request
      // row if its status is Inviting or Invited.
      foreach(var friendId in friendIds) {
        int honor = metagame.GetFriendCollectableHonorPoints(friendId);
        if(honor > 0) {
          var friendLayout = InstantiateFriendLayout(friendId, false);
          var friendElement = friendLayout.GetComponent<FriendElement>();
          friendElement.Id = friendId;
          // Anchors are set so the row's top edge stretches across the full width of the list.
          friendElement.RectTransform.anchorMin = new Vector2(0f, 1f);
          friendElement.RectTransform.anchorMax = new Vector2(1f, 1f);
          var button = friendLayout.FindRecursiveBreadthFirst("CollectButton").GetComponent<Button>();
          button.gameObject.SetActive(true);
          AddHonorCollectCallback(button, friendElement.FriendId);
          var honorText = button.transform.FindRecursiveBreadthFirst("HonorAmount").GetComponent<TextProxy>();
          honorText.Text = Str.Format("{0}", honor);
          rewards.AddItem(friendLayout);
          // For example, two friends with 3 and 5 collectable honor give totalHonor 8, and the
          // Collect All button is shown.
          totalHonor += honor;
        }
        var status = metagame.GetFriendStatus(friendId);
        if(status == FriendStatus.Inviting || status == FriendStatus.Invited) {
          var friendLayout = InstantiateFriendLayout(friendId);
          var friendElement = friendLayout.GetComponent<FriendElement>();
          friendElement.Id = friendId;
          friendElement.RectTransform.anchorMin = new Vector2(0f, 1f);
          friendElement.RectTransform.anchorMax = new Vector2(1f, 1f);
          friendRequests.AddItem(friendLayout);
        }
        yield return Coroutines.WaitIfLowFrameRate();
      }
      var collectButton = ObjectCache.GetCachedObject("Pending.CollectAllButton");
      // With no collectable honor the Collect All button is hidden and keeps its old listener,
      // which cannot be clicked while hidden.
      collectButton.SetActive(totalHonor > 0);
      if(totalHonor > 0) {
        var button = collectButton.transform.FindRecursiveBreadthFirst("Button").GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => {
          metagame.CollectAllHonorPoints();
          clientHandler.RefreshPlayerStats();
          RefreshPendingMenu();
        });
      }
      // A normalized vertical position of 1 scrolls the list to its top before the content is
      // shown again.
      pendingList.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
      content.Enable(true);
      loading.Enable(false);
      yield return null;
      yield break;
    }

    /// <summary>
    /// Clears the button's old listeners, then adds one that collects this friend's honor,
    /// refreshes the player stats and rebuilds the pending list from the new data.
    /// </summary>
    private void AddHonorCollectCallback(Button button, FriendId friendId) {
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(() => {
        metagame.CollectHonorPoints(friendId);
        clientHandler.RefreshPlayerStats();
        RefreshPendingMenu();
      });
    }

    /// <summary>
    /// Shows Friends, hides Pending and then starts the rebuild, so the two panels are not shown at
    /// the same time.
    /// </summary>
    public void OpenFriendsMenu() {
      var friends = ObjectCache.GetCachedObject("Main.Friends").GetComponent<CanvasGroup>();
      friends.Enable(true);
      ClosePendingMenu();
      RefreshFriendsMenu();
    }

    public void CloseFriendsMenu() {
      var friends = ObjectCache.GetCachedObject("Main.Friends").GetComponent<CanvasGroup>();
      friends.Enable(false);
    }

    public void RefreshFriendsMenu() {
      Coroutines.Start(RefreshFriendsMenuRoutine());
    }

    /// <summary>
    /// Rebuilds only the rows whose status is Friend. With 12 friends and a maximum of 50, the
    /// title reads "Friends (12/50)". The scroll content stays hidden behind the loading indicator
    /// until every row has been added.
    /// </summary>
    private IEnumerator RefreshFriendsMenuRoutine() {
      var friendList = ObjectCache.GetCachedObject("Friends.FriendList").GetComponent<ScrollList>();
      friendList.Reset();
      var friendIds = metagame.FriendIds.ToArray();
      ObjectCache.GetCachedObject("Friends.Title").GetComponent<TextProxy>().Text = Str.Format("Friends ({0}/{1})", metagame.GetFriendCount(), metagame.GetMaxFriends());
      friendList.ScrollContent.GetComponent<CanvasGroup>().Enable(false);
      var loading = friendList.transform.FindRecursiveBreadthFirst("LoadingContent").GetComponent<CanvasGroup>();
      loading.Enable(true);
      foreach(var friendId in friendIds) {
        var status = metagame.GetFriendStatus(friendId);
        if(status == FriendStatus.Friend) {
          var friendLayout = InstantiateFriendLayout(friendId);
          friendList.AddItem(friendLayout);
          // The loop yields only after adding a row, so friends with other statuses are skipped
          // without pausing.
          yield return Coroutines.WaitIfLowFrameRate();
        }
      }
      friendList.ScrollContent.GetComponent<CanvasGroup>().Enable(true);
      friendList.ResetScrollPosition(Vector2.one);
      loading.Enable(false);
      yield break;
    }
  }
}
