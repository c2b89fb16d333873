/*
 * Holds a serialized message id on a View; Awake does nothing.
 */
using UnityEngine;

public class LanguageSetting : View
{
    [SerializeField]
    public int messageId;

    void Awake()
    {

    }
}
