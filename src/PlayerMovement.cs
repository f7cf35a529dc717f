/*
 * Handles player control as a singleton. During play, each frame turns the player from mouse
 * movement, reads the movement axes and fires pooled bullets at a limited rate, and each physics
 * step pushes the Rigidbody with the stored axes and toggles a jetpack feedback. All of it is
 * gated by MyGameManager's playerCanMoveAndShoot flag, and the Change methods let callers adjust
 * sensitivity and axis inversion.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

public class PlayerMovement : MonoBehaviour
{
    public Rigidbody playerRb;
    
    public float speed = 1;

    public float bulletSpeed = 100f;
    public float mouseSensitivity = 100f;
    public GameObject crosshair;
    public float bulletoffset = 1;

    public int bulletbounces =3;
    public float fireRate = 5f;
    public bool invertX, invertY;
    public GameObject bullet;
    public Camera cam;
    Vector3 camOffset;

    Vector3 camPosition;

    public static PlayerMovement Instance { get; private set; }

    private void Awake()
    {
        // If there is an instance, and it's not this one, destroy this
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Set the instance
        Instance = this;

        // Optional: Persist across scenes
        DontDestroyOnLoad(gameObject);

        camPosition = cam.transform.position;
        // camOffset is fixed from the starting positions and serves as the pivot for turning.
        camOffset = camPosition - transform.position;
        timeLastFired = Time.time;
    }

    float horizontal,vertical;

    float timeLastFired = 0;

    public float LaserDuration = 1;
    public bool LaserEnabled = false;

    public float MissleDuration = 5;

    public float MissleFireRateMultiplier = 0.3f;

    public float MissleExplosionRadius = 5;
    public bool MissleEnabled = false;

    public MMF_Player shootBulletFeedback;
    public MMF_Player shootLaserFeedback;

    public MMF_Player shootMissleFeedback;

    public MMF_Player jetPackFeedback;

    public MMF_Player collisonFeedback;

    public float inputJetpackFeedbackThreshold = 0.1f;
    public bool jetpackFeedbackPlaying = false;

    private void Update()
    {
        if (MyGameManager.Instance.playerCanMoveAndShoot)
        {
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            float theMouseX = invertX ? mouseX : -mouseX;
            float theMouseY = invertY ? mouseY : -mouseY;
            // Rotating about transform.position + camOffset around the local up and right axes
            // turns the player about the camera's point rather than its own centre, so that point
            // stays put. With both invert flags false, mouse input is negated.
            transform.RotateAround(transform.position + camOffset, transform.up, theMouseX * mouseSensitivity * Time.deltaTime);

            transform.RotateAround(transform.position + camOffset, transform.right, theMouseY * mouseSensitivity * Time.deltaTime);

            horizontal = Input.GetAxis("Horizontal");
            vertical = Input.GetAxis("Vertical");

            // With fireRate 5, shots are at least 0.2 seconds apart while Fire1 is held.
            if (Input.GetAxis("Fire1") > 0 && Time.time - timeLastFired >= 1 / fireRate)
            {
                shootBulletFeedback?.PlayFeedbacks();
                timeLastFired = Time.time;
                Vector3 spawnPosition = crosshair.transform.position;
                // Bullets start bulletoffset beyond the crosshair, along the line from camera to
                // crosshair, and travel that way at bulletSpeed.
                Vector3 spawnDirection = Vector3.Normalize(crosshair.transform.position - cam.transform.position);

                GameObject newBullet = ObjectPooler.Instance.SpawnFromPool("bullet", spawnPosition + bulletoffset * spawnDirection, Quaternion.identity);
                // An empty pool at its cap, or no bullet pool, fires nothing.
                if (newBullet == null)
                {
                    return;
                }
                Rigidbody bulletRigibody = newBullet.GetComponent<Rigidbody>();
                BulletScript bulletscript = newBullet.GetComponent<BulletScript>();
                bulletRigibody.velocity = bulletSpeed * spawnDirection;
                bulletscript.bounces = bulletbounces;
                
            }
        }
        else
        {
            // Outside play the jetpack feedback is stopped every frame.
            jetPackFeedback?.StopFeedbacks();
        }
    }
    void FixedUpdate()
    {

        if (MyGameManager.Instance.playerCanMoveAndShoot){
            // The axes are read in Update and applied here, so the force uses the latest stored
            // input.
            playerRb.AddForce(speed * (
                transform.forward * vertical +
                transform.right * horizontal
            ));
            // The sum of the absolute axes is compared, so a single axis at 0.1 or below counts as
            // idle.
            if (Mathf.Abs(vertical)+Mathf.Abs(horizontal) > inputJetpackFeedbackThreshold)
            {
                if (!jetpackFeedbackPlaying)
                {
                    jetPackFeedback?.PlayFeedbacks();
                    jetpackFeedbackPlaying = true;
                }
            }
            else
            {
                if (jetpackFeedbackPlaying)
                {
                    jetPackFeedback?.StopFeedbacks();
                    jetpackFeedbackPlaying = false;
                }
            }
        }
    }

    public void ChangeSensitivity(float newSensitivity)
    {
        this.mouseSensitivity = newSensitivity;
    }
    public void ChangeInvertX(bool invert)
    {
        this.invertX = invert;
    }
    public void ChangeInvertY(bool invert)
    {
        this.invertY = invert;
    }
}
