/*
 * Drives the game end to end through a scripted host: each test issues menu buttons, mouse moves,
 * clicks, collisions and waits as text commands, then checks scene names, component state and a
 * text dump of the board. The constructor destroys every object the last test left and starts the
 * host again. Cell turns grid coordinates into the screen pixels that click and move take, and Row
 * and Shown cut single lines out of the dump. PlaceAll and WinAsPlayer1 chain these into the setup
 * most later tests start from.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

// One test a job of shared/JOBS.md, then the rules they rest on; each starts at the host's menu.
public class GameTests
{
    public GameTests()
    {
        // ToList takes a copy first, so the loop walks a fixed list while each object is
        // destroyed.
        foreach (GameObject o in Engine.objects.ToList())
        {
            Object.Destroy(o);
        }
        // Time.timeScale is static and pausing sets it to 0, so it is reset here rather than
        // carried over from the last test.
        Time.timeScale = 1f;
        Host.Start();
    }

    static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Host.Run(command);
        }
    }

    /// <summary>
    /// Each cell is 100 pixels from the next, centred on (950, 550): Cell(0, -5) is "950 50" and
    /// Cell(-2, 1) is "750 650".
    /// </summary>
    static string Cell(int x, int y) => $"{100 * x + 950} {100 * y + 550}";
    static GameObject Find(string prefix) => Host.Find(prefix);
    static string Row(int y) => Host.Show().Split('\n')[5 - y];
    /// <summary>
    /// First throws if no line starts with "shown:", which fails the calling test.
    /// </summary>
    static string Shown() => Host.Show().Split('\n').First(l => l.StartsWith("shown:"));
    static string MuteIcon() => Find("MainMenu").GetComponent<MainMenuUi>().muteButtonImage.sprite.name;
    static Vector2 BallVelocity() => Find("Ball").GetComponent<Rigidbody2D>().velocity;

    // Both players in column 0, five walls each side by side; the ball is then in player 1's hand.
    static void PlaceAll()
    {
        Run("button Play", $"click {Cell(0, -5)}", $"click {Cell(0, 4)}");
        // x runs -2..2, five turns of player 1 walling row -2 and player 2 walling row 1, which
        // uses up both five-wall counters.
        for (int x = -2; x <= 2; x++)
        {
            Run($"click {Cell(x, -2)}", $"click {Cell(x, 1)}");
        }
    }

    static void WinAsPlayer1()
    {
        PlaceAll();
        // The 0.6 s wait outlasts the delay before the win scene, which the loss test puts between
        // 0.46 and 0.52 s.
        Run($"click {Cell(0, 0)}", "hit Player2", "wait 0.6");
    }

    [Fact]
    public void MusicStartsOnceAndKeepsPlayingAcrossLoads()
    {
        AudioManager first = AudioManager.instance;
        AudioSource music = first.GetComponent<AudioSource>();
        Run("button Play", "button Pause", "button Quit");
        Assert.Equal("Scene_Menu", Engine.scene);
        // One instance across the two loads and music.time still past 0.1 s show the music was
        // neither duplicated nor restarted.
        Assert.Same(first, AudioManager.instance);
        Assert.Single(Engine.objects, o => o.GetComponent<AudioManager>() != null);
        Assert.True(music.isPlaying);
        Assert.True(music.time > 0.1f);
    }

    [Fact]
    public void MuteKeepsThePositionAndTheIconAcrossMenuLoads()
    {
        AudioSource music = AudioManager.instance.GetComponent<AudioSource>();
        Run("button Mute");
        float stoppedAt = music.time;
        Assert.Equal("muted", MuteIcon());
        Run("button Play", "button Pause", "button Quit");
        Assert.False(music.isPlaying);
        Assert.Equal("muted", MuteIcon());
        Run("button Mute");
        Assert.True(music.isPlaying);
        // One frame passes while the Mute command runs, so playback resumes at stoppedAt plus one
        // Engine.FrameTime.
        Assert.Equal(stoppedAt + Engine.FrameTime, music.time, 4);
        Assert.Equal("unmuted", MuteIcon());
    }

    [Fact]
    public void PlayLoadsTheGameAndDisablesItsButton()
    {
        Button play = Find("Play").GetComponent<Button>();
        Run("button Play");
        Assert.Equal("Scene_Game", Engine.scene);
        Assert.False(play.interactable);
    }

    [Fact]
    public void GridCellsFillTheCameraViewLessPadding()
    {
        Screen.width = 1600;
        Screen.height = 900;
        Engine.Frame(Find("Play").GetComponent<Button>().onClick.Invoke);
        GameObject grid = Find("Grid");
        grid.GetComponent<GridManager>().padding = new Vector2(1f, 0.5f);
        Engine.Frame();
        Vector3 cell = grid.GetComponent<Grid>().cellSize;
        // The view is 10 units high, so 1600x900 makes it 160/9 units wide; less 1 unit of padding
        // each side, about 15.78 units over 18 columns is about 0.877, and 10 - 2 × 0.5 = 9 units
        // over 10 rows gives 0.9.
        Assert.Equal((160f / 9f - 2f) / 18f, cell.x, 4);
        Assert.Equal(0.9f, cell.y, 4);
        Assert.All(grid.transform.GetComponentsInChildren<Tilemap>(), t => Assert.Equal(new Vector3(0.5f, 0.5f, 0f), t.tileAnchor));
        // 90 pixels a unit: pixel (836, 90) is in cell (0, -5), and player 1 stands at its centre.
        Run("click 836 90");
        Assert.Equal(new Vector3(cell.x / 2f, -5f * cell.y + cell.y / 2f, -1f), Find("Player1").transform.position);
    }

    [Fact]
    public void PlacementHighlightsHoversAndPlacesPlayersThenWallsInTurns()
    {
        Run("button Play", $"move {Cell(0, -5)}");
        // While hovering, all of player 1's row -5 shows '+' with '*' on the hovered cell; row -3
        // is not offered.
        Assert.Equal("+++++++++*++++++++", Row(-5));
        Assert.Equal("..................", Row(-3));
        Run($"click {Cell(0, -5)}");
        Assert.Equal(".........1........", Row(-5));
        // Once player 1 stands, the highlight moves to player 2's row 4.
        Assert.Equal("++++++++++++++++++", Row(4));
        Assert.Equal("shown: TipPlayer2", Shown());
        Run($"click {Cell(0, 4)}");
        // Each player's tip shows only before their first wall, so from the third wall on only the
        // counter remains.
        Assert.Equal("shown: CounterWalls1 \"5 walls left\", TipWall1", Shown());
        Run($"click {Cell(0, -2)}");
        Assert.Equal("shown: CounterWalls2 \"5 walls left\", TipWall2", Shown());
        Run($"click {Cell(0, 1)}");
        Assert.Equal("shown: CounterWalls1 \"4 walls left\"", Shown());
        Run($"click {Cell(1, -2)}");
        Assert.Equal("shown: CounterWalls2 \"4 walls left\"", Shown());
        // Player 1's walls at columns 0 and 1 show as 'a'; row 1 is highlighted for player 2 with
        // their first wall as 'b'.
        Assert.Equal(".........aa.......", Row(-2));
        Assert.Equal("+++++++++b++++++++", Row(1));
    }

    [Fact]
    public void OccupiedAndOutOfBoundsCellsCannotBeChosen()
    {
        // Row 0 is not a player row, so this click places nothing.
        Run("button Play", $"click {Cell(0, 0)}");
        Assert.Null(Find("Player1"));
        Assert.Equal("..................", Row(0));
        // The last click repeats player 1's occupied cell (0, -2) and is rejected, so the counter
        // stays at 4.
        Run($"click {Cell(0, -5)}", $"click {Cell(0, 4)}", $"click {Cell(0, -2)}", $"click {Cell(0, 1)}", $"click {Cell(0, -2)}");
        Assert.Single(Engine.objects, o => o.name.StartsWith("Wall1"));
        Assert.Equal("shown: CounterWalls1 \"4 walls left\"", Shown());
    }

    [Fact]
    public void ThrowLeavesPlayer1sHandAlongTheAim()
    {
        PlaceAll();
        Player player = Find("Player1").GetComponent<Player>();
        LineRenderer reticle = player.GetComponentInChildren<LineRenderer>();
        Assert.Same(player.handTransform, Find("Ball").transform.parent);
        Assert.Equal("shown: ", Shown());
        Run($"move {Cell(4, 0)}");
        // Aiming at (0, 0), straight above player 1, puts the reticle's end at (0,
        // -reticleLength), opposite the upward throw.
        Assert.NotEqual(0f, reticle.GetPosition(1).x);
        Run($"move {Cell(0, 0)}");
        Assert.True(reticle.enabled);
        Assert.Equal(0f, reticle.GetPosition(1).x, 4);
        Assert.Equal(-player.reticleLength, reticle.GetPosition(1).y, 4);
        Run($"click {Cell(0, 0)}");
        Assert.Equal(0f, BallVelocity().x, 4);
        Assert.Equal(player.throwForce * Engine.FrameTime, BallVelocity().y, 4);
    }

    [Fact]
    public void ThrowersOwnWallsAndBodyLetTheBallThroughUntilItsFirstBounce()
    {
        PlaceAll();
        GameObject player = Find("Player1"), wall = Find("Wall1");
        // Right after the throw the ball passes player 1's own wall, whose edge collider turns
        // off, and player 1's body unharmed.
        Run($"click {Cell(0, 0)}", "hit Wall1", "hit Player1");
        Assert.True(player.activeSelf);
        Assert.False(wall.GetComponent<EdgeCollider2D>().enabled);
        // The first bounce, off an opponent wall, turns the wall back on, and from then on the
        // ball takes out player 1.
        Run("hit Wall2");
        Assert.True(wall.GetComponent<EdgeCollider2D>().enabled);
        Run("hit Player1");
        Assert.False(player.activeSelf);
    }

    [Fact]
    public void FifthHitOrAnEndBoundBreaksTheBallAndPassesTheTurn()
    {
        PlaceAll();
        GameObject ball = Find("Ball");
        // Four hits keep the ball flying upward at 6 units/s; BoundRight is the fifth and hands
        // the ball to player 2.
        Run($"click {Cell(0, 0)}", "hit Wall2", "hit Wall2", "hit BoundLeft", "hit Wall1");
        Assert.Equal(6f, BallVelocity().y, 4);
        Run("hit BoundRight");
        Assert.Same(Find("Player2").GetComponent<Player>().handTransform, ball.transform.parent);
        Run($"click {Cell(0, -5)}");
        Assert.Equal(-6f, BallVelocity().y, 4);
        // Player 2's throw goes down at -6 and its particles start yellow.
        Assert.Equal(new Color(1f, 1f, 0f), ball.GetComponentInChildren<ParticleSystem>().colorOverLifetime.color.gradient.colorKeys[0].color);
        // BoundBottom breaks the ball on its first hit, and back with player 1 the trail colour is
        // (0.7, 0, 1).
        Run("hit BoundBottom");
        Assert.Same(Find("Player1").GetComponent<Player>().handTransform, ball.transform.parent);
        Assert.Equal(new Color(0.7f, 0f, 1f), ball.GetComponent<Ball>().trailColor);
    }

    [Fact]
    public void HitPlayerLosesAndTheOtherWinsHalfASecondLater()
    {
        PlaceAll();
        GameObject loser = Find("Player2");
        // At 0.46 s player 2 is gone but the scene is unchanged; 0.06 s more, 0.52 s in all, the
        // win scene has loaded.
        Run($"click {Cell(0, 0)}", "hit Player2", "wait 0.46");
        Assert.False(loser.activeSelf);
        Assert.Equal("Scene_Game", Engine.scene);
        Run("wait 0.06");
        Assert.Equal("Scene_Win_Player1", Engine.scene);
    }

    [Fact]
    public void PauseStopsTimeAndTheReleaseAfterResumeDoesNotThrow()
    {
        PlaceAll();
        // With time stopped, a click neither shows the reticle nor throws.
        Run("button Pause", $"click {Cell(0, 0)}");
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Find("Player1").GetComponentInChildren<LineRenderer>().enabled);
        Assert.Equal(Vector2.zero, BallVelocity());
        // The first click after Resume leaves the ball at rest; only the next one throws it.
        Run("button Resume", $"click {Cell(0, 0)}");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(Vector2.zero, BallVelocity());
        Run($"click {Cell(0, 0)}");
        Assert.Equal(6f, BallVelocity().y, 4);
    }

    [Fact]
    public void RestartReloadsAFreshGameAndQuitGoesToTheMenu()
    {
        // Restart is pressed from a pause after player 1 has stood, so the checks cover both the
        // time scale and the board.
        Run("button Play", "button Pause", "button Resume", $"click {Cell(0, -5)}", "button Pause");
        GameManager old = GameManager.instance;
        Button restart = old.uiManager.restartButton, quit = old.uiManager.quitButton;
        Run("button Restart");
        Assert.False(restart.interactable || quit.interactable);
        Assert.NotSame(old, GameManager.instance);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Find("Player1"));
        Assert.Equal("shown: TipPlayer1", Shown());
        // The fresh game highlights player 1's rows again, here row -4.
        Assert.Equal("++++++++++++++++++", Row(-4));
        Run("button Pause", "button Quit");
        Assert.Equal("Scene_Menu", Engine.scene);
    }

    [Fact]
    public void WinScreenQuitsToTheMenuOrReplaysAFreshGame()
    {
        WinAsPlayer1();
        EndUi end = Find("EndUi").GetComponent<EndUi>();
        Run("button Quit");
        Assert.Equal("Scene_Menu", Engine.scene);
        Assert.False(end.replayButton.interactable || end.quitButton.interactable);
        // WinAsPlayer1 begins with Play, so it runs again from the menu Quit returned to.
        WinAsPlayer1();
        end = Find("EndUi").GetComponent<EndUi>();
        Run("button Replay");
        Assert.Equal("Scene_Game", Engine.scene);
        Assert.False(end.replayButton.interactable || end.quitButton.interactable);
        Assert.Equal("shown: TipPlayer1", Shown());
    }

    [Fact]
    public void SortAxisFlipsAsTheBallCrossesTheMiddle()
    {
        PlaceAll();
        Run($"click {Cell(0, 0)}");
        // Rising from row -5 the ball sorts with axis y 1; after 1 s it has crossed the middle and
        // y is -1.
        Assert.Equal(1f, GraphicsSettings.transparencySortAxis.y);
        Run("wait 1");
        Assert.Equal(-1f, GraphicsSettings.transparencySortAxis.y);
        // BoundTop breaks the ball, player 2 throws down, and after 1 s the axis is back to 1.
        Run("hit BoundTop", $"click {Cell(0, -5)}", "wait 1");
        Assert.Equal(1f, GraphicsSettings.transparencySortAxis.y);
    }
}
