/*
 * Runs one networked snake on a grid of unit steps. The server steps it every movingInterval
 * seconds, spawns its pieces, checks the head for pieces and fruit, and after each step sends
 * every piece's position and direction to clients. The owning client steps its own copy by the
 * same rules between those messages and snaps to the server's state when they disagree. Turns from
 * arrow keys or ButtonSet events go through ChangeDir into moveInputQueue, directly on the host or
 * by a command from a client. StartGame calls NetworkServer.Spawn, so it runs on the server, and
 * Update moves nothing until it has set isKickstarted.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A turn point left by the head: a body piece that lands on position takes this direction, and the
/// bend is dropped once the last piece reaches it.
/// </summary>
[Serializable]
public class BendData
{
    public Vector3 position;
    public Vector2 direction;
}

public class SnakeController : NetworkBehaviour
{
    /// <summary>
    /// Subtracted from the controller's position to give the head's start tile; Start shifts it 10
    /// up on y when another controller already exists, so the two snakes start on different rows.
    /// </summary>
    public Vector2 startOffset = new Vector3(-10, -10);
    /// <summary>
    /// Seconds between grid steps, used by both the server's Move and the client's PredictMove.
    /// </summary>
    public float movingInterval = 0.2f;

    public Vector2 curDirection = Vector3.right;
    public List<SnakePiece> snakePieces = new List<SnakePiece>();
    /// <summary>
    /// Head positions made by PredictMove, oldest first; RpcReconcileState trims them up to the
    /// entry that matches the server's head.
    /// </summary>
    List<Vector2> predictedPositions = new List<Vector2>();
    List<Vector2> predictedDirections = new List<Vector2>();
    [SyncVar]
    public string userId;

    private float moveTimer;

    /// <summary>
    /// Pending turns, consumed one per step; QueueDir drops a turn that reverses the last queued
    /// direction or, with none queued, curDirection.
    /// </summary>
    List<Vector2> moveInputQueue = new List<Vector2>();
    private float lastServerUpdateTime = 0f;

    private const float MAX_PREDICTION_TIME = 0.5f; // Max time to predict ahead

    public GameObject snakePiecePrefab;
    /// <summary>
    /// Set by StartGame; until then Update does no stepping.
    /// </summary>
    private bool isKickstarted;
    public bool controlling;

    public List<BendData> bends = new List<BendData>();

    public int startingLength = 3;
    
    public int Score;

    public Vector2 fieldSize = new Vector2(160, 90);

    /// <summary>
    /// Wrap bounds of a fieldSize area centred on this object; with the default 160x90 at the
    /// origin, x runs from -80 to 80 and y from -45 to 45.
    /// </summary>
    public float topEdge => transform.position.y + fieldSize.y / 2;
    public float botEdge => transform.position.y - fieldSize.y / 2;
    public float leftEdge => transform.position.x - fieldSize.x / 2;
    public float rightEdge => transform.position.x + fieldSize.x / 2;

    /// <summary>
    /// Set when the head touches fruit; the next Move spawns a piece on the old tail tile and adds
    /// a point.
    /// </summary>
    private bool queueNewPiece;
    private bool isDead;

    public PlayerType playerType;

    private void Start()
    {
        ButtonSet.OnUp += OnUp;
        ButtonSet.OnDown += OnDown;
        ButtonSet.OnLeft += OnLeft;
        ButtonSet.OnRight += OnRight;

        // Master when the local player is on the master side or a remote player is on the other
        // side; CheckHead later names the opposite type as winner.
        if(GameData.isMaster == isLocalPlayer)
            playerType = PlayerType.master;
        else
            playerType = PlayerType.slave;


        if(FindObjectsOfType<SnakeController>().Length>1)
        {
            startOffset+=new Vector2(0.0f, 10.0f);
        }

        // A remote client sends its id so the SyncVar is set on the server, which stamps it on
        // every piece it spawns.
        if(!isServer&&isLocalPlayer)
        {
            CmdSetUserId(GameData.user_id);
        }

        if (isLocalPlayer)
        {
            lastServerUpdateTime = Time.time;
        }
    }


    [Command]
    private void CmdSetUserId(string userId)
    {
        this.userId = userId;
    }


    private void OnDestroy()
    {
        ButtonSet.OnUp -= OnUp;
        ButtonSet.OnDown -= OnDown;
        ButtonSet.OnLeft -= OnLeft;
        ButtonSet.OnRight -= OnRight;
    }
    

    /// <summary>
    /// Spawns startingLength pieces in a row running left from the head, each tagged with userId.
    /// Example: controller at (0,0), startOffset (-10,-10) and length 3 give (10,10), (9,10) and
    /// (8,10).
    /// </summary>
    public void StartGame()
    {
        snakePieces = new List<SnakePiece>();

        for (int i = 0; i < startingLength; i++)
        {
			Vector3 startPos = (Vector2)transform.position - startOffset - Vector2.right * i;

            // Create a new snake piece
            var inst = Instantiate(snakePiecePrefab, startPos, Quaternion.identity);
            NetworkServer.Spawn(inst);

            SnakePiece piece = inst.GetComponent<SnakePiece>();
            piece.NetworkuserId = userId;
            snakePieces.Add(piece);
        }
        isKickstarted = true;
        isDead = false;
    }


    /// <summary>
    /// Input is read even after game over. The server checks collisions before stepping, so once a
    /// crash sets isDead the snake stops where it hit; an owning client without server authority
    /// runs PredictMove on its own timer.
    /// </summary>
    void Update()
    {
        if(isLocalPlayer)
            ProcessInput();

        if (NetGameManager.instance.gameOver)
            return;

        if (!isKickstarted)
            return;
        if (isServer)
        {
            CheckHead();

            if (isDead)
                return;

            Move();
        }
        else
        {
            if(isLocalPlayer)
            {
                if (moveTimer > 0)
                {
                    moveTimer -= Time.deltaTime;
                }
                else
                {
                    moveTimer = movingInterval;
                    PredictMove();
                }
            }
        }
    }

    void ProcessInput()
    {
        // Only one arrow is taken per frame, with right checked first.
        if (Input.GetKeyDown(KeyCode.RightArrow))
            OnRight();
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
            OnLeft();
        else if (Input.GetKeyDown(KeyCode.UpArrow))
            OnUp();
        else if (Input.GetKeyDown(KeyCode.DownArrow))
            OnDown();
    }

    void OnRight()
    {
        ChangeDir(Vector2.right);
    }
    void OnLeft()
    {
        ChangeDir(-Vector2.right);
    }
    void OnUp()
    {
        ChangeDir(Vector2.up);
    }
    void OnDown()
    {
        ChangeDir(-Vector2.up);
    }


    public void AddScore(int amount = 1)
    {
        Score+=amount;

        SFXManager.instance.PlayCrunch();
    }

    /// <summary>
    /// Only the owning player steers; a host queues the turn itself, a remote client asks the
    /// server to. The turn sound plays even if QueueDir then drops the turn.
    /// </summary>
    void ChangeDir(Vector2 newDir) 
    {
        if (!isLocalPlayer)
            return;
        if (isServer)
            QueueDir(newDir);
        else
            CmdChangeDir(newDir);

        SFXManager.instance.PlayTurn();
    }

    void QueueDir(Vector2 newDir)
    {
        // Each turn is checked against the last queued one, so a burst of presses is judged as a
        // sequence: moving right, Up then Left are both kept, while Up then Down drops Down.
        Vector2 lastDir = moveInputQueue.Count > 0 ? moveInputQueue[moveInputQueue.Count - 1] : curDirection;
        if (lastDir == -newDir)
            return;
        moveInputQueue.Add(newDir);
    }

    [Command]
    void CmdChangeDir(Vector2 newDir)
    {
        QueueDir(newDir);
    }

    // Client-side prediction: simulate the next move locally.
    private void PredictMove()
    {
        // 1) Apply input
        if (moveInputQueue.Count>0)
        {
            // The bend combines the reverse of the old heading with the new heading, and body
            // pieces match it against the skin's directions. Moving right (1,0) and turning up
            // (0,1) gives (-1,1); moving up (0,1) and turning right (1,0) gives (1,-1).
            Vector2 curBendDir = Vector2.zero;
            if (curDirection.x != 0)
                curBendDir = new Vector2(-curDirection.x, moveInputQueue[0].y);
            else
                curBendDir = new Vector2(moveInputQueue[0].x, -curDirection.y);

            curDirection = moveInputQueue[0];
            moveInputQueue.RemoveAt(0);

            // Store bend so segments follow
            bends.Add(new BendData { position = snakePieces[0].transform.position, direction = curBendDir });
        }

        // 2) Move each segment locally
        Vector2 prevHeadPos = snakePieces[0].transform.position;

        // Reverse loop, so non-head segments follow
        for (int i = snakePieces.Count - 1; i > 0; i--)
        {
            // Taken before the move, this points toward the piece ahead, whose tile this piece
            // takes next.
            Vector3 newDir = (snakePieces[i - 1].transform.position - snakePieces[i].transform.position).normalized;
            snakePieces[i].Networkdirection = newDir;
            snakePieces[i].NetworkisHead = false;

            snakePieces[i].transform.position = snakePieces[i - 1].transform.position;

            BendData bendOnTile = null;
            foreach (var b in bends)
            {
                // Exact equality matches because every piece moves in whole-unit steps onto tiles
                // the head has held.
                if (b.position == snakePieces[i].transform.position)
                {
                    snakePieces[i].Networkdirection = b.direction;
                    // Only the last piece removes the bend, since every piece ahead of it still
                    // has to pass that tile.
                    if (i != snakePieces.Count - 1)
                        break;
                    bendOnTile = b;
                    break;
                }
            }
            if (bendOnTile != null)
                bends.Remove(bendOnTile);
        }

        // Move head forward
        snakePieces[0].transform.position = prevHeadPos + curDirection;
        snakePieces[0].Networkdirection = curDirection;
        snakePieces[0].NetworkisHead = true;

        // Screen wrap
        if (snakePieces[0].transform.position.x > rightEdge)
        {
            // Wrapping puts the head on the opposite edge itself: with width 160, stepping past
            // x=80 lands on x=-80.
            snakePieces[0].transform.position = new Vector2(leftEdge, snakePieces[0].transform.position.y);
        }
        else if (snakePieces[0].transform.position.x < leftEdge)
        {
            snakePieces[0].transform.position = new Vector2(rightEdge, snakePieces[0].transform.position.y);
        }
        if (snakePieces[0].transform.position.y > topEdge)
        {
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, botEdge);
        }
        else if (snakePieces[0].transform.position.y < botEdge)
        {
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, topEdge);
        }

        // Kept so RpcReconcileState can match it against the server's head.
        predictedPositions.Add(snakePieces[0].transform.position);
        predictedDirections.Add(curDirection);
    }



    /// <summary>
    /// Server step: waits out moveTimer, applies at most one queued turn, shifts the body, grows
    /// the tail if fruit was eaten, moves and wraps the head, then sends the whole snake to
    /// clients.
    /// </summary>
    void Move()
    {
        if (moveTimer > 0)
        {
            moveTimer-=Time.deltaTime;
            return;
        }
        else
        {
            moveTimer=movingInterval;
        }

        if (moveInputQueue.Count>0)
        {
            Vector2 curBendDir = Vector2.zero;
            if (curDirection.x != 0)
                curBendDir = new Vector2(-curDirection.x, moveInputQueue[0].y);
            else
                curBendDir = new Vector2(moveInputQueue[0].x, -curDirection.y);

            curDirection = moveInputQueue[0];
            moveInputQueue.RemoveAt(0);

            bends.Add(new BendData { position = snakePieces[0].transform.position, direction = curBendDir });
        }

        Vector2 headPosBefore = snakePieces[0].transform.position;
        // Saved before the body shifts so a new piece can fill the tile the tail leaves.
        Vector2 tailPosBefore = snakePieces[snakePieces.Count - 1].transform.position;

        // Body pieces take the place of the piece in front of them
        for (int i = snakePieces.Count - 1; i > 0; i--)
        {
            Vector3 followDir = (snakePieces[i - 1].transform.position - snakePieces[i].transform.position).normalized;
            snakePieces[i].Networkdirection = followDir;
            snakePieces[i].NetworkisHead = false;

            // Each piece takes the tile of the one ahead; the reverse loop reads that tile before
            // it is overwritten.
            snakePieces[i].transform.position = snakePieces[i - 1].transform.position;

            BendData passedBend = null;
            foreach (var bend in bends)
            {
                if (bend.position == snakePieces[i].transform.position)
                {
                    snakePieces[i].Networkdirection = bend.direction;
                    if (i != snakePieces.Count - 1)
                        break;
                    passedBend = bend;
                    break;
                }
            }
            if (passedBend != null)
                bends.Remove(passedBend);
        }

        // Spawning after the shift puts the new piece on the vacated tail tile, so the snake grows
        // by one with no gap.
        if(queueNewPiece)
        {
            var inst = Instantiate(snakePiecePrefab, tailPosBefore, Quaternion.identity);
            NetworkServer.Spawn(inst);

            SnakePiece piece = inst.GetComponent<SnakePiece>();
            piece.NetworkuserId = userId;
            snakePieces.Add(piece);

            SFXManager.instance.PlayCrunch();
            AddScore(1);

            queueNewPiece = false;
        }

        snakePieces[0].transform.position = headPosBefore + curDirection;
        snakePieces[0].Networkdirection = curDirection;
        snakePieces[0].NetworkisHead = true;

        if (snakePieces[0].transform.position.x > rightEdge)
        {
            snakePieces[0].transform.position = new Vector2(leftEdge, snakePieces[0].transform.position.y);
        }
        else if (snakePieces[0].transform.position.x < leftEdge)
        {
            snakePieces[0].transform.position = new Vector2(rightEdge, snakePieces[0].transform.position.y);
        }
        if (snakePieces[0].transform.position.y > topEdge)
        {
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, botEdge);
        }
        else if (snakePieces[0].transform.position.y < botEdge)
        {
            snakePieces[0].transform.position = new Vector2(snakePieces[0].transform.position.x, topEdge);
        }

        if (isServer)
        {
            Vector2[] serverPositions = new Vector2[snakePieces.Count];
            Vector2[] serverDirections = new Vector2[snakePieces.Count];
            for (int i = 0; i < snakePieces.Count; i++)
            {
                serverPositions[i] = snakePieces[i].transform.position;
                serverDirections[i] = snakePieces[i].direction;
            }

            // Both arrays are indexed like snakePieces, with the head at 0.
            RpcReconcileState(serverPositions, serverDirections);
        }
    }

    /// <summary>
    /// Runs on every client, but only the owner compares. A predicted head within 0.1 of the
    /// server's head confirms that prediction, and it is dropped along with all older ones; with no
    /// match all predictions are discarded and every piece is snapped to the server's state.
    /// Example: predictions [A,B,C] with the server head at B leave [C].
    /// </summary>
    [ClientRpc]
    private void RpcReconcileState(Vector2[] serverPositions, Vector2[] serverDirections)
    {
        if (!isLocalPlayer) return; // Only each owning client reconciles

        // Find matching prediction
        int matchIndex = -1;
        for (int i = 0; i < predictedPositions.Count; i++)
        {
            if (Vector2.Distance(predictedPositions[i], serverPositions[0]) < 0.1f)
            {
                matchIndex = i;
                break;
            }
        }

        if (matchIndex >= 0)
        {
            predictedPositions.RemoveRange(0, matchIndex + 1);
            predictedDirections.RemoveRange(0, matchIndex + 1);
        }
        else
        {
            predictedPositions.Clear();
            predictedDirections.Clear();

            for (int i = 0; i < snakePieces.Count; i++)
            {
                snakePieces[i].transform.position = serverPositions[i];
                snakePieces[i].Networkdirection = serverDirections[i];
            }
        }

        lastServerUpdateTime = Time.time;
    }


    /// <summary>
    /// Looks for colliders within 0.25 of the head's centre. Any other SnakePiece, from either
    /// snake, ends the game with the opposite player type as winner. Any Fruit is destroyed through
    /// the game manager and marks growth for the next step.
    /// </summary>
    void CheckHead()
    {
        var hits = Physics2D.OverlapCircleAll(snakePieces[0].transform.position, 0.25f);

        foreach (var hit in hits)
        {
            SnakePiece piece = hit.GetComponent<SnakePiece>();
            // The head's own collider is skipped by comparing transforms.
            if(piece!=null && hit.transform!=snakePieces[0].transform)
            {
                Debug.Log("Crashed into " + hit.name, gameObject);

                isDead = true;

                NetGameManager.instance.GameOver(playerType == PlayerType.master ? PlayerType.slave : PlayerType.master);

                SFXManager.instance.PlayDeath();
            }

            Fruit fruit = hit.GetComponent<Fruit>();
            if (fruit != null)
            {
                queueNewPiece = true;
                NetGameManager.instance.DestroyFruit(hit.transform.position);
            }
        }
    }
    
    /// <summary>
    /// Editor view of the wrap field and the head's collision radius.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, new Vector3(fieldSize.x, fieldSize.y));


        if (snakePieces.Count>0)
        Gizmos.DrawWireSphere(snakePieces[0].transform.position, 0.25f);
    }
}
