/*
 * Shows the player's coin or key count, chosen by type, refreshing on enable and whenever the
 * matching change event fires.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class ShopCounter : MonoBehaviour
{
    public enum Type
    {
        Coins,
        Keys
    }

    public UILabel quantity;
    public Type type;

    void OnEnable()
    {
        ValueChanged();
        if (type == Type.Coins)
        {
            State.Messenger.coinsChanged += ValueChanged;
        }
        else
        {
            State.Messenger.keysChanged += ValueChanged;
        }
    }

    /// <summary>
    /// Chooses the event by type again, so type must not change while enabled, or the handler would
    /// stay attached to the other event.
    /// </summary>
    void OnDisable()
    {
        if (type == Type.Coins)
        {
            State.Messenger.coinsChanged -= ValueChanged;
        }
        else
        {
            State.Messenger.keysChanged -= ValueChanged;
        }
    }

    public void ValueChanged()
    {
        int count = type == Type.Coins ? SingletonManager.Progress.Coins : SingletonManager.Progress.Keys;
        quantity.text = count.ToString();
    }
}
