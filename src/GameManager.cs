/*
 * Counts kills reported by dying enemies, shows them on the UI, and fires two one-time escalations
 * when thresholds are passed: a flickering-then-dark lights sequence and double-speed zombies from
 * every spawner. Player calls GameOver on death, after which Space reloads the active scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    private Text _killText;
    [SerializeField]
    private Text _gameOverText;
    // Kills to start lights flickering
    [SerializeField]
    private int killsToLightsEffect;
    // Kills to start super fast zombies
    [SerializeField]
    private int killsToSpeedEffect;
    // GameObject that contains the lights
    public GameObject lightsContainer;
    // GameObject that contains the spawners
    public Transform spawnersContainer;
    // Keep track of current kills
    private int _kills;
    private bool _listeningForRestartInput;
    private bool _startedLightsEffect;
    private bool _startedSuperZombiesEffect;

    void Start()
    {
        _listeningForRestartInput = false;
        _gameOverText.gameObject.SetActive(false);
    }

    void Update()
    {
        if (_listeningForRestartInput && Input.GetKeyDown(KeyCode.Space))
        {
            int activeScene = SceneManager.GetActiveScene().buildIndex;
            SceneManager.LoadScene(activeScene);
        }
    }

    public void IncrementKillCounter()
    {
        _kills++;
        _killText.text = "kills: " + _kills;

        // The check is strictly greater: with killsToLightsEffect 10 the lights effect starts on
        // the 11th kill, and the flag keeps it from starting again.
        if (!_startedLightsEffect && _kills > killsToLightsEffect)
        {
            _startedLightsEffect = true;
            StartCoroutine(LightsEffect());
        }

        if (!_startedSuperZombiesEffect && _kills > killsToSpeedEffect)
        {
            _startedSuperZombiesEffect = true;
            SuperZombiesEffect();
        }
    }

    public IEnumerator LightsEffect()
    {
        // Ten cycles of 2 seconds lit and 0.3 seconds dark, about 23 seconds in all, after which
        // the lights stay off.
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(2f);
            lightsContainer.SetActive(false);
            yield return new WaitForSeconds(0.3f);
            lightsContainer.SetActive(true);
        }
        lightsContainer.SetActive(false);
    }

    public void SuperZombiesEffect()
    {
        // Iterating a Transform visits only its direct children, and only enemies those spawners
        // create afterwards get faster.
        foreach (Transform spawner in spawnersContainer)
        {
            EnemySpawner spawnerScript = spawner.GetComponent<EnemySpawner>();
            if (spawnerScript)
            {
                spawnerScript.SetDoubleZombieSpeed();
            }
        }
    }

    public void GameOver()
    {
        _gameOverText.gameObject.SetActive(true);
        _listeningForRestartInput = true;
    }
}
