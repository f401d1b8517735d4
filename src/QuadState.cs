namespace hollow
{
    /// <summary>
    /// Cell states of the quadtree; RunCollision and Rocket treat states from Solid up as ground.
    /// </summary>
    public static class QuadState
    {
        public const byte Solid = 2;
    }
}
