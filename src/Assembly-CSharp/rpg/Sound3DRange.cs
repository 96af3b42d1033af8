namespace rpg {
    /// <summary>
    /// Different groups of hearing distances for sounds.
    /// </summary>
    public enum Sound3DRange {
        /// <summary>
        /// Default is 0, Near 1 and Far 2.
        /// </summary>
        Default = 0,
        Near,
        Far,
    }
}
