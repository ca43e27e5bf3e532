/*
 * Declares the COM-visible interface, under a fixed GUID, that KNmIcimf implements. Its object
 * parameters take COM variants, which the implementation checks for DBNull or casts to object[]
 * before passing them to the WCF contract.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIcimfBD
{
    [ComVisible(true)]
    [Guid("AE68DA4B-C7F2-41A6-9287-1E88B8C01AE6")]
    public interface IKNmIcimf
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
