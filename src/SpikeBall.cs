/*
 * Holds a reference to a ball object and has no behaviour of its own.
 */
using UnityEngine;

public class SpikeBall : MonoBehaviour {

    public GameObject ball;

    void Awake()
    {

    }
}
