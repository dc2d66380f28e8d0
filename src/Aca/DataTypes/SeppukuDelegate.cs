/*
 * Delegate type taking a request and returning bool; IAcaRequestManager.SeppukuMethod matches it.
 */
using MiteRia.Aca.AcaRequest;

namespace MiteRia.Aca.DataTypes
{
    public delegate bool SeppukuDelegate(IAcaRequest _request);
}
