namespace MiteRia.DataTypes.RpcTypes
{
    /// <summary>
    /// The COM result codes the class factory returns or throws.
    /// </summary>
    public enum EHRESULT : int
    {
        S_OK = 0,
        E_NOINTERFACE = unchecked((int)0x80004002),
        CLASS_E_NOAGGREGATION = unchecked((int)0x80040110)
    }
}
