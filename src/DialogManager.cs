/*
 * Shows one dialog panel built by Create from a DialogOptions: it loads title and character
 * prefabs from Resources, lays them out for a left or right speaker, and records the x positions
 * the character slides between. On enable it links to its previous sibling panel and types the
 * text one character at a time with a sound; the first panel starts typing only after its overlay
 * has faded in. The character fades and slides in unless the previous panel shows the same image.
 * FinishDialog checks the next sibling the same way before sliding the character out, and Reset
 * re-arms the panel. Create must run before the panel is enabled, since the other methods use what
 * it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using Keen.Sound;
using Keen.Utils.Audio;

public class DialogManager : MonoBehaviour 
{
	/// <summary>
	/// Cached in Awake; supplies fade and move times, eases and the dialog sound clips.
	/// </summary>
	private GameManager GM;

	private Image imgCharacter;

	public Image _button;
	public Text _buttonText;

	public Font _textFont;
	public int _textSize;

	private string textButton;
	private string text;
	/// <summary>
	/// Typing continues only while this is true; clearing it mid-typing ends the loop at its next
	/// check and shows the whole text. FillText clears it when done and Reset sets it again.
	/// </summary>
	public bool canType = true;

	/// <summary>
	/// Seconds between typed characters; 100 characters at .03 take about 3 seconds.
	/// </summary>
	public float typeTime = .03f;

	private GameObject _textField;
	private GameObject _title;
	private GameObject _imageCharacter;

	private Text TextFieldComponent;
	private Image ImageCharacterComponent;
	private RectTransform textRect;

	private int indexText;
	private Image overlay;

	/// <summary>
	/// Target x the character slides in to, and the offset start x it slides back to; both are set
	/// in Create.
	/// </summary>
	private float characterXPosition;
	private float characterOriginPosition;
	private bool firstDialog;
	private bool finalDialog;

	[HideInInspector]
	public bool verifyOrder = true;
	[HideInInspector]
	public bool verifyOrderOut = true;

	private DialogManager previousDialog;
	private DialogManager nextDialog;

	[HideInInspector]
	public DialogOptions currentDialog;

	void Awake()
	{
		GM = GameManager.instance;
	}

	void Start()
	{

	}

	public void FirstRoom(bool first)
	{
		firstDialog = first;
	}

	/// <summary>
	/// Restores the text, typing flag and index, shows the title and button again with the label
	/// for final or not, and starts fading the character out.
	/// </summary>
	public void Reset()
	{
		TextFieldComponent.text = string.Empty;
		text = currentDialog.text_field;
		canType = true;
		indexText = 0;
		_title.gameObject.SetActive (true);
		_button.gameObject.SetActive (true);
		_buttonText.gameObject.SetActive (true);

		if(finalDialog)
		{
			_buttonText.text = "Close";
		}
		else
		{
			_buttonText.text = "Next";
		}

		FadeOutCharacter ();
	}

	void AddComponents()
	{
		_textField = new GameObject("TextField");
		_textField.transform.SetParent(this.transform, false);

		TextFieldComponent = _textField.AddComponent<Text>();
	}

	public IEnumerator FillText()
	{
		// Waits a frame, then saves the button label so it can be restored after typing, since the
		// loop shows "Skip" meanwhile.
		yield return 0;

		textButton = _buttonText.text;

		// iterate through the string one character at a time
		while (indexText < text.Length && canType) 
		{
			// get current character
			string curChar = text [indexText++].ToString();

			// add character to display text
			TextFieldComponent.text += curChar;
			_buttonText.text = "Skip";

			// Dialog sound effect
			if(curChar != " " && GM.DialogTypeSFX.sfx)
			{
				SoundManager.instance.PlaySound(GM.DialogTypeSFX, false);
			}

			// delay
			yield return new WaitForSeconds (typeTime);
		}

		// Whether typing ended normally or through canType, the full text is shown and the label
		// restored; the index returns to 0 so a later run retypes from the start.
		indexText = 0;
		canType = false;
		TextFieldComponent.text = text;
		_buttonText.text = textButton;
		yield return 0;
	}

	void OnDisable()
	{

	}

	void OnEnable()
	{
		// Only a panel with an earlier sibling gets a previousDialog; with none it stays null,
		// which counts as a change of speaker below.
		if ( this.transform.GetSiblingIndex () > 0 && this.transform.parent ) {
			Transform getPreviousDialog = this.transform.parent.GetChild( this.transform.GetSiblingIndex () - 1 );

			if ( getPreviousDialog ) {
				previousDialog = getPreviousDialog.GetComponent<DialogManager>();
			}
		}

		// The first panel types only once FadeInOverlay's tween completes; others start typing at
		// once.
		if(!firstDialog)
		{
			StartCoroutine(FillText ());
		}

		if (firstDialog) 
		{
			FadeInOverlay ();
		} 

		if(_imageCharacter)
		{
			// The character fades in when there is no previous panel, the previous shows a
			// different imageCode, or verifyOrder is off; otherwise it is placed at its target x
			// at full opacity so the same speaker appears to stay.
			if ( previousDialog == null || currentDialog.imageCode != previousDialog.currentDialog.imageCode || !verifyOrder ) {
				FadeInCharacter ();
				
			} else {
				_imageCharacter.transform.localPosition =  new Vector3(characterXPosition, _imageCharacter.transform.localPosition.y, 0);
				imgCharacter.color =  new Color(	imgCharacter.color.r,
													imgCharacter.color.g,
													imgCharacter.color.b,
													1 );
			}
		}
	}

	public void FinishDialog()
	{
		if ( this.transform.GetSiblingIndex () + 1 < this.transform.parent.childCount ) {
			Transform getNextDialog = this.transform.parent.GetChild( this.transform.GetSiblingIndex () + 1 );

			if ( getNextDialog ) {
				nextDialog = getNextDialog.GetComponent<DialogManager>();
			}
		}

		// The final panel hides its button, title, label and text as it finishes.
		if(finalDialog)
		{
			_button.gameObject.SetActive (false);
			_title.gameObject.SetActive (false);
			_buttonText.gameObject.SetActive(false);
			TextFieldComponent.text = string.Empty; 
		}	

		// Mirrors OnEnable: the character stays only when the next panel shows the same imageCode
		// and verifyOrderOut is on.
		if ( nextDialog == null || nextDialog.currentDialog.imageCode != currentDialog.imageCode || !verifyOrderOut ) {
			FadeOutCharacter ();
		}

	}

	void FadeInCharacter()
	{
		SoundManager.instance.PlayRandomSound(GameManager.instance.ShowDialogSFX);

		// Alpha is set to 0 first so the tween runs from transparent to opaque, while the
		// character slides to its target x.
		imgCharacter.color =  new Color(	imgCharacter.color.r,
												imgCharacter.color.g,
												imgCharacter.color.b,
												0 );

		imgCharacter.DOFade(1, GM.TimeDialogFade).SetEase(GM.EaseDialogFade);
		_imageCharacter.transform.DOLocalMoveX(characterXPosition, GM.TimeDialogMove).SetEase(Ease.OutCubic);
	}

	void FadeOutCharacter()
	{
		// Alpha is set to 1 first so the fade runs from opaque, while the character slides back to
		// its start x.
		imgCharacter.color =  new Color(	imgCharacter.color.r,
												imgCharacter.color.g,
												imgCharacter.color.b,
												1 );

		imgCharacter.DOFade(0, GM.TimeDialogFade).SetEase(GM.EaseDialogFade);
		_imageCharacter.transform.DOMoveX(characterOriginPosition, GM.TimeDialogMove).SetEase(Ease.OutCubic);
	}

	void FadeInOverlay()
	{
		overlay.color = new Color(	overlay.color.r,
									overlay.color.g,
									overlay.color.b,
									0);

		// Completing this fade is what starts typing on the first panel.
		overlay.DOFade(1, GM.TimeDialogFade).SetEase(GM.EaseDialogFade).OnComplete(() => {  StartCoroutine(FillText());});
	}

	void FadeOutOverlay()
	{
		overlay.color = new Color(	overlay.color.r,
									overlay.color.g,
									overlay.color.b,
									1);

		overlay.DOFade(0, GM.TimeDialogFade).SetEase(GM.EaseDialogFade);
	}

	/// <summary>
	/// Builds the panel; a child named "Overlay" with an Image must already exist, and the text
	/// field is created before its font is set.
	/// </summary>
	public void Create(DialogOptions dialogOptions, bool final)
	{
		currentDialog = dialogOptions;

		AddComponents();

		text = dialogOptions.text_field;

		TextFieldComponent.font = _textFont;
		TextFieldComponent.fontSize = _textSize;

		// Title and character are prefabs loaded from "Dialogs/" followed by their code.
		_title = (GameObject)Instantiate(Resources.Load("Dialogs/" + dialogOptions.titleCode));
		_title.name = "Title";
		_title.transform.SetParent(this.transform, false);

		_imageCharacter = (GameObject)Instantiate(Resources.Load("Dialogs/" + dialogOptions.imageCode));
		_imageCharacter.transform.position = new Vector3(0,0,0);
		_imageCharacter.name = "ImageCharacter";
		_imageCharacter.transform.SetParent(this.transform, false);

		imgCharacter = _imageCharacter.GetComponent<Image>();

		overlay = transform.FindChild("Overlay").GetComponent<Image>();

		if(final)
		{
			_buttonText.text = "Close";
		}
		else
		{
			_buttonText.text = "Next";
		}

		finalDialog = final;

		// Orientation matches "left" case-insensitively; any other value, null included, lays the
		// panel out on the right.
		bool left = string.Compare(dialogOptions.orientation,"left",true) == 0;

		// Layout runs before the character's x is read, since the anchors it sets decide where the
		// character sits.
		Reposition(left);

		// With x = 100 after layout, a left speaker starts at 90 and slides to -160; a right
		// speaker starts at 110 and slides to 370.
		characterXPosition = _imageCharacter.transform.position.x;

		if(left)
		{
			_imageCharacter.transform.position = new Vector3(_imageCharacter.transform.position.x - 10,_imageCharacter.transform.position.y,0);
			characterOriginPosition = _imageCharacter.transform.position.x;
			characterXPosition-=260;
		}
		else
		{
			_imageCharacter.transform.position = new Vector3(_imageCharacter.transform.position.x + 10,_imageCharacter.transform.position.y,0);
			characterOriginPosition = _imageCharacter.transform.position.x;
			characterXPosition+=270;
		}

	}

	/// <summary>
	/// Anchors are fractions of the panel; zeroed offsets make each rect fill its anchor box. Left
	/// puts the character in the left 30% with text and title from 35%; right puts it from 70% to
	/// the edge with text from 5% to 70%.
	/// </summary>
	void Reposition(bool isLeft)
	{
		textRect = _textField.GetComponent<RectTransform>();
		RectTransform titleRect = _title.GetComponent<RectTransform>();
		RectTransform charRect = _imageCharacter.GetComponent<RectTransform>();
		RectTransform buttonRect = _button.GetComponent<RectTransform>();
		RectTransform buttonTextRect = _buttonText.GetComponent<RectTransform>();

		if(isLeft)
		{
			textRect.anchorMin = new Vector2(0.35f,0.1f);
			textRect.anchorMax = new Vector2(0.95f,0.25f);

			textRect.offsetMax = new Vector2(0,0);
			textRect.offsetMin = new Vector2(0,0);


			titleRect.anchorMin = new Vector2(0.35f,0.25f);
			titleRect.anchorMax = new Vector2(0.65f,0.35f);

			titleRect.offsetMax = new Vector2(0,0);
			titleRect.offsetMin = new Vector2(0,0);


			charRect.anchorMin = new Vector2(0,0.02f);
			charRect.anchorMax = new Vector2(0.3f,0.5f);

			charRect.offsetMax = new Vector2(0,0);
			charRect.offsetMin = new Vector2(0,0);


			buttonRect.anchorMin = new Vector2(0.7f,0.03f);
			buttonRect.anchorMax = new Vector2(0.8f,0.08f);

			buttonRect.offsetMax = new Vector2(0,0);
			buttonRect.offsetMin = new Vector2(0,0);

			buttonTextRect.anchorMin = new Vector2(0.73f,0f);
			buttonTextRect.anchorMax = new Vector2(0.85f,0.069f);
		}
		else
		{
			textRect.anchorMin = new Vector2(0.05f,0.1f);
			textRect.anchorMax = new Vector2(0.7f,0.25f);

			textRect.offsetMax = new Vector2(0,0);
			textRect.offsetMin = new Vector2(0,0);


			titleRect.anchorMin = new Vector2(0.05f,0.25f);
			titleRect.anchorMax = new Vector2(0.70f,0.35f);

			titleRect.offsetMax = new Vector2(0,0);
			titleRect.offsetMin = new Vector2(0,0);


			charRect.anchorMin = new Vector2(0.7f,0.02f);
			charRect.anchorMax = new Vector2(1,0.5f);

			charRect.offsetMax = new Vector2(0,0);
			charRect.offsetMin = new Vector2(0,0);


			buttonRect.anchorMin = new Vector2(0.55f,0.03f);
			buttonRect.anchorMax = new Vector2(0.65f,0.08f);

			buttonRect.offsetMax = new Vector2(0,0);
			buttonRect.offsetMin = new Vector2(0,0);

			buttonTextRect.anchorMin = new Vector2(0.58f,0f);
			buttonTextRect.anchorMax = new Vector2(0.7f,0.069f);
		}
	}
}
