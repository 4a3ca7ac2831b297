/*
 * COM-visible contract that COM clients use to reach the application server. It declares
 * connection setup, login and the server operations, with arguments typed as object so that
 * variant arrays can be passed in and out.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KGnNitusBD
{
    [ComVisible(true)]
    [Guid("BF67889A-5167-4296-A72E-5BF2324024FD")]
    public interface IKGnNitus
    {


        void Set_Appserver(string host, string port);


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
