using UnityEngine;
using System;

/// <summary>
/// The levels, read once from Resources/Levels.txt: a line a level, numbered from 1, holding the
/// full answer, its four clue words and its 13 tiles, split by ';'.
/// </summary>
public class WebLevel {

	private static WebLevel singleton;

	private string[][] levels;

	public static WebLevel GetSingleton () {
		if (singleton == null) {
			singleton = new WebLevel ();
			string[] lines = (Resources.Load ("Levels") as TextAsset).text.Split (new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			singleton.levels = Array.ConvertAll (lines, line => line.Split (';'));
		}
		return singleton;
	}

	public int getNumberOfLevels () {
		return levels.Length;
	}

	public string getWordOfLevelAtIndex (int level, int index) {
		return levels [level - 1] [index + 1];
	}

	public string getFullAnswerOfLevel (int level) {
		return levels [level - 1] [0];
	}

	public string getAnswerOfLevel (int level) {
		return getFullAnswerOfLevel (level).Replace (" ", string.Empty);
	}

	public string getAvailableCharactersOfLevel (int level) {
		return levels [level - 1] [5];
	}
}
