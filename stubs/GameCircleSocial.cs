// Stand-in for the GameCircle social platform plug-in: sign-in always fails, and achievement and
// score reports are only logged and answered with false.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCircleSocial : ISocialPlatform, ILocalUser {
	public static GameCircleSocial Instance { get; } = new GameCircleSocial();

	public ILocalUser localUser { get { return this; } }

	public void Authenticate(Action<bool> callback) {
		callback?.Invoke(false);
	}

	public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
		Debug.Log("ReportProgress " + achievementID + " " + progress);
		callback?.Invoke(false);
	}

	public void ReportScore(long score, string board, Action<bool> callback) {
		Debug.Log("ReportScore " + board + " " + score);
		callback?.Invoke(false);
	}

	public void ShowLeaderboardUI() {
	}
}
