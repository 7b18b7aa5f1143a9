/*
 * Holds the run's score, shared by player, menu and display.
 */
using UnityEngine;

public class Data : MonoBehaviour
{
    public int score = 0;

    void Start()
    {

    }

    void Update()
    {

    }
}
