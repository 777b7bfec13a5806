/*
 * Exposes the player's serialized reactive score through Score.
 */
using UniRx;
using UnityEngine;

public class Player : MonoBehaviour
{
    public ReactiveProperty<int> Score { get { return score; } }

    [SerializeField]
    IntReactiveProperty score = new IntReactiveProperty();

    private void Awake()
    {
        
    }
}
