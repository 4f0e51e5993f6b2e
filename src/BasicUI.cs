using UnityEngine;

/// <summary>
/// A screen that lays itself out again when the screen's size changes.
/// </summary>
public abstract class BasicUI : MonoBehaviour {
	public abstract void UpdateSize ();
}
