/*
 * Runs a two-player snake match from the server. Each frame it counts SnakeController objects to
 * move between waiting, a ten-second countdown and play, and while playing it keeps the networked
 * fruit list topped up. Status text is set on the server and mirrored to clients through RPCs. A
 * GameOver call takes effect once: it picks a winner, shows each client its own result, reports
 * the outcome in a URL-query request and quits the application ten seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class NetGameManager : NetworkBehaviour
{
    public const int WAITING_TIME = 120;
    private float waitingTimer = WAITING_TIME;
    /// <summary>
    /// Awake assigns the latest instance here, so other scripts reach the manager through this
    /// static field.
    /// </summary>
    public static NetGameManager instance;
    public TMP_Text statusText;
    public GameOverScreen gameOverScreen;
    public PlayerType winner = PlayerType.Client;

    public bool gameStarted;
    public bool gameOver;
    /// <summary>
    /// Server-side record of spawned fruit: SpawnFruit adds entries and DestroyFruit removes them,
    /// and its count limits spawning to maxFruits.
    /// </summary>
    public List<GameObject> spawnedFruits = new List<GameObject>();
    [Header("MP")]
    public GameObject fruitPrefab;
    public int maxFruits = 10;
    public float fruitSpawnInterval = 5f;
    public bool playerSpawned = false;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        Application.targetFrameRate = 60;
    }

    private void Update()
    {
        if(!isServer)
            return;

        SnakeController[] snakes = FindObjectsOfType<SnakeController>();

        // gameStarted is set before the coroutine starts, so later frames do not start a second
        // countdown.
        if (!gameStarted)
        {
            if (snakes.Length > 1)
            {
                gameStarted = true;
                RpcSetGameStarted(true);
                StartCoroutine(StartGame());
            }
            else if (snakes.Length == 1)
            {
                waitingTimer -= Time.deltaTime;
                SetStatusText($"Waiting for another player...\nRemaining time: {waitingTimer:F0} seconds");
            }
            else
            {
                SetStatusText("Opponent abandoned the game");
            }
        }
        else
        {
            if (snakes.Length == 1)
            {
                // If the countdown ended early because a player left, playerSpawned is still
                // false. The match then drops back to waiting, and a new second snake restarts the
                // countdown.
                if(playerSpawned)
                    SetStatusText("Opponent left the game");
                else
                {
                    gameStarted = false;
                    SetStatusText("Waiting for another player...");
                }
            }
            ManageAndPopulateFruits();
        }
    }

    [ClientRpc]
    private void RpcSetGameStarted(bool started)
    {
        this.gameStarted = started;
    }

    private void ManageAndPopulateFruits()
    {
        // At most one fruit is spawned per server frame, so with the default maxFruits of 10 an
        // empty list fills after ten frames.
        if (spawnedFruits.Count < maxFruits)
        {
            // Spawn new fruit
            SpawnFruit();
        }
    }

    private void SpawnFruit()
    {
        GameObject newFruit = Instantiate(fruitPrefab, GetRandomPoint(), Quaternion.identity);

        // Spawn on the server so other players can see it
        NetworkServer.Spawn(newFruit);

        spawnedFruits.Add(newFruit);
    }

    public void DestroyFruit(Vector2 position)
    {
        foreach (GameObject fruit in spawnedFruits)
        {
            // Fruit is matched by exact position, so the caller must pass the coordinates the
            // fruit was spawned at.
            if (fruit.transform.position == (Vector3)position)
            {
                NetworkServer.Destroy(fruit);
                spawnedFruits.Remove(fruit);
                // Leaving the loop right after Remove stops the foreach from continuing over the
                // modified list, which would throw.
                break;
            }
        }        
    }

    /// <summary>
    /// Offsets the position of a snake found by FindObjectOfType by a random amount between minus
    /// and plus half the field size, truncated toward zero. For example, position x 3 and a roll of
    /// 6.8 give 3 - 6 = -3. At least one SnakeController must exist in the scene.
    /// </summary>
    private Vector2 GetRandomPoint()
    {
        var locationSource = FindObjectOfType<SnakeController>();
        float randomX = locationSource.transform.position.x - (int)UnityEngine.Random.Range(-locationSource.fieldSize.x / 2, locationSource.fieldSize.x / 2);
        float randomY = locationSource.transform.position.y - (int)UnityEngine.Random.Range(-locationSource.fieldSize.y / 2, locationSource.fieldSize.y / 2);

        return new Vector2(randomX, randomY);
    }

    public IEnumerator StartGame()
    {
        int counter = 10;
        SnakeController[] players = FindObjectsOfType<SnakeController>();
        // The player count is rechecked every second; if it drops to one or fewer, the coroutine
        // ends without calling StartGame on the snakes.
        while (counter > 0)
        {
            players = FindObjectsOfType<SnakeController>();

            if (players.Length <= 1)
                yield break;

            // set status to start game
            SetStatusText("Game starts in " + counter);
            yield return new WaitForSeconds(1);
            counter--;
        }

        SetStatusText("Game Started");

        foreach (SnakeController player in players)
        {
            player.StartGame();
        }
        playerSpawned = true;
        yield return new WaitForSeconds(1);
        SetStatusText("");
    }

    void SetStatusText(string text)
    {
        // Clients return here, so only the server's text is broadcast.
        if (!isServer)
            return;

        statusText.text = text;
        RpcSetStatusText(text);
    }

    [ClientRpc]
    void RpcSetStatusText(string text)
    {
        statusText.text = text;
    }

    public void GameOver(SnakeController player)
    {
        winner = player.playerType;
        GameOver(winner);
    }

    public void GameOver(PlayerType winner)
    {
        // The gameOver flag lets only the first call take effect; later calls are ignored.
        if (gameOver)
            return;
        SetStatusText("Player " + (winner == PlayerType.master ? "1" : "2") + " wins!");
        Debug.Log("Game Over " + winner.ToString());
        gameOver = true;
        
        string winnerKey = winner == PlayerType.master ? "master" : "client";
        StartCoroutine(CoroutineGameOver(winnerKey));
        RpcGameOver(winnerKey);
    }

    [ClientRpc]
    void RpcGameOver(string winnerKey)
    {
        // Each client compares the winner key with its own master flag, so the same RPC shows a
        // win on one side and a loss on the other.
        bool isMeWinner = (winnerKey == "master" && GameData.isMaster) || (winnerKey == "client" && !GameData.isMaster);
        gameOverScreen.Show(isMeWinner);
        Debug.Log("Game Over " + winnerKey);
    }

    IEnumerator CoroutineGameOver(string winnerKey)
    {
        string winner = winnerKey == "master" ? GameData.betData.owner : GameData.betData.joiner;
        string winner_id = winnerKey == "master" ? GameData.betData.owner_id : GameData.betData.joiner_id;

        int masterScore = 0;
        int clientScore = 0;
        var postData = new Dictionary<string, string>();
        postData.Add("gameAddress", GameData.address);
        postData.Add("winnerPublicKey", winner);
        postData.Add("winnerUsername", winner_id);
        postData.Add("wager", (GameData.betData.wager * 100000000).ToString());
        postData.Add("game_id", GameData.betData.id.ToString());
        postData.Add("loserUsername", winnerKey == "master" ? GameData.betData.joiner_id : GameData.betData.owner_id);
        postData.Add("masterScore", masterScore.ToString());
        postData.Add("clientScore", clientScore.ToString());
        postData.Add("masterId", GameData.betData.owner_id);
        postData.Add("clientId", GameData.betData.joiner_id);

        string paramsString = "?";

        // Builds "?key=value&..." with each value URL-escaped, then trims the final ampersand; for
        // example, two pairs give "?a=1&b=2".
        foreach (KeyValuePair<string, string> kVP in postData)
        {
            paramsString += kVP.Key + "=" + UnityWebRequest.EscapeURL(kVP.Value) + "&";
        }
        paramsString = paramsString.TrimEnd('&');

        // Start request
        WWW www = new WWW(Constants.VALIDATOR_URL + "finalize" + paramsString);
        yield return www;
        // Clients are told the result was processed only when the request reported no error; the
        // quit below runs in either case.
        if (www.error == null)
        {
            RpcProcessed();
        }

        Debug.Log("Processed game, quitting in 10 seconds...");
        yield return new WaitForSeconds(10);

        Application.Quit();
    }

    [ClientRpc]
    private void RpcProcessed()
    {
        gameOverScreen.Processed();
    }
}
