/*
 * Holds the per-weapon settings Player reads when equipping and attacking: melee reach, melee
 * damage and projectile spawn point.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
    [SerializeField]
    private GameObject _projectileSpawnPoint;
    public bool isMelee;
    public float meleeDistance;
    public float meleeDamage;

    public GameObject GetProjectileSpawnPoint()
    {
        return _projectileSpawnPoint;
    }
}
