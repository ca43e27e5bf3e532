// Stand-in for the MIDAS type library's interop (Midas.IAppServer), which no registry serves:
// the seven members that KNmIcimf implements, as it implements them, and nothing else.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData);
        Object AS_DataRequest(String ProviderName, Object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(String ProviderName, ref object OwnerData);
        Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData);
    }
}
