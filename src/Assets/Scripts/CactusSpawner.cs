/*
 * Runs as a coroutine started elsewhere: each pass places a random prefab at x 20, ground height
 * -3.05, then waits spawnInterval seconds. The loop ends at its next check after isSpawning turns
 * false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CactusSpawner : MonoBehaviour
{
    public GameObject[] cactusPrefabs;
    public float spawnInterval = 4f;
    public bool isSpawning = true;

    void Start()
    {

    }

    public IEnumerator SpawnCactus()
    {
        while (isSpawning)
        {
            int index = Random.Range(0, cactusPrefabs.Length);
            GameObject cactus = cactusPrefabs[index];
            Vector2 spawnPosition = new Vector2(20f, -3.05f);

            // Only the prefab at index 3 gets a random height from -3 up to 1.
            if (index == 3)
            {
                float random = Random.Range(-3.0f, 1f);
                spawnPosition = new Vector2(20f, random);
            }

            Instantiate(cactus, spawnPosition, Quaternion.identity);

            yield return new WaitForSeconds(spawnInterval);
        }
    }
}
