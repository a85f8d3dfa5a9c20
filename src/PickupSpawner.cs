/*
 * Keeps at most one pickup at this point. Once a second, while none is present, it spawns one with
 * probability _chancePerSecond, choosing uniformly among all weapon and ammo prefabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupSpawner : MonoBehaviour
{
    [SerializeField]
    private float _chancePerSecond = 0.05f;
    [SerializeField]
    private bool _guaranteeOnInit;
    [SerializeField]
    private GameObject[] _weaponPickups;
    [SerializeField]
    private GameObject[] _ammoPickups;
    [SerializeField]
    private GameObject _pickupPrefab;

    private GameObject _activePickup;

    // Start is called before the first frame update
    void Start()
    {
        if (_guaranteeOnInit)
        {
            Spawn();
        }
        StartCoroutine(SpawnRoutine());
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator SpawnRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            // Player destroys a collected pickup, and Unity's null check then reports it gone,
            // which reopens the spot.
            if (_activePickup == null)
            {
                // At the default 0.05 this averages one spawn per 20 seconds of vacancy.
                if (Random.Range(0f, 1f) < _chancePerSecond)
                {
                    Spawn();
                }
            }
        }
    }

    void Spawn()
    {
        _activePickup = Instantiate(_pickupPrefab, transform);
        Pickup pickupScript = _activePickup.GetComponent<Pickup>();
        int totalCount = _weaponPickups.Length + _ammoPickups.Length;
        // One index spans both arrays: with 2 weapons and 3 ammo prefabs, a roll of 3 becomes ammo
        // index 1.
        int randomChoice = Random.Range(0, totalCount);
        if (randomChoice >= _weaponPickups.Length) {
            randomChoice -= _weaponPickups.Length;
            pickupScript.pickupType = PickupType.Ammo;
            pickupScript.pickupPrefab = _ammoPickups[randomChoice];
        } else
        {
            pickupScript.pickupType = PickupType.Weapon;
            pickupScript.pickupPrefab = _weaponPickups[randomChoice];
        }
    }
}
