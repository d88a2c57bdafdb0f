namespace EnigmasTidyCart;

/// <summary>
/// What StowCheck.Evaluate found: room to stow, no wall behind the cart, or a wall but no room.
/// </summary>
internal enum StowResult
{
    Ok,
    NoWall,
    NoRoom
}
