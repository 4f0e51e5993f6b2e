/*
 * Shows one character position of the answer row in one of three looks: an empty frame, a filled
 * frame with the player's character, or the revealed answer character. InitWithAnswerCharacter
 * stores the expected character and resets the slot. EnterCharacter and RemoveCharacter switch
 * between the empty and filled looks. Taps go to GamePlayScene only while global input is allowed.
 * The colour methods change only the text colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerSlot : MonoBehaviour
{
	public GameObject emptySlot;
	public GameObject filledSlot;
	public GameObject characterText;
	
	/// <summary>
	/// The expected character; it stays empty until InitWithAnswerCharacter runs.
	/// </summary>
	private string _answerString = string.Empty;
	private bool _revealed = false;
	
	public string answerString {
		get {
			return _answerString;
		}
	}
	
	/// <summary>
	/// Reads the displayed text, so it returns the answer after Reveal and an empty string after
	/// RemoveCharacter.
	/// </summary>
	public string characterString {
		get {
			return characterText.GetComponent<Text>().text;
		}
	}
	
	public bool revealed {
		get {
			return _revealed;
		}
	}
	
    // Use this for initialization
    void Start () {
	
    }
	
    // Update is called once per frame
    void Update () {
	
    }
	
	public void InitWithAnswerCharacter (string inanswerString) {
		_answerString = inanswerString;
		ResetAll();
	}
	
	public void ResetAll () {
		characterText.GetComponent<Text>().text = string.Empty;
		emptySlot.SetActive(true);
		filledSlot.SetActive(false);
		// The filled image receives raycasts only while a character is entered.
		filledSlot.GetComponent<Image>().raycastTarget = false;
		_revealed = false;
		EnterNormalState();
	}
	
	public void EnterCharacter (string enteredCharacterString) {
		characterText.GetComponent<Text>().text = enteredCharacterString;
		emptySlot.SetActive(false);
		filledSlot.SetActive(true);
		filledSlot.GetComponent<Image>().raycastTarget = true;
	}
	
	public void RemoveCharacter () {
		characterText.GetComponent<Text>().text = string.Empty;
		emptySlot.SetActive(true);
		filledSlot.SetActive(false);
		filledSlot.GetComponent<Image>().raycastTarget = false;
	}
	
	/// <summary>
	/// Hides both frames and does not change the raycast flag. The revealed flag stays true until
	/// ResetAll.
	/// </summary>
	public void Reveal () {
		characterText.GetComponent<Text>().text = _answerString;
		emptySlot.SetActive(false);
		filledSlot.SetActive(false);
		_revealed = true;
	}
	
	public void OnButtonPressed () {
		if (GlobalState.allowUserInput == false) {
			return;
		}
		
		// Looks up the scene on every press and passes this slot to it.
		FindObjectOfType<GamePlayScene>().PressAnswerSlot(this, true);
	}
	
	public void EnterCorrectState () {
		// Components are given on a 0–255 scale. Dividing by 255f gives Unity's 0–1 range, for
		// example 142/255f ≈ 0.557. With integer division, 142/255 would give 0.
		characterText.GetComponent<Text>().color = new Color (142/255f, 194/255f, 68/255f);
	}
	
	public void EnterWrongState () {
		characterText.GetComponent<Text>().color = new Color (220/255f, 70/255f, 89/255f);
	}
	
	public void EnterNormalState () {
		characterText.GetComponent<Text>().color = new Color (1, 1, 1);
	}
}
