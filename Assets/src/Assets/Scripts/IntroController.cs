/*
 * Drives the intro screen. Each enable resets the scene state to Intro and subscribes to the item
 * provider; for logged-in users it also requests their items, so newly earned boxes appear as a
 * notification count. Credits and login clicks switch the hologram, overlay and panels on or off
 * and record the resulting scene in GameHelper. Both clicks do nothing while a modal message box
 * is open.
 */
using System.Collections.Generic;
using Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class IntroController : MonoBehaviour
    {
        public GameObject Info;
        public GameObject Login;
        public GameObject CollapseButton;
        public GameObject overlay;
        public GameObject hologram;
        public GameObject introIcons;
        public GameObject introScene;
        public GameObject menuButton;
        public GameObject loginButton;
        public GameObject myProfileScene;
        public GameObject notificationIcon;
        public Text notificationText;
        public Sprite myProfileSprite;
        public Sprite loginSprite;

        public ItemProvider itemProvider;
        public MainButtonsController mainButtonsController;

        private Animator anim;

        Image dynamicBtnImage;

        private RetentionDisplayer _retentionDisplayer;

        private void Awake() {
          // ShowRetention relies on a RetentionDisplayer sitting on this same GameObject.
          _retentionDisplayer = GetComponent<RetentionDisplayer>();
        }

        void OnEnable()
        {
            // Tall screens (width/height below 0.47) get a larger orthographic size so the layout
            // fits.
            if (GameHelper.Singleton.NeedsScreenAdjustment)
                Camera.main.orthographicSize = 6;

            // Don't display collapse button upon entering the Intro scene initially.
            CollapseButton.SetActive(false);

            mainButtonsController.ViewHeader(false);

            if (dynamicBtnImage == null)
            {
                dynamicBtnImage = loginButton.GetComponent<Image>();
            }

            // Initialize in case it were saved from last time.
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.Intro;

            // This handler is added on every enable and removed in OnDisable, so there is one
            // subscription per enabled period.
            itemProvider.onGetUserItemsCallback += CheckForNewEarnedBox;

            if (GameHelper.Singleton.IsLoggedIn)
            {
                // Results come back asynchronously through CheckForNewEarnedBox, subscribed just
                // above.
                itemProvider.GetUserItems();
            }
        }

    	void Start ()
    	{
    		Debug.Log("Start");
    	}

        void ToggleMenuAndLogin(bool enable)
        {
            menuButton.SetActive(enable);
            loginButton.SetActive(enable);
        }

        public void CreditsClick()
        {
            if (GameHelper.Singleton.MsgBox)
                return;

            // The animator lives on the hologram's first child, so the hologram needs at least one
            // child.
            anim = hologram.transform.GetChild(0).GetComponent<Animator>();

            // A second credits click closes the Info panel, hologram and overlay, and returns the
            // state to Intro.
            if (Info.activeSelf)
            {
                Info.SetActive(false);

                hologram.SetActive(false);
                overlay.SetActive(false);


                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Intro;
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Credits;

                introIcons.SetActive(false);

                // If the hologram is already visible, only Info is shown. Otherwise the hologram
                // and overlay turn on and HologramAnimation restarts from its beginning.
                if (hologram.activeSelf)
                    Info.SetActive(true);
                else
                {
                    overlay.SetActive(true);
                    hologram.SetActive(true);

                    anim.Play("HologramAnimation", -1, 0f);
                }

            }

            GameHelper.Singleton.MainPanelExpanded = false;
        }

        public void LoginClick()
        {
            // Records the intro screen as the scene to return to from the profile.
            LoginClick(SceneTypeEnum.Intro);
        }

        public void LoginClick(SceneTypeEnum previousScene)
        {
            if (GameHelper.Singleton.MsgBox)
                return;

            hologram.SetActive(false);
            overlay.SetActive(false);

            introIcons.SetActive(false);
            introScene.SetActive(false);
            Info.SetActive(false);
            // Deactivating this GameObject runs OnDisable, which drops the item callback
            // subscription.
            gameObject.SetActive(false);

            CollapseButton.SetActive(true);

            if (GameHelper.Singleton.IsLoggedIn)
            {
                // Passing Undefined leaves PreviousScene unchanged, so the profile opens without
                // overwriting the recorded return scene.
                if (previousScene != SceneTypeEnum.Undefined)
                {
                    GameHelper.Singleton.PreviousScene = previousScene;
                }
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.MyProfile;

                myProfileScene.SetActive(true);
                // Only the login path keeps the collapse button that was turned on above.
                CollapseButton.SetActive(false);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Login;
                Login.SetActive(true);
            }

            GameHelper.Singleton.MainPanelExpanded = false;
        }

        private void CheckForNewEarnedBox(IEnumerable<UserItem> items)
        {
            // GameHelper counts items acquired via points that are not yet in EarnedBoxes, and
            // returns none if a pro-version item is present. With 2 new boxes, the badge shows "2"
            // and the main buttons receive the same count; with 0, the badge is cleared and
            // hidden.
            var newEarnedBoxes = GameHelper.CheckForNewEarnedBox(items);
            if (newEarnedBoxes.Count > 0)
            {
                notificationText.text = newEarnedBoxes.Count.ToString();
                notificationIcon.SetActive(true);
                mainButtonsController.SetEarnedBoxesNotification(newEarnedBoxes.Count);
            }
            else
            {
                notificationText.text = string.Empty;
                notificationIcon.SetActive(false);
            }
        }
        public void ShowRetention(UserRetention retention)
        {
            // A null retention is ignored and nothing is displayed.
            if (retention != null)
            {
              _retentionDisplayer.SetRetentionPoints(retention.Points);
              _retentionDisplayer.DisplayRetention();
            }
        }

      void OnDisable()
      {
          itemProvider.onGetUserItemsCallback -= CheckForNewEarnedBox;
      }
    }
}
