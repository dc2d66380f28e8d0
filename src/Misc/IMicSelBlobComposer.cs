namespace MiteRia.Misc
{
    using System.Collections.Generic;

    /// <summary>
    /// One-call wrapper around MicselBlobLib. Provides a clean way to prepare a Microphone Selector blob.
    /// </summary>
    public interface IMicSelBlobComposer
    {
        /// <summary>
        /// Gets a byte array containing the MicSel blob, generated from attenuation values.
        /// </summary>
        /// <param name="_attenuations">A list of attenuation values.</param>
        /// <returns>A byte array containing the compiled MicSelBlob.</returns>
        byte[] GetBlob(List<double> _attenuations);
    }
}
