using UnityEngine;

namespace EnigmasTidyCart;

/// <summary>
/// Holds a stowed or mid-animation cart still: its body is kinematic, so neither physics nor a
/// push tips it out of its pose. The flag is read from the ZDO every physics step, so the keeper
/// follows it wherever it changed: an animation, a non-player user, another client, or a cart
/// spawned already stowed.
/// </summary>
internal class StowedKeeper : MonoBehaviour
{
    private Vagon _cart;
    private Rigidbody _body;
    private bool _holding;
    // What the body was before it was held, given back when it is released.
    private bool _wasKinematic;

    private void Awake()
    {
        _cart = GetComponent<Vagon>();
        _body = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        bool hold = CartState.IsStowed(_cart) || CartMotion.IsBusy(_cart);
        if (_body == null || hold == _holding) return;
        if (hold)
            _wasKinematic = _body.isKinematic;
        _body.isKinematic = hold || _wasKinematic;
        _holding = hold;
    }
}
