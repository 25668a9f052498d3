/*
 * Turns calls of its four direction methods into static events. Listeners subscribe to the class
 * rather than an instance, and a call with no listener does nothing.
 */
using System;
using UnityEngine;

public class ButtonSet : MonoBehaviour
{
    public static event Action OnUp;
    public static event Action OnDown;
    public static event Action OnLeft;
    public static event Action OnRight;

    public void Up()
    {
        OnUp?.Invoke();
    }

    public void Down()
    {
        OnDown?.Invoke();
    }

    public void Left()
    {
        OnLeft?.Invoke();
    }

    public void Right()
    {
        OnRight?.Invoke();
    }
}
