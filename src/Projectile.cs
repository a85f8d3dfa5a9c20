/*
 * Handles the life and hits of a thrown object. It despawns after _maxLifetime, or a second after
 * coming to rest, unless keepAlive is set, and it can start with a random spin. On striking an
 * enemy it deals _baseDamage and knocks the enemy back, then destroys itself, sticks to the enemy
 * or keeps bouncing, depending on _collisionBehavior. With _onlyDamageWhileMidair it deals no
 * damage while resting on terrain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

enum CollisionBehavior
{
    Bounce, Destroy, Stick 
}

public class Projectile : MonoBehaviour
{
    // Info for the projectile        
    [Header("Stats")]
    [SerializeField]
    private float _maxLifetime = 30f;
    [SerializeField]
    private float _baseDamage = 40f;
    // If true, the projectile will only damage when it is in the air (not touching the ground)
    [SerializeField]
    private bool _onlyDamageWhileMidair = true;
    [SerializeField]
    public bool keepAlive;

    // How the projectile behaves
    [Header("Display Properties")]
    [SerializeField]
    CollisionBehavior _collisionBehavior = CollisionBehavior.Destroy;
    // How fast the projectile spins when it spawns
    [SerializeField]
    private float _spinRate = 500f;
    [SerializeField]
    private bool _spinOnSpawn;

    private bool _canDoDamage = true;
    private Rigidbody _rb;
    private Collider _collider;
    private float _spawnTime;

    // Start is called before the first frame update
    void Start()
    {
        _spawnTime = Time.timeSinceLevelLoad;
        // keepAlive is checked only when the timer ends, so Pickup can set it after Instantiate
        // and still keep its display copy.
        StartCoroutine(DespawnRoutine(_maxLifetime));
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();
        if (_spinOnSpawn)
        {
            transform.rotation = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
            // A random axis from the positive octant, scaled to _spinRate, gives every spawn the
            // same torque strength.
            Vector3 spinVector = new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)).normalized * _spinRate;
            _rb.AddTorque(spinVector);
        }
    }

    // Update is called once per frame
    void Update()
    {
        DespawnIfMotionless();
        if (_onlyDamageWhileMidair)
        {
            // Recomputed every frame, so a projectile that bounces off the ground can deal damage
            // again once airborne.
            _canDoDamage = !IsGrounded();
        }
    }

    IEnumerator DespawnRoutine(float wait)
    {
        yield return new WaitForSeconds(wait);
        if (!keepAlive)
        {
            Destroy(gameObject);
        }            
    }

    void DespawnIfMotionless()
    {
        // need a bit of time to pass since spawn
        if (Time.timeSinceLevelLoad - _spawnTime > 1)
        {
            // The one-second grace skips the moment of spawn, and the _rb check covers the Stick
            // case, where the Rigidbody has been destroyed.
            if (_rb && _rb.velocity.sqrMagnitude == 0)
            {
                StartCoroutine(DespawnRoutine(1));
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!_canDoDamage)
        {
            return;
        }

        GameObject hit = collision.gameObject;
        Rigidbody hitRb = collision.rigidbody;

        switch (hit.tag)
        {
            case "Enemy":
                Enemy enemy = hit.GetComponent<Enemy>();
                enemy.TakeDamage(_baseDamage);
                // Knockback follows the projectile's forward axis, which Player sets to the camera
                // rotation when throwing.
                hitRb.velocity = transform.forward * 4;
                if (_collisionBehavior == CollisionBehavior.Destroy)
                {
                    Destroy(gameObject);
                } else if (_collisionBehavior == CollisionBehavior.Stick)
                {
                    Vector3 pos = transform.position;
                    Quaternion rot = transform.rotation;
                    // Position and rotation are saved and restored around reparenting, and the
                    // collider and Rigidbody are removed so the stuck projectile rides along with
                    // the enemy.
                    transform.parent = hit.transform;
                    Destroy(GetComponent<Collider>());
                    Destroy(_rb);
                    transform.position = pos;
                    transform.rotation = rot;
                }
                break;
            default:
                break;
        }
    }

    bool IsGrounded()
    {
        // A destroyed collider compares equal to null in Unity, so after sticking the projectile
        // counts as airborne.
        if (_collider == null)
        {
            return false;
        }
        return Physics.CheckCapsule(_collider.bounds.center, new Vector3(_collider.bounds.center.x, _collider.bounds.min.y - 0.1f, _collider.bounds.center.z), 0.18f, LayerMask.GetMask("Terrain"));
    }
}
