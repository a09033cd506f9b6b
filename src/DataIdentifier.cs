namespace Snake
{
    /// <summary>
    /// Alle Datenein-/ausgabe kanälen werden hier definiert.
    /// </summary>
    public enum DataIdentifier
    {
        Null,
        Join,
        Leave,
        Ready,
        Aktion,
        Upgrade,
        AddKI,
        Vote,
        JoinAck,
        Countdown,
        Start,
        GameOver,
        Food,
        Refresh,
        Part,
        Event,
        Poll,
        Status

    };

    /// <summary>
    /// Alle Richtung die irgendwo benutzt werden.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Clockwise order, so the opposite direction is two steps away.
        /// </summary>
        North,
        East,
        South,
        West
    };

    /// <summary>
    /// Alle oneShoots als Aufzählungstypen.
    /// </summary>
    public enum Upgrade
    {
        Boost,
        Relocate,
        TransportBorders,
        Kamikaze,
        TransportBordersPlus,
        KamikazePlus,
        Ultimate
    };

}
