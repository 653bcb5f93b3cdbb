/*
 * Declares the COM-visible contract through which COM clients reach the application server. Inputs
 * and outputs are untyped objects, usually arrays, and most members return an integer status with
 * error text in an out string.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpPdicoBD
{
    [ComVisible(true)]
    [Guid("0D8791DF-5D6F-40B6-A0AB-F9D06746DA2B")]
    public interface IKBpPdico
    {
        /// <summary>
        /// Call this before any other member. It records the server and port, and it builds the
        /// channel every other call goes through.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
