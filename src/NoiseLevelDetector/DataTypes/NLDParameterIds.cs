namespace MiteRia.NoiseLevelDetector.DataTypes
{
    /// <summary>
    /// Noise level  detector parameter enum. 
    /// </summary>
    public enum NLDParameterIds : uint
    {
        /// <summary>
        /// The parameter id that carries the configuration blob for the module.
        /// </summary>
        ParameterNLDConfigure = 2
    }
}
