/*
 * xUnit creates a new instance for each test, and its constructor loads fixed bet arguments and
 * builds a Scene, which resets the static scene, clock, keys and server flag. Tests then advance
 * simulated seconds with Application.Run at 60 frames a second. They steer through ButtonSet or
 * Input.Press, and check the status text, the console copy of each text change and the snakes'
 * pieces. Crash tests point the validator address at a free local port, served either by an
 * HttpListener or by nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game played through the scene that the start builds; the engine stand-in is static, so one at a time.
public class GameTests
{
    readonly Scene scene;
    readonly StringWriter console = new StringWriter();
    SnakeController host, opponent;

    public GameTests()
    {
        Console.SetOut(console);
        Scene.Load(new[] { "game-1", "7", "OwnerKey", "owner", "JoinerKey", "joiner", "0.5" });
        scene = new Scene();
    }

    // Both players join as the start joins them; returns in the frame that says "Game Started".
    void StartMatch(int maxFruits = 0)
    {
        scene.manager.maxFruits = maxFruits;
        host = scene.Join("owner", true);
        Application.Run(3);
        opponent = scene.Join("joiner", false);
        // 10.02 s at 60 fps is Math.Round(601.2) = 601 frames, ending on the frame that shows Game
        // Started.
        Application.Run(10.02f);
    }

    static Vector2 Head(SnakeController snake) => snake.snakePieces[0].transform.position;

    /// <summary>
    /// Steps one frame at a time, since 1/60 s rounds to one frame, until the head moves or one
    /// simulated second has passed. It returns the seconds taken, so a head that never moves gives
    /// about 1.
    /// </summary>
    static float RunUntilMoved(SnakeController snake)
    {
        var from = Head(snake);
        float start = Time.time;
        while (Head(snake) == from && Time.time - start < 1)
            Application.Run(1 / 60f);
        return Time.time - start;
    }

    [Fact]
    public void Lobby()
    {
        Application.Run(0.1f);
        Assert.Equal("Opponent abandoned the game", scene.statusText.text);
        scene.Join("owner", true);
        Application.Run(1.1f);
        Assert.Equal("Waiting for another player...\nRemaining time: 119 seconds", scene.statusText.text);
    }

    [Fact]
    public void MatchStart()
    {
        StartMatch(10);
        var countdown = Enumerable.Range(1, 10).Reverse().Select(i => "Game starts in " + i).Append("Game Started");
        // The ten countdown lines and Game Started must appear back to back in the console, so no
        // other text was printed between them.
        Assert.Contains(string.Join(Environment.NewLine, countdown), console.ToString());
        Assert.All(new[] { host, opponent }, snake => Assert.Equal(snake.startingLength, snake.snakePieces.Count));
        Assert.Equal(10, UnityEngine.Object.FindObjectsOfType<Fruit>().Length);
    }

    [Fact]
    public void Steering()
    {
        StartMatch();
        scene.buttons.Up();
        RunUntilMoved(host);
        Assert.Equal(Vector2.up, host.curDirection);
        Input.Press(KeyCode.LeftArrow);
        RunUntilMoved(host);
        Assert.Equal(-Vector2.right, host.curDirection);
        Input.Press(KeyCode.RightArrow);
        RunUntilMoved(host);
        // Right is the reverse of left, so the turn is refused and the snake keeps going left.
        Assert.Equal(-Vector2.right, host.curDirection);
        Assert.Equal(Vector2.right, opponent.curDirection);

        // Within one move: the turn back is against the queued turn, and is refused.
        scene.buttons.Up();
        scene.buttons.Down();
        RunUntilMoved(host);
        RunUntilMoved(host);
        Assert.Equal(Vector2.up, host.curDirection);
    }

    [Fact]
    public void Movement()
    {
        StartMatch();
        RunUntilMoved(host);
        var from = Head(host);
        // A move takes movingInterval, allowing up to 0.05 s (three frames at 60 fps) for frame
        // rounding.
        Assert.InRange(RunUntilMoved(host), host.movingInterval, host.movingInterval + 0.05f);
        Assert.Equal(from + Vector2.right, Head(host));

        Input.Press(KeyCode.UpArrow);
        RunUntilMoved(host);
        RunUntilMoved(host);
        // After the turn up and two moves, the corner is two units below the head. The pieces sit
        // at the head, one below it and at the corner; the first two point up, and the corner
        // piece carries the bend vector (-1, 1).
        var corner = Head(host) - Vector2.up * 2;
        Assert.Equal(new[] { corner + Vector2.up * 2, corner + Vector2.up, corner }, host.snakePieces.Select(p => (Vector2)p.transform.position));
        Assert.Equal(new[] { Vector2.up, Vector2.up, new Vector2(-1, 1) }, host.snakePieces.Select(p => p.direction));

        // Putting the head on the top edge checks wrapping: the next move lands on the bottom edge
        // in the same column.
        host.snakePieces[0].transform.position = new Vector2(corner.x, host.topEdge);
        RunUntilMoved(host);
        Assert.Equal(new Vector2(corner.x, host.botEdge), Head(host));
    }

    [Fact]
    public void EatingAFruit()
    {
        StartMatch(1);
        // Set to zero after the first fruit spawns, so the eaten fruit is not replaced and both
        // lists can end empty.
        scene.manager.maxFruits = 0;
        var fruit = scene.manager.spawnedFruits[0];
        fruit.transform.position = Head(host) + Vector2.right * 2;
        Application.Run(1);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Fruit>());
        Assert.Empty(scene.manager.spawnedFruits);
        Assert.Equal(4, host.snakePieces.Count);
        Assert.Equal(1, host.Score);
    }

    // The wall stops after its first move and, once "Game Started" is cleared, stands across the mover's way.
    void Crash(SnakeController mover, SnakeController wall)
    {
        wall.movingInterval = 1000;
        Application.Run(1);
        for (int i = 0; i < wall.snakePieces.Count; i++)
            wall.snakePieces[i].transform.position = Head(mover) + new Vector2(2, 1 - i);
        Application.Run(1);
    }

    static string FreeUrl()
    {
        // Binding port 0 lets the system pick a free loopback port, which is released and then
        // written to VALIDATOR_URL; Constants reads that variable on every use.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        string url = $"http://localhost:{port}/";
        Environment.SetEnvironmentVariable("VALIDATOR_URL", url);
        return url;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CrashAndGameOver(bool hostCrashes)
    {
        using var validator = new HttpListener();
        validator.Prefixes.Add(FreeUrl());
        validator.Start();
        Uri finalize = null;
        validator.BeginGetContext(call =>
        {
            var context = validator.EndGetContext(call);
            finalize = context.Request.Url;
            context.Response.Close();
        }, null);
        StartMatch();
        if (hostCrashes)
            Crash(host, opponent);
        else
            Crash(opponent, host);

        Assert.Equal(hostCrashes ? "Player 2 wins!" : "Player 1 wins!", scene.statusText.text);
        Assert.True(scene.gameOverScreen.gameObject.activeSelf);
        Assert.Equal(hostCrashes ? "You lose!" : "You win!", scene.gameOverScreen.resultText.text);
        Assert.Equal("/finalize", finalize.AbsolutePath);
        var query = HttpUtility.ParseQueryString(finalize.Query);
        var names = new[] { "winnerPublicKey", "winnerUsername", "loserUsername", "gameAddress", "wager", "game_id", "masterId", "clientId" };
        // Winner and loser follow who crashed. The 0.5 wager arrives as 50000000, that is scaled
        // by 10^8, followed by bet id 7 and the owner and joiner ids as master and client.
        Assert.Equal((hostCrashes ? "JoinerKey joiner owner" : "OwnerKey owner joiner") + " game-1 50000000 7 owner joiner",
            string.Join(" ", names.Select(name => query[name])));
        Assert.Equal("Game processed", scene.gameOverScreen.processedText.text);
        // The game quits on its own between 8.5 and 10.5 simulated seconds after the crash: not
        // within the first 8.5, but within the next 2.
        Assert.False(Application.Run(8.5f));
        Assert.True(Application.Run(2));
    }

    [Fact]
    public void UnreachableValidatorLeavesTheGameUnprocessedAndQuits()
    {
        FreeUrl();
        StartMatch();
        Crash(host, opponent);
        Assert.Equal("Player 2 wins!", scene.statusText.text);
        // With nothing listening on the port, the result is never marked processed, yet the quit
        // comes on the same schedule.
        Assert.Null(scene.gameOverScreen.processedText.text);
        Assert.False(Application.Run(8.5f));
        Assert.True(Application.Run(2));
    }

    [Fact]
    public void PieceLook()
    {
        StartMatch();
        Input.Press(KeyCode.UpArrow);
        RunUntilMoved(host);
        var head = host.snakePieces[0];
        var bend = host.snakePieces[1];
        Assert.Equal("head (0, 1)", head.spriteRenderer.sprite.name);
        Assert.Equal("body (-1, 1)", bend.spriteRenderer.sprite.name);
        Assert.Equal(head.skin.headScaleMultiplier * Vector3.one, head.transform.localScale);
        Assert.Equal(Vector3.one, bend.transform.localScale);
        // The host's first two pieces use its own head and body colours, and the opponent's use
        // the enemy ones.
        Assert.Equal(new[] { head.myColor, head.myBodyColor, head.enemyColor, head.enemyBodyColor },
            new[] { host, opponent }.SelectMany(snake => snake.snakePieces.Take(2)).Select(piece => piece.spriteRenderer.color));
    }

    [Fact]
    public void OpponentLeaves()
    {
        host = scene.Join("owner", true);
        var early = scene.Join("joiner", false);
        Application.Run(2);
        NetworkServer.Destroy(early.gameObject);
        Application.Run(1 / 60f);
        Assert.Equal("Waiting for another player...", scene.statusText.text);
        Application.Run(1);
        Assert.StartsWith("Waiting for another player...\nRemaining time", scene.statusText.text);

        opponent = scene.Join("joiner", false);
        Application.Run(10.5f);
        NetworkServer.Destroy(opponent.gameObject);
        Application.Run(0.1f);
        Assert.Equal("Opponent left the game", scene.statusText.text);
    }
}
