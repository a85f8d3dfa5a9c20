/*
 * Shows a spinning, bobbing display copy of the pickup's prefab. PickupSpawner fills pickupType
 * and pickupPrefab before Start runs, and Player reads them when it touches the pickup.
 */
using UnityEngine;

public enum PickupType
{
    Weapon, Ammo
}

public class Pickup : MonoBehaviour
{
    [SerializeField]
    private GameObject _attachPoint;
    [SerializeField]
    public GameObject pickupPrefab;
    [SerializeField]
    public PickupType pickupType;

    private Vector3 _initPos;

    // Start is called before the first frame update
    void Start()
    {
        _initPos = _attachPoint.transform.position;
        GameObject pickup = Instantiate(pickupPrefab, _attachPoint.transform);
        // Physics components are stripped so the display copy stays on the attach point instead of
        // falling or colliding.
        Destroy(pickup.GetComponent<Rigidbody>());
        Destroy(pickup.GetComponent<Collider>());
        if (pickupType == PickupType.Ammo)
        {
            _attachPoint.transform.localScale *= 4;
            // keepAlive stops the Projectile's despawn timer from removing the display copy.
            pickup.GetComponent<Projectile>().keepAlive = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        _attachPoint.transform.Rotate(Vector3.up, 2, Space.World);
        _attachPoint.transform.position = new Vector3(transform.position.x, _initPos.y + Mathf.Sin(Time.timeSinceLevelLoad) * 0.25f, transform.position.z);
    }
}
