/*
 * Instantiates an enemy every _interval seconds at this object's pose, hands it the player, and
 * doubles its speed once GameManager has switched this spawner over.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [SerializeField]
    private Enemy _enemyToSpawn;
    [SerializeField]
    private Player _player;
    [SerializeField]
    private float _interval = 10f;
    [SerializeField]
    private float _offset;
    private float timeSinceLastSpawn;
    private bool _doubleSpeed;

    // Start is called before the first frame update
    void Start()
    {        
        // A positive _offset delays only the first spawn: _interval 10 and _offset 3 give spawns
        // at 13, 23, 33 seconds.
        timeSinceLastSpawn -= _offset;
    }

    // Update is called once per frame
    void Update()
    {
        timeSinceLastSpawn += Time.deltaTime;
        if (timeSinceLastSpawn > _interval)
        {
            timeSinceLastSpawn -= _interval;
            SpawnEnemy();
        }
    }

    void SpawnEnemy()
    {
        Enemy enemy = Instantiate(_enemyToSpawn, transform.position, transform.rotation);
        if (_doubleSpeed)
        {
            enemy.DoubleSpeed();
        }
        enemy.player = _player;
    }

    public void SetDoubleZombieSpeed()
    {
        _doubleSpeed = true;
    }
}
