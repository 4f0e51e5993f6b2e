using UnityEngine;

/// <summary>
/// Input lock and the screen's ratios against the design size, 1242 x 2208 in portrait and
/// 2208 x 1242 in landscape.
/// </summary>
public class GlobalState {
	public static bool allowUserInput = true;

	public static bool IsVertical {
		get { return Screen.height >= Screen.width; }
	}

	public static float WidthRatio {
		get { return Screen.width / (IsVertical ? 1242f : 2208f); }
	}

	public static float HeightRatio {
		get { return Screen.height / (IsVertical ? 2208f : 1242f); }
	}

	public static float MinRatio {
		get { return Mathf.Min (WidthRatio, HeightRatio); }
	}
}
