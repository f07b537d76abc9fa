/*
 * Shows one stage tile in the stage picker and starts that stage when it is clicked. Refresh must
 * be called after the fields are set, and it picks one of three looks. Expert tiles are clickable
 * and show a single middle star, filled if any stars were earned. Unlocked normal tiles show a
 * "new" badge until played, then up to three stars. Locked tiles are half transparent, with their
 * collider off.
 */
using UnityEngine;

public class StageButton : MonoBehaviour {

	public tk2dSprite snapshort;

	public tk2dSprite[] starSprites;
	public tk2dSprite bgSprite;
	public GameObject starsNode;
	public GameObject newNode;

	public int pack;
	public int stage;
	
	public bool unlocked;
	public int stars;
	public int plays;

	public string stageName;

	public bool expert;
	
	public void Refresh() {
		// The snapshot sprite name is "s-" followed by stageName.
		snapshort.spriteId = snapshort.GetSpriteIdByName("s-" + stageName);

		if(expert) {
			bgSprite.SetSprite("stage-tile-expert");

			this.collider.enabled = true;

			Color c = snapshort.color;
			c.a = 1;
			snapshort.color = c;

			newNode.SetActive(false);
			starsNode.SetActive(true);

			for(int i=0;i<3;i++) {
				if(i != 1) {
					starSprites[i].gameObject.SetActive(false);
				} else {
					starSprites[i].gameObject.SetActive(true);
					
					if(stars > 0) {
						starSprites[i].spriteId = starSprites[i].GetSpriteIdByName("star-mini");
					} else {
						starSprites[i].spriteId = starSprites[i].GetSpriteIdByName("star-mini-empty");
					}
				}
			}
		} else {
			bgSprite.SetSprite("stage-tile");

			if(unlocked) {
				this.collider.enabled = true;

				Color c = snapshort.color;
				c.a = 1;
				snapshort.color = c;

				if(plays == 0) {
					starsNode.SetActive(false);
					newNode.SetActive(true);
				} else {
					newNode.SetActive(false);

					if(stars > 0) {
						starsNode.SetActive(true);

						for(int i=0;i<3;i++) {
							starSprites[i].gameObject.SetActive(true);
							
							// For example, stars 2 fills the first two sprites and leaves the
							// third empty.
							if(i < stars) {
								starSprites[i].spriteId = starSprites[i].GetSpriteIdByName("star-mini");
							} else {
								starSprites[i].spriteId = starSprites[i].GetSpriteIdByName("star-mini-empty");
							}
						}
					} else {
						starsNode.SetActive(false);
					}
				}
			} else {
				// With the collider off, the tile cannot be hit by collider-based input.
				this.collider.enabled = false;

				Color c = snapshort.color;
				c.a = 0.5f;
				snapshort.color = c;
				starsNode.SetActive(false);
				newNode.SetActive(false);
			}
		}
	}

	void OnClick() {
		if(unlocked) {
			Game.PlayGame(pack, stage, false, expert, false);
		}
	}
}
