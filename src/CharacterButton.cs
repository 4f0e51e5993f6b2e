using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One letter tile, the twin of AnswerSlot: a used tile shows empty while its letter stands in a
/// slot, a bombed one is out of play, and neither takes clicks.
/// </summary>
public class CharacterButton : MonoBehaviour
{
	public GameObject emptySlot;
	public GameObject filledSlot;
	public GameObject characterText;

	private string _characterString = string.Empty;
	private bool _used = false;
	private bool _bombed = false;

	public string characterString {
		get {
			return _characterString;
		}
	}

	public bool used {
		get {
			return _used;
		}
	}

	public bool bombed {
		get {
			return _bombed;
		}
	}

	public void InitWithCharacter (string incharacterString) {
		_characterString = incharacterString;
		ResetAll();
	}

	public void ResetAll () {
		_bombed = false;
		ReleaseCharacter();
	}

	public void UseCharacter () {
		_used = true;
		ShowTile(false);
		emptySlot.SetActive(true);
	}

	public void ReleaseCharacter () {
		_used = false;
		ShowTile(true);
		emptySlot.SetActive(false);
	}

	public void Bomb () {
		_bombed = true;
		ShowTile(false);
		emptySlot.SetActive(false);
	}

	void ShowTile (bool shown) {
		characterText.GetComponent<Text>().text = shown ? _characterString : string.Empty;
		filledSlot.SetActive(shown);
		filledSlot.GetComponent<Image>().raycastTarget = shown;
	}

	public void OnButtonPressed () {
		// Input is ignored while the global flag is off.
		if (GlobalState.allowUserInput == false) {
			return;
		}

		FindObjectOfType<GamePlayScene>().PressCharacterButton(this);
	}
}
