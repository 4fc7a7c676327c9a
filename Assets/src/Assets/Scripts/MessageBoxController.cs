/*
 * Shows one modal message box at a time and reports the user's choice through a callback. The
 * static Show, ShowInput and ShowRating methods return at once while GameHelper.Singleton.MsgBox
 * is set. Otherwise they instantiate a prefab from Resources, let a Build method store the
 * callback and the id, and call MoveUp, which raises the flag and slides the panel in. Button and
 * star clicks send the shared static messageID to the stored callback. Close clears the flag,
 * slides the panel out and destroys the box after the same half second.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

namespace Assets.Scripts
{
	public class MessageBoxController : MonoBehaviour {
		
		/// <summary>
		/// Each callback gets the id the box was built with, so one handler can serve several
		/// dialogs.
		/// </summary>
		public delegate void DialogResultMethod(MessageBoxIds id, DialogResult result);
		public delegate void InputDialogResultMethod(MessageBoxIds id, DialogResult result, string input);
		public delegate void RatingDialogStarClickMethod(MessageBoxIds id, int rating);

		/// <summary>
		/// Returns the id set by the last build; Close resets it to None only when a box object
		/// exists.
		/// </summary>
		public static MessageBoxIds LastMessageId
		{
			get { return MessageBoxController.messageID; }
		}
		
		/// <summary>
		/// The root of the most recently created box; MoveUp and Close take its child at index 1 as
		/// the sliding panel.
		/// </summary>
		private static GameObject _lastMsgBox = null;

		public RectTransform canvasRect, mainPanel;
		public GameObject blockPanel;
		public Text captionText, mainText;
		public InputField inputField;
		public Image captionImg, backgroundImg, iconImg, btnYesImg, btnNoImg, btnCancelImg;
		public GameObject eventer;
		/// <summary>
		/// No method of this class assigns it, so the serialized value on the prefab decides
		/// whether ButtonClickEvent calls the plain or the input callback.
		/// </summary>
		public DialogType dialogType;

	   
		public Sprite star, star_empty;
		/// <summary>
		/// StarClick indexes elements 0 to 4, so at least five buttons must be assigned.
		/// </summary>
		public Button[] stars;
		/// <summary>
		/// Stays 0 until the first star click, then holds 1 to 5.
		/// </summary>
		int _rating = 0;

		// Use this for initialization
		void Start () {
			// Start runs after the static Show method has already built the box in the same frame,
			// so only colors change here and the texts and buttons stay as set.
			SetColors ();
		}
		
		// Update is called once per frame
		void Update () {		
		}

		/// <summary>
		/// Always uses YES_NO buttons with the overlay shown, and unlike Show and ShowRating it
		/// leaves the canvas camera and sorting layer as the prefab has them.
		/// </summary>
		public static void ShowInput(MessageBoxIds id, string message, MessageBoxController.InputDialogResultMethod method, int? characterLimit = null) {
			if (GameHelper.Singleton.MsgBox) return;
			
			_lastMsgBox = (GameObject)Instantiate (Resources.Load ("Prefabs/INPUTMSG"));
			MessageBoxController msgBox = _lastMsgBox.GetComponent<MessageBoxController>( );
			
			msgBox.BuildInputMessageBox (
				id,
				message,
				MsgBoxButtons.YES_NO,
				method,
				true
				);

			// Without a limit the input field keeps the limit from the prefab.
			if (characterLimit != null) {
				msgBox.inputField.characterLimit = (int)characterLimit;
			}
			
			MoveUp (msgBox);
		}
		
		public static void ShowInput(MessageBoxIds id, MessageBoxController.InputDialogResultMethod method, int? characterLimit = null) 
		{
			// Ids with no case in GetMessage give an empty message.
			var message = GetMessage(id);
			ShowInput (id, message, method, characterLimit);
		}
		
		/// <summary>
		/// Static, so it holds the id of the single box that the MsgBox flag allows.
		/// </summary>
		private static MessageBoxIds messageID;
		/// <summary>
		/// A Build method sets one of these three per box, matching the show method that was used.
		/// </summary>
		DialogResultMethod calledMethod;
		InputDialogResultMethod calledInputMethod;
		RatingDialogStarClickMethod calledRatingStarMethod;
		

		public static void Show(MessageBoxIds id, MsgBoxButtons buttons, DialogResultMethod method, bool showOverlay, params string[] dynamicValues)
		{
			var message = GetMessage (id);
			
			// Null or empty values skip formatting. For example, Registered with "Falcon" becomes
			// "Captain, your ship Falcon is safe now!!!".
			if (dynamicValues != null && dynamicValues.Any()) {
				message = string.Format(message, dynamicValues);
			}

			Show (id, message, buttons, method, showOverlay);
		}

		private static string GetMessage(MessageBoxIds id) 
		{
			// Stays empty for None and any id without a case below.
			var message = string.Empty;

			switch (id)
			{
			case MessageBoxIds.ServerIsNotResponding:
				message = "Server is not available!";
				break;
				
			case MessageBoxIds.InternetConnectionRequired:
				message = "Internet connection is required to play this game.";
				break;
				
			case MessageBoxIds.LeavePuzzleConfirm:
				message = "Are you sure you want to leave this puzzle?";
				break;

			case MessageBoxIds.LeavePuzzleWithoutSaving:
				message = "Are you sure you want to leave this puzzle without saving?";
				break;
				
			case MessageBoxIds.ThreeBoxesMinError:
				message = "There should be at least 3 of each\ncontainer or drone.";
				break;
				
			case MessageBoxIds.TwoTeleportationBoxesError:
				message = "There should be 2 teleportation boxes.";
				break;
				
			case MessageBoxIds.PuzzleAlreadySolved:
				message = "You have already solved this puzzle.\nNo points earned.";
				break;
				
			case MessageBoxIds.TestComplete:
				message = "Congratulations!!! Test is complete.\nYou can now upload your puzzle.";
				break;
				
			case MessageBoxIds.PuzzleSolved:
				message = "Success!!! Puzzle is solved!";
				break;
				
			case MessageBoxIds.BoxCannotFlyAway:
				message = "Drones cannot fly away. Please try again.";
				break;
				
			case MessageBoxIds.GlassBoxBroke:
				message = "You broke incubator. Please try again.";
				break;
				
			case MessageBoxIds.ReachedMaxMoves:
				message = "You reached maximum number of moves. Please try again.";
				break;
				
			case MessageBoxIds.FacebookLoginFailed:
				message = "Facebook login failed.";
				break;
				
			case MessageBoxIds.FacebookLoginCanceled:
				message = "Facebook login is cancelled.";
				break;
				
			case MessageBoxIds.EmailCannotBeEmpty:
				message = "Email cannot be empty!";
				break;
				
			case MessageBoxIds.PasswordCannotBeEmpty:
				message = "Password cannot be empty!";
				break;
				
			case MessageBoxIds.PasswordCharacterRequirements:
				message = "Password must have 6 to 12 characters!";
				break;
				
			case MessageBoxIds.SkipFailed:
				message = "Skip failed.";
				break;
				
			case MessageBoxIds.UserDoesNotExist:
				message = "User account cannot be retrieved.";
				break;
				
			case MessageBoxIds.EmailInvalid:
				message = "Email is not valid.";
				break;
				
			case MessageBoxIds.LogoutSuccess:
				message = "You are logged out successfully.";
				break;
				
			case MessageBoxIds.LogoutFail:
				message = "An error occurred while logging you out.";
				break;
				
			case MessageBoxIds.ProfileUpdated:
				message = "Your profile has been successfully updated";
				break;
				
			case MessageBoxIds.LogoutConfirmation:
				message = "Are you sure you want to log out?";
				break;
				
			case MessageBoxIds.ContinueConfirmation:
				message = "You won't be able to restore your progress if logged out. Are you sure?";
				break;
				
			case MessageBoxIds.AlreadyLoggedout:
				message = "You have already logged out.";
				break;
				
			case MessageBoxIds.DeletePuzzleConfirm:
				message = "Are you sure you want to delete this puzzle?";
				break;
				
			case MessageBoxIds.RatingFail:
				message = "Sorry, we couldn't save your rating.";
				break;
				
			case MessageBoxIds.UserNameCannotBeEmpty:
				message = "Username cannot be empty!";
				break;
				
			case MessageBoxIds.UserNameMax:
				message = "Username cannot be greater than 30 characters.";
				break;
				
			case MessageBoxIds.PasswordsMustMatch:
				message = "Password must match with confirmation password.";
				break;
				
			case MessageBoxIds.Registered:
				// The {0} placeholder is filled only through the Show overload that takes dynamic
				// values; other paths show the braces as they are.
				message = "Captain, your ship {0} is safe now!!!";
				break;
				
			case MessageBoxIds.RegisteredAsGuest:
				message = "Welcome Captain!!! You are assigned to fly space ship {0}.";
				break;
				
			case MessageBoxIds.EnterPromocode:
				message = "Please enter a promocode";
				break;
				
			case MessageBoxIds.PromocodeAlreadyApplied:
				message = "Promocode has been applied";
				break;
				
			case MessageBoxIds.CreateOrBuyItemMessageForGuest:
				message = "Captain, by registering you will insure your earned points and bought items.";
				break;
				
			case MessageBoxIds.GameMustBeSolvedWithAtLeast1Move:
				message = "Game must be solved with at least one move.";
				break;
				
			case MessageBoxIds.Max2ofMagnets:
				message = "There can be maximum of 2 magnets per puzzle.";
				break;
				
			case MessageBoxIds.Max2ofClones:
				message = "There can be maximum of 2 clones per puzzle.";
				break;
				
			case MessageBoxIds.Max2OfBombs:
				message = "There can be maximum of 2 bombs per puzzle.";
				break;

			case MessageBoxIds.AnErrorOccurredPleaseTryAgain:
				message = "An error occurred, please try again!";
				break;

			case MessageBoxIds.PuzzleNameCannotContainSpecialCharacters:
				message = "Puzzle name cannot contain any special characters!";
				break;

			case MessageBoxIds.PuzzleNameCharacterLimit:
				message = "Puzzle name can have at most 15 characters";
				break;

			case MessageBoxIds.RequiresUpdate:
				message = "This version is no longer supported. Please update the game.";
				break;

			case MessageBoxIds.ViewTutorial:
				message = "Would you like to view tutorial?";
				break;

			case MessageBoxIds.ViewTutorialFor:
				message = "Puzzle contains {0}.\nView tutorial for this item?";
				break;

			case MessageBoxIds.ViewAllTutorial:
				message = "Try playing all tutorials or press main menu button to navigate.";
				break;

			case MessageBoxIds.PuzzleWasAlreadyRated:
				message = "You already rated this puzzle.\nThank you!!!";
				break;

			case MessageBoxIds.NoMoreSlotsAvailable:
				message = "You do not have any more slots left.\nGet the Pro Version to go unlimited!";
				break;
			}

			return message;
		}

		
		public static void Show(MessageBoxIds id, MsgBoxButtons buttons, DialogResultMethod method, bool showOverlay = true)
		{
			// A null array binds to the params overload as dynamicValues, so the template is shown
			// unformatted.
			Show (id, buttons, method, showOverlay, null);
		}

		public static void Show(MessageBoxIds id, string message, MsgBoxButtons buttons, DialogResultMethod method, bool showOverlay = true)
		{
			// Returns silently while another box is up, so the callback of this request never
			// runs.
			if (GameHelper.Singleton.MsgBox) return;
			
			_lastMsgBox = (GameObject)Instantiate (Resources.Load ("Prefabs/MSG"));
			// Binds the canvas to the main camera and the "MsgBox" sorting layer so it draws in
			// that layer.
			_lastMsgBox.GetComponent<Canvas> ().worldCamera = Camera.main;
			_lastMsgBox.GetComponent<Canvas> ().sortingLayerName = "MsgBox";
			MessageBoxController msgBox = _lastMsgBox.GetComponent<MessageBoxController>( );
			
			msgBox.BuildMessageBox (
				id,
				message,
				buttons,
				method,
				showOverlay
				);
			
			MoveUp (msgBox);
		}
		
		/// <summary>
		/// The overlay is off by default. RATING hits the default button case, so the Yes and No
		/// buttons stay visible.
		/// </summary>
		public static void ShowRating(MessageBoxIds id, string message, RatingDialogStarClickMethod starMethod, bool showOverlay = false)
		{
			if (GameHelper.Singleton.MsgBox) return;
			
			_lastMsgBox = (GameObject)Instantiate (Resources.Load ("Prefabs/RATEMSG"));
			_lastMsgBox.GetComponent<Canvas> ().worldCamera = Camera.main;
			_lastMsgBox.GetComponent<Canvas> ().sortingLayerName = "MsgBox";
			MessageBoxController msgBox = _lastMsgBox.GetComponent<MessageBoxController>( );
			
			msgBox.BuildRatingMessageBox (
				id,
				message,
				MsgBoxButtons.RATING,
				starMethod,
				showOverlay
				);
			
			MoveUp (msgBox);
		}

		public static void Close ()
		{
			// The flag clears at once, even with no box, so a new box can open while the old one
			// is still sliding out.
			GameHelper.Singleton.MsgBox = false;
			if (_lastMsgBox != null) {
				messageID = MessageBoxIds.None;
				var panel = _lastMsgBox.transform.GetChild (1).gameObject.GetComponent<RectTransform>();
				// Slides the panel down to y -140 over 0.5 seconds; destroying with the same delay
				// lets the slide finish first.
				LeanTween.move(panel, new Vector3(0, -140, 0), 0.5f);
				Destroy (_lastMsgBox, 0.5f);
			}
		}

		public void ButtonClickEvent(int btn)
		{
			switch (dialogType) {
			case DialogType.Info:
				// The button's int is cast to DialogResult, so each button's index must equal the
				// matching enum value. A dialog type other than Info or Input calls nothing.
				calledMethod(messageID, (DialogResult)btn);
				break;
			case DialogType.Input:
				calledInputMethod(messageID, (DialogResult)btn, inputField.text);
				break;
			}
		}
		
		public void StarClick(int index)
		{
			// The index is zero-based. For example, index 2 gives rating 3, fills stars 0 to 2 and
			// empties stars 3 and 4.
			_rating = index + 1;
			for (int i = 0; i < 5; i++) {
				if(i <= index) {
					stars [i].GetComponent<Image> ().sprite = star;
				}else{
					stars [i].GetComponent<Image> ().sprite = star_empty;
				}
			}
			// Reports every click, so a user who changes the rating causes several callbacks.
			calledRatingStarMethod (messageID, _rating);
		}

		private static void MoveUp(MessageBoxController box)
		{
			// Set before the tween, so a second show request in the same frame is already refused.
			GameHelper.Singleton.MsgBox = true;

			// The prefab's own event system object turns on only when the scene has none, so the
			// buttons can still get clicks.
			if (EventSystem.current == null) box.eventer.SetActive (true);
			
			var panel = _lastMsgBox.transform.GetChild (1).gameObject.GetComponent<RectTransform>();
			// Slides the panel to the canvas origin over 0.5 seconds, from wherever the prefab
			// placed it.
			LeanTween.move(panel, new Vector3(0, 0, 0), 0.5f);
		}
		
		private void BuildMessageBox(
			MessageBoxIds id,
			string mess,
			MsgBoxButtons btns,
			DialogResultMethod method,
			bool showOverlay
			)
		{
			// The callback is stored before the shared build so that it is in place once the box
			// becomes clickable.
			calledMethod = method;
			BuildMessageBox (id, mess, btns, showOverlay);
		}
		
		private void BuildInputMessageBox(
			MessageBoxIds id,
			string mess,
			MsgBoxButtons btns,
			InputDialogResultMethod method,
			bool showOverlay
			)
		{
			calledInputMethod = method;
			BuildMessageBox (id, mess, btns, showOverlay);
		}
		
		private void BuildRatingMessageBox(
			MessageBoxIds id,
			string mess,
			MsgBoxButtons btns,
			RatingDialogStarClickMethod starMethod,
			bool showOverlay
			)
		{
			calledRatingStarMethod = starMethod;
			BuildMessageBox (id, mess, btns, showOverlay);
		}
		
		private void BuildMessageBox(MessageBoxIds id, string mess, MsgBoxButtons btns, bool showOverlay)
		{
			// Setting the static id here replaces the id of any earlier box.
			messageID = id;

			// The block panel stays active unless the caller asks for no overlay.
			if(!showOverlay){
				blockPanel.SetActive(false);
			}

			mainText.text = mess;

			// OK hides No and NONE hides both buttons. Any other value, such as YES_NO or RATING,
			// leaves the prefab's buttons as they are.
			switch( btns )
			{
			case MsgBoxButtons.OK:
				btnNoImg.gameObject.SetActive(false);
				break;
				
			case MsgBoxButtons.NONE:
				btnNoImg.gameObject.SetActive(false);
				btnYesImg.gameObject.SetActive(false);
				break;
				
			default:
				break;
			}
		}	

		private void SetColors()
		{
			// Looks only at direct children named "MSG_PANEL".
			var msgPnl = transform.Find("MSG_PANEL");

			if (msgPnl != null)
			{
				msgPnl.GetComponent<Image>().color = ColorHelper.Singleton.Color2;
			}

			// GetComponentsInChildren also returns the panel's own Image, so it is excluded by
			// instance id to keep Color2.
			var images = msgPnl.transform.GetComponentsInChildren<Image>().Where(x => x.gameObject.GetInstanceID() != msgPnl.gameObject.GetInstanceID());

			foreach (var image in images)
			{
				image.color = ColorHelper.Singleton.Color5;
			}

			var texts = msgPnl.transform.GetComponentsInChildren<Text>();

			foreach (var text in texts)
			{
				text.color = ColorHelper.Singleton.TextColor;
			}

			// This runs after the loops above, so these input colors replace the ones the loops
			// gave its background and text.
			var input = msgPnl.transform.Find("InputField");

			if (input != null)
			{
				input.GetComponent<Image>().color = ColorHelper.Singleton.TextColor;
				input.Find("Text").GetComponent<Text>().color = ColorHelper.Singleton.Color2;
			}
		}
	}
}
