// The scene as the Unity scene would hold it, built in code, and the players' join as Mirror's NetworkManager
// does it in host mode. The start (Program.cs) and the tests build this very scene.
using System.Globalization;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;

public class Scene
{
    public TMP_Text statusText;
    public GameOverScreen gameOverScreen;
    public ButtonSet buttons;
    public NetGameManager manager;
    GameObject playerPrefab;

    // GameData from the command line: <game address> <bet id> <owner key> <owner id> <joiner key> <joiner id> <wager>;
    // the host is the bet's owner.
    public static void Load(string[] args)
    {
        GameData.address = args[0];
        // int.Parse and double.Parse throw on malformed numbers; the invariant culture reads the
        // wager "0.5" as one half in any locale.
        GameData.betData = new BetData
        {
            id = int.Parse(args[1]),
            owner = args[2],
            owner_id = args[3],
            joiner = args[4],
            joiner_id = args[5],
            wager = double.Parse(args[6], CultureInfo.InvariantCulture)
        };
        GameData.isMaster = true;
        GameData.user_id = GameData.betData.owner_id;
    }

    // Empties the scene, builds it and starts the host.
    public Scene()
    {
        // Destroys whatever an earlier Scene left, so each test starts at time zero with the
        // server inactive.
        Application.Reset();
        statusText = new GameObject("StatusText").AddComponent<TMP_Text>();

        var screen = new GameObject("GameOverScreen");
        gameOverScreen = screen.AddComponent<GameOverScreen>();
        gameOverScreen.resultText = screen.AddComponent<TMP_Text>();
        gameOverScreen.processedText = screen.AddComponent<TMP_Text>();
        // Hidden until GameOverScreen.Show activates it.
        screen.SetActive(false);

        var sfx = new GameObject("SFXManager").AddComponent<SFXManager>();
        sfx.audioSource = sfx.gameObject.AddComponent<AudioSource>();
        // One clip serves all three sounds.
        sfx.crunch = sfx.turn = sfx.death = new AudioClip();
        buttons = new GameObject("ButtonSet").AddComponent<ButtonSet>();

        // Blank placeholder sprites, named for their direction: heads for the four sides, bodies for them and the bends.
        Vector2[] sides = { Vector2.right, -Vector2.right, Vector2.up, -Vector2.up };
        Vector2[] bends = { new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(-1, -1) };
        // Sprite names come from Vector2.ToString: the up head is "head (0, 1)", the (-1, 1) bend
        // "body (-1, 1)".
        var skin = new SnakeSkinScriptable
        {
            head = sides.Select(d => new SkinData { direction = d, sprite = new Sprite { name = "head " + d } }).ToArray(),
            body = sides.Concat(bends).Select(d => new SkinData { direction = d, sprite = new Sprite { name = "body " + d } }).ToArray()
        };

        var piecePrefab = Prefab("SnakePiece").AddComponent<SnakePiece>();
        piecePrefab.skin = skin;
        piecePrefab.spriteRenderer = piecePrefab.gameObject.AddComponent<SpriteRenderer>();
        piecePrefab.myColor = new Color(0.2f, 0.6f, 1);
        piecePrefab.myBodyColor = new Color(0.1f, 0.4f, 0.8f);
        piecePrefab.gameObject.AddComponent<CircleCollider2D>();

        var fruit = Prefab("Fruit");
        fruit.AddComponent<Fruit>();
        fruit.AddComponent<CircleCollider2D>();

        playerPrefab = Prefab("Player");
        playerPrefab.AddComponent<SnakeController>().snakePiecePrefab = piecePrefab.gameObject;

        manager = new GameObject("NetGameManager").AddComponent<NetGameManager>();
        manager.statusText = statusText;
        manager.gameOverScreen = gameOverScreen;
        manager.fruitPrefab = fruit;

        NetworkServer.active = true;
    }

    static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        // Kept inactive so the frame loop never starts or updates the template and overlap checks
        // skip its collider; clones start active.
        prefab.SetActive(false);
        return prefab;
    }

    // A client connects: its player is spawned, and its CmdSetUserId delivers its user id.
    public SnakeController Join(string userId, bool isLocalPlayer)
    {
        // Awake runs inside Instantiate, before isLocalPlayer and userId are set; Start, in the
        // next frame, sees both.
        var player = Object.Instantiate(playerPrefab, Vector2.zero, Quaternion.identity).GetComponent<SnakeController>();
        player.isLocalPlayer = isLocalPlayer;
        player.userId = userId;
        return player;
    }
}
