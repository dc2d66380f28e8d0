namespace MiteRia.DataTypes
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// COM HRESULT values represent severity codes, facility codes, and error codes. 
    /// </summary>
    public enum HresultStatusCodes : uint
    {
        /// <summary>
        /// Unspecified failure
        /// </summary>
        E_FAIL = 0x80004005,

        /// <summary>
        /// Detection already armed
        /// </summary>        
        ALREADY_ARMED = 0x800704DF,

        /// <summary>
        /// Detection already disarmed
        /// </summary>
        ALREADY_DISARMED = 0x8007056B
    }
}
