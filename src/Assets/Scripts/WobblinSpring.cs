/*
 * Holds references to a head object and a spring object; every method is empty.
 */
using UnityEngine;

public class WobblinSpring : MonoBehaviour
{
    public GameObject WobblinHead;
    public GameObject Spring;
    public WobblinSpring()
    {
    }

    public void Start()
    {
    }

    public void Show()
    {
    }

    public void Hide()
    {
    }
}
