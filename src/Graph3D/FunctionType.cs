namespace Graph3D
{
    /// <summary>
    /// The kinds of graph that a stored item names.
    /// </summary>
    public enum FunctionType
    {
        FuncFX,
        FuncFXY,
        Polar,
        Sphere,
        FuncUV,
        Param2D,
        Vector2D,
        Vector3D,
        Implicit3D
    }
}
