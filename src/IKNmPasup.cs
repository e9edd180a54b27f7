/*
 * Declares the COM-visible contract: choosing the server endpoint, plus custom operations that
 * take and return loosely typed object values, which the implementing class converts to arrays
 * before calling the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPasupBD
{
    [Guid("39686EAE-3E03-4D21-AAF7-76959F38E643")]
    [ComVisible(true)]
    public interface IKNmPasup
    {
        #region "Generales"
        /// <summary>
        /// Must be called before the other members, because it opens the channel they use.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        #endregion

        #region "Custom Methods"

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }
}
