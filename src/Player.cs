using UnityEngine;

/// <summary>
/// Aims and throws the ball; only the player whose turn it is has isThrowing set.
/// </summary>
public class Player : MonoBehaviour
{
	public float throwForce = 300f;
	public float reticleLength = 5f;
	public float reticleTileAmount = 5f;

	public Transform handTransform;
	public bool isUpsideDown;

	bool isThrowing;
	bool doThrow;
	Vector2 curThrowDir;
	bool wasPaused;

	CapsuleCollider2D capsuleCollider2D;
	LineRenderer lineRenderer;

	Rigidbody2D ballRb;
	Ball ballScript;

    void Start()
    {
        capsuleCollider2D = GetComponent<CapsuleCollider2D>();
        lineRenderer = GetComponentInChildren<LineRenderer>();

        InitReticle();

        isThrowing = false;
        doThrow = false;
        wasPaused = false;
    }

    void Update()
    {
    	if (GameManager.instance.isPaused)
    	{
    		return;
    	}

        UpdateThrowDir();
        CheckThrow();
    }

    void FixedUpdate()
    {
        // Physics updates
    	if (doThrow)
    	{
    		Throw();
    	}
    }

    // Setup throwing
    public void BeginThrow(Rigidbody2D ballRigidbody2D, Ball snowballScript)
    {
        ballRb = ballRigidbody2D;
        ballScript = snowballScript;
        EnableReticle();
        isThrowing = true;
    }

    // Stop updating reticle if paused
    public void PauseThrow()
    {
        if (isThrowing)
        {
            wasPaused = true;
            lineRenderer.enabled = false;
        }
    }

    // Prevent the thrower from running into their own ball
    public void SetEnabledCollider(bool colEnabled)
    {
        capsuleCollider2D.enabled = colEnabled;
    }

    // Let players know which way they're aiming
    public void EnableReticle()
    {
        lineRenderer.enabled = true;
    }

    /// <summary>
    /// Texture tiling and width are tied together, so with reticleTileAmount 5 the line is 0.2 wide
    /// with five repeats.
    /// </summary>
    void InitReticle()
    {
        lineRenderer.enabled = false;
        lineRenderer.positionCount = 2;
        lineRenderer.SetPositions(new Vector3[] {Vector3.zero, Vector3.down * reticleLength});
        lineRenderer.material.SetTextureScale("_MainTex", new Vector2(reticleTileAmount, 1));
        lineRenderer.startWidth = 1f / reticleTileAmount;
    }

    // Calculate direction from player to mouse or finger
    void UpdateThrowDir()
    {
    	if (!isThrowing)
    	{
    		return;
    	}

        if (!lineRenderer.enabled)
        {
            lineRenderer.enabled = true;
        }

        // Get direction of input to throw in
        // Input happens off the tilemap, so intersecting walls and such

        Vector3 touchPos;
        if (Input.touchCount > 1)
        {
            touchPos = Input.GetTouch(0).position;
        }
        else
        {
            touchPos = Input.mousePosition;
        }

        // The direction is taken from world space, so it works whatever the tilemap layout.
        Vector3 worldTouchDir = (GameManager.instance.mainCamera.ScreenToWorldPoint(touchPos) - transform.position).normalized;

        // Mirroring x for an upside-down player, then negating x again below, keeps the reticle
        // matching the pointer on the mirrored sprite.
        if (isUpsideDown)
        {
            worldTouchDir.x *= -1;
        }

        // Only throw in forwards Y directions because of the grid layout
        // Account for mirrored players
        curThrowDir = new Vector2(-worldTouchDir.x, Mathf.Abs(worldTouchDir.y)).normalized;

        lineRenderer.SetPosition(1, curThrowDir * reticleLength * -1);
    }

    void CheckThrow()
    {
        if (!isThrowing)
        {
            return;
        }

        // Release touch input to throw
        bool stoppedInput;
        if (Input.touchCount > 1)
        {
            stoppedInput = Input.GetTouch(0).phase == TouchPhase.Ended;
        }
        else
        {
            stoppedInput = Input.GetMouseButtonUp(0);
        }

        if (stoppedInput)
        {
            // An upside-down player faces the other way, so the local forward direction is flipped
            // to world space at release.
            if (isUpsideDown)
            {
                curThrowDir *= -1;
            }

            isThrowing = false;
            lineRenderer.enabled = false;
            // The ball is reset before the trail starts, because ResetBall is what fetches the
            // particle system the trail uses.
            ballScript.ResetBall();
            ballScript.BeginTrail();
            // The force itself is applied in FixedUpdate, where Rigidbody changes belong.
            doThrow = true;
        }
    }

    // Throw in the given direction
    void Throw()
    {
        // Unpause
        if (wasPaused)
        {
            wasPaused = false;
            doThrow = false;
            isThrowing = true;
            return;
        }

        doThrow = false;
        ballRb.AddForce(throwForce * curThrowDir);
    }

    // If player's owned ball enters the player trigger, end game
    void OnTriggerEnter2D(Collider2D other)
    {
        if (!isThrowing && other.gameObject.CompareTag("Ball"))
        {
            other.gameObject.SetActive(false);
            gameObject.SetActive(false);
            GameManager.instance.EndGameTurn();
        }
    }
}
