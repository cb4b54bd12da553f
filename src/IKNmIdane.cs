/*
 * Declares the COM-visible contract, under a fixed interface GUID, through which COM clients set
 * the service address, log in and call the remote operations that KNmIdane forwards over its
 * channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIdaneBD
{
    [ComVisible(true)]
    [Guid("873BBCE0-AAC9-426D-A8A7-45C5D5CB08D6")]
    public interface IKNmIdane
    {
        void Set_Appserver(string server, string service);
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
