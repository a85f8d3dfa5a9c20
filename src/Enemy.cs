/*
 * Drives one spawned zombie. Once it touches terrain it starts its walk animation, then each frame
 * it turns a limited amount toward the assigned player, walks along its facing and moans on a
 * timer. Damage from Player and Projectile hits arrives through TakeDamage; at zero health Die
 * stops Update, reports the kill to GameManager and removes the object. EnemySpawner sets player
 * and may call DoubleSpeed before Start runs.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    // Grab references to these
    [Header("Refs")]
    public Player player = null;
    [SerializeField]
    private GameManager _gameManager;
    [SerializeField]
    private GameObject _model;
    [SerializeField]
    private AudioClip[] _moans;
    private Rigidbody _rb;
    private Animator _anim;
    private BoxCollider _collider;

    // Stats of this enemy
    [Header("Stats")]
    [SerializeField]
    private float _health = 100f;
    [SerializeField]
    private float _walkSpeed = 1f;
    [SerializeField]
    private float _turnSpeed = 1f;
    [SerializeField]
    private float _moanTime = 7f;
    private float _animSpeed = 1f;

    // Local vars
    private bool _isWalking;
    private bool _dead;
    // Counter for wait time between each moan
    private float _moanTimer;

    // Start is called before the first frame update
    void Start()
    {
        _anim = _model.GetComponent<Animator>();
        // _animSpeed is applied here, not at declaration, so a DoubleSpeed call made right after
        // Instantiate also doubles the animation rate.
        _anim.speed = _animSpeed;
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<BoxCollider>();
        if (_gameManager == null)
        {
            _gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        }
        // A random head start of up to half the interval staggers enemies: with _moanTime 7 the
        // first moan comes after 3.5 to 7 seconds.
        _moanTimer += Random.Range(0f, _moanTime / 2);
    }

    // Update is called once per frame
    void Update()
    {
        if (_dead)
        {
            return;
        }
        // The walk animation begins only after landing, while movement runs from the first frame.
        if (!_isWalking && IsGrounded())
        {
            _anim.SetTrigger("start");
            _isWalking = true;
        }
        TurnTowardsPlayerAndWalk();
        MaybeMoan();
    }

    void MaybeMoan()
    {
        if (_moanTimer > _moanTime)
        {
            Debug.Log("moaning");
            // Subtracting instead of resetting keeps the overshoot, so moans keep a steady period
            // whatever the frame timing.
            _moanTimer -= _moanTime;
            AudioSource.PlayClipAtPoint(_moans[Random.Range(0, _moans.Length)], transform.position);
        }
        _moanTimer += Time.deltaTime;
    }

    void TurnTowardsPlayerAndWalk()
    {
        Vector3 playerDirection = player.transform.position - transform.position;
        // Height difference is dropped so the enemy only yaws and never tilts toward a player
        // above or below it.
        Vector3 newDirection = Vector3.Normalize(new Vector3(playerDirection.x, 0f, playerDirection.z));
        // RotateTowards takes radians, so _turnSpeed is a turn rate in radians per second.
        float rotationThisFrame = _turnSpeed * Time.deltaTime;
        Vector3 turnTowards = Vector3.RotateTowards(transform.forward, newDirection, rotationThisFrame, 0.0f).normalized;
        Debug.DrawRay(transform.position, turnTowards, Color.red);
        RaycastHit hit;
        // playerInSights is true only when the first thing along the new facing is the player, and
        // keeps its old value when the ray hits nothing.
        if (Physics.Raycast(transform.position, turnTowards, out hit))
        {
            _anim.SetBool("playerInSights", hit.transform == player.transform);
        }
        transform.rotation = Quaternion.LookRotation(turnTowards);
        // Horizontal speed is replaced each frame while vertical velocity is kept, so gravity
        // still acts.
        _rb.velocity = new Vector3(turnTowards.x * _walkSpeed, _rb.velocity.y, turnTowards.z * _walkSpeed);
    }

    public void TakeDamage(float damage)
    {
        if (_dead)
        {
            return;
        }
        _health -= damage;
        if (_health <= 0)
        {
            Die();
        }
    }

    bool IsGrounded()
    {
        // Tests a 0.18-radius capsule from the collider's center to 0.1 below its bottom, against
        // the Terrain layer only.
        return Physics.CheckCapsule(_collider.bounds.center, new Vector3(_collider.bounds.center.x, _collider.bounds.min.y - 0.1f, _collider.bounds.center.z), 0.18f, LayerMask.GetMask("Terrain"));
    }

    void Die()
    {
        _dead = true;
        _anim.SetBool("die", true);
        _rb.constraints = RigidbodyConstraints.None;
        _gameManager.IncrementKillCounter();
        // The body lingers two seconds for the death animation; _dead keeps TakeDamage from
        // counting the kill again meanwhile.
        Destroy(gameObject, 2);
    }

    public void DoubleSpeed()
    {
        _walkSpeed *= 2;
        _animSpeed *= 2;
    }
}
