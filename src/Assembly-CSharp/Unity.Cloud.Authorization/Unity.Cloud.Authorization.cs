namespace Unity.Cloud.Authorization {
	using System;

    /// <summary>
    /// Indicates an access level for a user.
    /// </summary>
    [Serializable]
    public enum LicenseLevel 
    {
        /// <summary>
        /// The default value.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// The personal access level.
        /// </summary>
        Personal = 10, 

        /// <summary>
        /// The plus access level.
        /// </summary>
        Plus = 20,

        /// <summary>
        /// The pro access level.
        /// </summary>
        Pro = 30
    }

}
