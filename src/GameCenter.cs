/*
 * Maps internal achievement and leaderboard keys to platform ids. On Start it keeps its object
 * across scene loads, routes Unity's Social API to GameCircleSocial and authenticates the local
 * user. Game passes keys through V before reporting progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCenter : MonoBehaviour {
	static public Dictionary<string, string> ids = new Dictionary<string, string>{  
		{"zen.combo_elite", "zen_combo_elite"},
		{"zen.wintersweet_complete", "zen_wintersweet_complete"},
		{"zen.veteran", "zen_veteran"},
		{"zen.space_perfect", "zen_space_perfect"},
		{"zen.quiet_complete", "zen_quiet_complete"},
		{"zen.maple_perfect", "zen_maple_perfect"},
		{"zen.bamboo_complete", "zen_bamboo_complete"},
		{"zen.pleasure_complete", "zen_pleasure_complete"},
		{"zen.life_complete", "zen_life_complete"},
		{"zen.space_complete", "zen_space_complete"},
		{"zen.quiet_perfect", "zen_quiet_perfect"},
		{"zen.baffle_perfect", "zen_baffle_perfect"},
		{"zen.elite", "zen_elite"},
		{"zen.pleasure_perfect", "zen_pleasure_perfect"},
		{"zen.wintersweet_perfect", "zen_wintersweet_perfect"},
		{"zen.rin_complete", "zen_rin_complete"},
		{"zen.rin_perfect", "zen_rin_perfect"},
		{"zen.bamboo_perfect", "zen_bamboo_perfect"},
		{"zen.baffle_complete", "zen_baffle_complete"},
		{"zen.life_perfect", "zen_life_perfect"},
		{"zen.maple_complete", "zen_maple_complete"},
		{"zen.combo_master", "zen_combo_master"},
		{"zen.combo_expert", "zen_combo_expert"},
		{"zen.tou_perfect", "zen_tou_perfect"},
		{"zen.tou_complete", "zen_tou_complete"},
		{"stars", "stars"},
		{"score", "zen_score"},
	}; 

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(gameObject);
		// The Social backend is set before authentication, so Authenticate goes through
		// GameCircleSocial.
		Social.Active = GameCircleSocial.Instance;
		Social.localUser.Authenticate(delegate(bool ret) {
			Debug.Log("Game Center Login " + ret);
		});

	}

	static Action<bool> ch;

	/// <summary>
	/// Returns the mapped id, or the key unchanged when it is not listed. For example,
	/// "zen.combo_elite" gives "zen_combo_elite", while an unlisted key comes back as is.
	/// </summary>
	static public string V(string oid)
	{
		string id;
		if(ids.TryGetValue(oid, out id)) {
			return id;
		}
		return oid;
	}
}
