// Stand-in for iTween, a tween library (outside code): ScaleTo and ColorTo with the keys that the
// game passes. The value is reached once delay + time of game time have passed; onstart and
// oncomplete are sent by name to their targets.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class iTween {
	public enum LoopType {
		none
	}

	public enum EaseType {
		easeOutBack,
		easeOutExpo
	}

	public static void ScaleTo (GameObject target, Hashtable args) {
		Engine.Step (null, Run (target, args, () => target.transform.localScale = (Vector3) args ["scale"]));
	}

	public static void ColorTo (GameObject target, Hashtable args) {
		Engine.Step (null, Run (target, args, () => target.GetComponent<Graphic> ().color = (Color) args ["color"]));
	}

	static IEnumerator Run (GameObject target, Hashtable args, Action apply) {
		yield return new WaitForSeconds (args.ContainsKey ("delay") ? Convert.ToSingle (args ["delay"]) : 0);
		Send (args, "onstart", target);
		yield return new WaitForSeconds (Convert.ToSingle (args ["time"]));
		apply ();
		Send (args, "oncomplete", target);
	}

	static void Send (Hashtable args, string key, GameObject target) {
		if (args.ContainsKey (key)) {
			((GameObject) (args [key + "target"] ?? target)).SendMessage ((string) args [key]);
		}
	}
}
