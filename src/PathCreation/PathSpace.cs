namespace PathCreation {
    /// <summary>
    /// xy and xz restrict the path to a plane.
    /// </summary>
    public enum PathSpace {
        xyz,
        xy,
        xz
    }
}
