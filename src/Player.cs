/*
 * First-person player controller that, while alive, reads movement, mouse look, jump, attack and
 * weapon-switch input each frame. It holds two weapon slots, each with its own ammo prefab and
 * count, and the equipped slot number decides which pair firing, pickups and swaps use. Attacks
 * and weapon changes set _isAnimationLocked through timed coroutines, which blocks further attacks
 * and switches until the lock expires. Touching an enemy trigger kills the player and tells
 * GameManager the game is over; touching a pickup replaces the current slot's weapon or ammo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField]
    private GameObject _cameraObject = null;
    [SerializeField]
    private GameObject _armature = null;
    [SerializeField]
    private GameObject _handAttachPoint = null;
    [SerializeField]
    private GameObject _slot1Prefab = null;
    [SerializeField]
    private GameObject _slot2Prefab = null;
    [SerializeField]
    private GameObject _ammo1Prefab;
    [SerializeField]
    private GameObject _ammo2Prefab;
    [SerializeField]
    private AudioClip _whooshClip;
    private GameManager _gameManager;
    private GameObject _weaponInstance;
    private GameObject _projectileSpawnPoint;
    private Rigidbody _rb;
    private CapsuleCollider _collider;
    private Animator _animator;
    private Weapon _activeWeapon;
    private Camera _camera;

    [Header("Stats")]
    [SerializeField]
    private float _speed = 5f;
    [SerializeField]
    private float _jumpForce = 300f;
    [SerializeField]
    private float _sensitivity = 3f;
    [SerializeField]
    private int _ammo1 = 100;
    [SerializeField]
    private int _ammo2 = 100;
    [SerializeField]
    private float _slingshotForce = 1000f;

    [SerializeField]
    private int _equippedSlotNumber = 1;

    private Vector2 _mouseLook = new Vector2();

    // true if currently locked in an animation
    private bool _isAnimationLocked = false;
    // true if dead
    private bool _dead;
    
    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        _rb = GetComponent<Rigidbody>();
        _collider = GetComponent<CapsuleCollider>();
        _animator = _armature.GetComponent<Animator>();
        _camera = _cameraObject.GetComponent<Camera>();

        // With no slot 1 prefab nothing is equipped, and _activeWeapon stays null until a change
        // or pickup equips something.
        if (_slot1Prefab != null)
        {
            EquipWeapon(1);
        }

        if (_gameManager == null)
        {
            _gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Escape only unlocks the cursor; nothing here locks it again.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cursor.lockState = CursorLockMode.None;
        }
        if (!_dead)
        { 
            HandleStrafeInput();
            HandleMouseLook();
            HandleJumpInput();
            HandleFireInput();
            HandleChangeWeaponInput();
        }
    }

    void HandleStrafeInput()
    {
        // Normalizing keeps diagonal movement as fast as straight movement, and Translate works in
        // local space, so input is relative to the player's facing.
        Vector3 input = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical")).normalized;
        transform.Translate(input * _speed * Time.deltaTime);
    }

    void HandleMouseLook()
    {
        Vector2 mouseMove = _sensitivity * new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
        // Yaw accumulates without limit while pitch is clamped to -90..90 degrees so the view
        // can't flip over.
        _mouseLook = new Vector2(_mouseLook.x + mouseMove.x, Mathf.Clamp(_mouseLook.y + mouseMove.y, -90, 90));
        // Pitch turns only the camera and yaw turns the whole body, so walking stays horizontal
        // whatever the view angle.
        _cameraObject.transform.localRotation = Quaternion.AngleAxis(-_mouseLook.y, Vector3.right);
        transform.localRotation = Quaternion.AngleAxis(_mouseLook.x, transform.up);
    }

    void HandleJumpInput()
    {
        if (Input.GetButtonDown("Jump") && IsGrounded())
        {
            _rb.AddForce(Vector3.up * _jumpForce);
        }
    }

    void HandleFireInput()
    {
        // An empty slot leaves _activeWeapon null, and an empty hand has nothing to attack with.
        if (_isAnimationLocked || _activeWeapon == null)
        {
            return;
        }
        if (Input.GetButtonDown("Fire1"))
        {
            if (_activeWeapon.isMelee)
            {
                _animator.SetTrigger("Melee");
                // Input is locked for about 0.71 seconds to match the melee animation, while the
                // hit lands 0.25 seconds in.
                StartCoroutine(LockAnimationRoutine(0f, 0.7083333f));
                StartCoroutine(MeleeAttackWindupAndSwing());
            } else
            {
                // RANGED WEAPON
                if ((_equippedSlotNumber == 1 ? _ammo1 : _ammo2) > 0 && GetActiveAmmoPrefab() != null)
                {
                    // A click does nothing unless the equipped slot has ammo left and an ammo
                    // prefab.
                    RangedAttack();
                }
            }
        }
    }

    IEnumerator MeleeAttackWindupAndSwing()
    {
        yield return new WaitForSeconds(0.25f);
        MeleeAttack();
    }

    void MeleeAttack()
    {
        // Viewport point (0.5, 0.5) is the screen center, so melee hits whatever is under the
        // crosshair within meleeDistance.
        Ray ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        Debug.DrawRay(ray.origin, ray.direction, Color.red, 1);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, _activeWeapon.meleeDistance))
        {
            if (hit.collider.gameObject.tag == "Enemy")
            {
                Debug.Log("Hit an enemy");
                hit.collider.gameObject.GetComponent<Enemy>().TakeDamage(_activeWeapon.meleeDamage);
                // Knockback sets the enemy's velocity to 20 along the player's facing, and the
                // enemy's next Update overwrites its horizontal part.
                hit.collider.gameObject.GetComponent<Rigidbody>().velocity = transform.forward * 20;
            }
        }
        // The whoosh plays on a hit and on a miss alike.
        AudioSource.PlayClipAtPoint(_whooshClip, transform.position, 0.5f);
    }

    void RangedAttack()
    {
        // A ranged weapon may supply its own spawn point; otherwise the hand is used.
        GameObject spawnPosition = _projectileSpawnPoint != null ? _projectileSpawnPoint : _handAttachPoint;
        GameObject projectileInstance = Instantiate(GetActiveAmmoPrefab(), spawnPosition.transform.position, Quaternion.identity);
        Rigidbody projectileRb = projectileInstance.GetComponent<Rigidbody>();
        Ray ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit hit;
        Vector3 targetPoint;
        // Aiming at what the center ray hits, or at a point 50 units along it, makes the throw
        // converge on the crosshair even though it starts from the hand, not the camera.
        if (Physics.Raycast(ray, out hit))
        {
            targetPoint = hit.point;
        } else
        {
            targetPoint = ray.GetPoint(50);
        }
        Vector3 directionWithoutSpread = (targetPoint - spawnPosition.transform.position).normalized;
        projectileRb.AddForce(directionWithoutSpread * _slingshotForce);
        // Matching the camera rotation gives the projectile a forward axis along the view, which
        // Projectile uses as its knockback direction.
        projectileInstance.transform.rotation = _cameraObject.transform.rotation;
        // Each throw uses up one of the equipped slot's ammo.
        if (_equippedSlotNumber == 1)
        {
            _ammo1--;
        } else
        {
            _ammo2--;
        }
        AudioSource.PlayClipAtPoint(_whooshClip, transform.position, 0.5f);
    }

    void HandleChangeWeaponInput()
    {
        if (_isAnimationLocked)
        {
            return;
        }
        // Asking for the slot already held is ignored, and Change1 wins if both buttons are
        // pressed in the same frame.
        if (Input.GetButtonDown("Change1") && _equippedSlotNumber != 1)
        {
            StartCoroutine(ChangeWeaponAnimationRoutine(1));
        } else if (Input.GetButtonDown("Change2") && _equippedSlotNumber != 2)
        {
            StartCoroutine(ChangeWeaponAnimationRoutine(2));
        }
    }

    /**
     * Activates the change weapon animation, waits a bit, and change the weapon
     */
    IEnumerator ChangeWeaponAnimationRoutine(int slot)
    {
        _animator.SetTrigger("Reload");
        // The lock lasts 1 second, and the swap happens at the halfway mark of the animation.
        StartCoroutine(LockAnimationRoutine(0f, 1f));
        // delay equip the weapon
        yield return new WaitForSeconds(0.5f);
        EquipWeapon(slot);
    }

    /**
     * Locks input for [duration] after waiting [delay]
     */
    IEnumerator LockAnimationRoutine(float delay, float duration)
    {
        yield return new WaitForSeconds(delay);
        _isAnimationLocked = true;
        yield return new WaitForSeconds(duration);
        _isAnimationLocked = false;
    }

    void EquipWeapon(int slot)
    {
        if (_weaponInstance != null)
        {
            Destroy(_weaponInstance);
        }
        _equippedSlotNumber = slot;
        GameObject prefab = null;
        if (slot == 1)
        {
            prefab = _slot1Prefab;
        } else if (slot == 2)
        {
            prefab = _slot2Prefab;
        }
        // Any slot without a prefab, including numbers other than 1 and 2, logs an error and
        // leaves the hand empty, since the old model was already destroyed above.
        if (prefab == null)
        {
            Debug.LogError("No prefab for slot " + slot);
            _activeWeapon = null;
            return;
        }
        _weaponInstance = Instantiate(prefab, _handAttachPoint.transform);
        _activeWeapon = _weaponInstance.GetComponent<Weapon>();
        if (!_activeWeapon.isMelee)
        {
            // This spawn point may be null, in which case RangedAttack fires from the hand.
            _projectileSpawnPoint = _weaponInstance.GetComponent<Weapon>().GetProjectileSpawnPoint();
        } else
        {
            _projectileSpawnPoint = null;
        }
    }

    /// <summary>
    /// Called with the current slot, so a picked-up weapon replaces the held one and is equipped
    /// through the normal change animation, which skips the same-slot check in
    /// HandleChangeWeaponInput.
    /// </summary>
    void SwapWeaponPrefabAndEquip(int slot, GameObject prefab)
    {
        if (slot == 1)
        {
            _slot1Prefab = prefab;
        } else
        {
            _slot2Prefab = prefab;
        }
        StartCoroutine(ChangeWeaponAnimationRoutine(slot));
    }

    bool IsGrounded()
    {
        // Same ground probe as Enemy: a 0.18-radius capsule reaching 0.1 below the collider,
        // tested against Terrain only.
        return Physics.CheckCapsule(_collider.bounds.center, new Vector3(_collider.bounds.center.x, _collider.bounds.min.y - 0.1f, _collider.bounds.center.z), 0.18f, LayerMask.GetMask("Terrain"));
    }

    GameObject GetActiveAmmoPrefab()
    {
        if (_equippedSlotNumber == 1)
        {
            return _ammo1Prefab;
        }
        return _ammo2Prefab;
    }

    /// <summary>
    /// Ammo pickups replace rather than add: the equipped slot gets the new prefab, and its count
    /// is set to ammo, which is 100 when called from OnTriggerEnter.
    /// </summary>
    void SetAmmoType(GameObject prefab, int ammo)
    {
        if (_equippedSlotNumber == 1)
        {
            _ammo1Prefab = prefab;
            _ammo1 = ammo;
        } else
        {
            _ammo2Prefab = prefab;
            _ammo2 = ammo;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // OnTriggerEnter fires when either collider is a trigger, and _dead ensures GameOver is
        // reached only once.
        if (other.tag == "Enemy" && !_dead)
        {
            Die();
        } else if (other.tag == "Pickup")
        {
            Pickup pickup = other.gameObject.GetComponent<Pickup>();
            if (pickup.pickupType == PickupType.Weapon)
            {
                SwapWeaponPrefabAndEquip(_equippedSlotNumber, pickup.pickupPrefab);
                Destroy(pickup.gameObject);
            } else
            {
                SetAmmoType(pickup.pickupPrefab, 100);
                Destroy(pickup.gameObject);
            }
        }
    }

    void Die()
    {
        Debug.Log("dead");
        _dead = true;
        // Tips the body 90 degrees about its right axis and freezes all physics; _dead stops
        // further input in Update.
        transform.localRotation = Quaternion.AngleAxis(-90, transform.right);
        _rb.constraints = RigidbodyConstraints.FreezeAll;
        _gameManager.GameOver();
    }
}
