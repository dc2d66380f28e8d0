using System;

namespace MiteRia.Aca2
{
    /// <summary>
    /// Fixed identifiers of ACA2 scene and event detection.
    /// </summary>
    public static class Aca2Constants
    {
        /// <summary>
        /// The ACA detector of the detector feature (its key under SwDetectors and Detectors).
        /// </summary>
        public static Guid AcaModuleGuid { get; } = new Guid("8c2f6a40-3b1d-4e57-9a0c-6d4b2e1f7a02");

        /// <summary>
        /// The application id under which the ACA2 feature is a client of the detector feature.
        /// </summary>
        public static Guid AppID { get; } = new Guid("3e9d1b72-5c08-4a6f-b2e4-91f07c3d5a13");

        /// <summary>
        /// The scene reported when none of the known scenes fits; every client receives it.
        /// </summary>
        public static Guid SceneOtherID { get; } = new Guid("0f1e2d3c-4b5a-4968-8776-a5b4c3d2e1f0");
    }
}
