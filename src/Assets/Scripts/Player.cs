/*
 * Holds one player's name and score as public, serializable fields.
 */
using System;

[Serializable]
public class Player
{
    public string name;
    public int score;

    public Player(string name, int score)
    {
        this.name = name;
        this.score = score;
    }
}
