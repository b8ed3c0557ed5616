/*
 * Holds an inspector-assigned Sprite array for other code to read.
 */
using UnityEngine;

public class SpritesHolder : MonoBehaviour
{
    public Sprite[] Sprites;
}
