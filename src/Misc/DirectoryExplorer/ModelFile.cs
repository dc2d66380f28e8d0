namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// Model file type
    /// </summary>
    public enum ModelFile
    {
        /// <summary>
        /// Phrase model file
        /// </summary>
        Phrase = 0,

        /// <summary>
        /// Acoustic model file
        /// </summary>
        Acoustic,

        /// <summary>
        /// Normalisation blob file
        /// </summary>
        NormBlob,

        /// <summary>
        /// DSP package file
        /// </summary>
        DspPackage,

        /// <summary>
        /// PDT threshold file
        /// </summary>
        PdtThreshold,

        /// <summary>
        /// UDT threshold file
        /// </summary>
        UdtThreshold,

        /// <summary>
        /// EchoFf threshold file
        /// </summary>
        EchoFfThreshold,

        /// <summary>
        /// SV threshold file
        /// </summary>
        SvThreshold,
        /// <summary>
        /// Second stage (detection verification) model file
        /// </summary>
        Hsc,
    }
}
