/*
 * Draws one networked snake piece. Each frame it picks a sprite from the skin by the synced
 * direction, scales heads by the skin's multiplier, and uses own or enemy colours depending on
 * whether userId matches the local user. SnakeController sets direction, owner id and head flag
 * through the Network properties.
 */
using UnityEngine;
using Mirror;

public class SnakePiece : NetworkBehaviour
{
	public SnakeSkinScriptable skin;

	[SyncVar]
	public Vector2 direction = Vector2.right;
	[SyncVar]
	public string userId;
	public SpriteRenderer spriteRenderer;

	public Color myColor;
	public Color enemyColor = Color.green;

	public Color myBodyColor;
	public Color enemyBodyColor = Color.green;

	Vector3 defaultSize;

	[SyncVar]
	public bool isHead = false;

	bool isLocal => userId == GameData.user_id;

	public Vector2 Networkdirection { get => direction; set => direction = value; }
	public string NetworkuserId { get => userId; set => userId = value; }
	public bool NetworkisHead { get => isHead; set => isHead = value; }

	void Awake()
	{
		defaultSize = transform.localScale;
	}
	void OnValidate()
	{
		if (spriteRenderer == null)
			spriteRenderer = GetComponentInChildren<SpriteRenderer>();
	}

	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Body pieces draw at unit scale and heads at skin.headScaleMultiplier, 1.2 by default.
		spriteRenderer.transform.localScale = (isHead ? skin.headScaleMultiplier : 1) * Vector3.one;

		if (isHead)
		{
			foreach (var item in skin.head)
			{
				if (item.direction == direction)
				{
					spriteRenderer.sprite = item.sprite;
					break;
				}
			}

			if (isLocal)
			{
				spriteRenderer.color = myColor;
			}
			else
				spriteRenderer.color = enemyColor;

		}
		else
		{
			Sprite firstSprite = null;
			bool found = false;
			foreach (var item in skin.body)
			{
				if (firstSprite == null)
					firstSprite = item.sprite;

				if (item.direction == direction)
				{
					spriteRenderer.sprite = item.sprite;
					found = true;
					break;
				}
			}

			if (isLocal)
			{
				spriteRenderer.color = myBodyColor;
			}
			else
				spriteRenderer.color = enemyBodyColor;

			// A body direction with no entry in the skin falls back to the first body sprite,
			// while a head with no match keeps its previous sprite.
			if (!found)
				spriteRenderer.sprite = firstSprite;
		}
	}
}
