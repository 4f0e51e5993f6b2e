/*
 * Holds an address set by SetUrl and opens it when pressed; until then the address is empty.
 */
using UnityEngine;

public class UrlButton : MonoBehaviour {

	private string url = string.Empty;

	public void SetUrl (string inurl) {
		url = inurl;
	}

	public void OnButtonPressed () {
		Application.OpenURL (url);
	}
}
