// Ejemplo: hace la parte del cliente Delphi MIDAS, que crea KBpPdico por COM y lo usa como su servidor
// de aplicaciones. Argumentos: servidor puerto usuario clave registro [registro ...]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using KBpPdicoBD;

namespace Cliente
{
    /// <summary>
    /// Console client that runs a KBpPdico through one fixed series of calls and prints each answer
    /// through Mostrar. It returns exit code 0 when all the calls finish and 1 when the login is
    /// rejected or a call raises a COMException.
    /// </summary>
    public class Programa
    {
        private const string Proveedor = "Clientes";

        /// <summary>
        /// Arguments by position: 0 is the server, 1 the port, 2 the user, 3 the password, and 4
        /// onward the records. At least one record is needed because registros[0] is read below.
        /// With fewer arguments the IndexOutOfRangeException is not caught here, but finally still
        /// disposes the server.
        /// </summary>
        public static int Main(string[] args)
        {
            KBpPdico servidor = new KBpPdico();
            try
            {
                // parametros starts as DBNull.Value, the COM form of null. AS_Execute takes it by
                // ref, so it is reset to DBNull afterwards before the second AS_GetRecords.
                object datos, propietario = null, parametros = DBNull.Value, salida;
                string error;
                int errores, enviados;
                object[] registros = args.Skip(4).ToArray<object>();

                servidor.Set_Appserver(args[0], args[1]);
                // A return of 1 means the login was rejected, and error holds the server's text.
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return 1;
                }
                Mostrar("ProgramLogin", datos);

                // Records become one UTF-8 delta joined by newlines; for example, "1;Ana" and
                // "2;Luis" give the bytes of "1;Ana\n2;Luis".
                byte[] delta = Encoding.UTF8.GetBytes(string.Join("\n", registros));
                // The apply comes first so that the provider holds records for every read that
                // follows.
                Mostrar("AS_ApplyUpdates", servidor.AS_ApplyUpdates(Proveedor, delta, 0, out errores, ref propietario));
                Mostrar("AS_GetRecords", servidor.AS_GetRecords(Proveedor, 0, out enviados, 0, null, ref parametros, ref propietario));
                Mostrar("AS_GetProviderNames", servidor.AS_GetProviderNames());
                Mostrar("AS_GetParams", servidor.AS_GetParams(Proveedor, ref propietario));
                // Row numbers start at 1, so this asks for the first record.
                Mostrar("AS_RowRequest", servidor.AS_RowRequest(Proveedor, 1, 0, ref propietario));
                Mostrar("AS_DataRequest", servidor.AS_DataRequest(Proveedor, new object[] { registros[0] }));
                parametros = null;
                // registros[0] serves as the command text, and the next AS_GetRecords prints the
                // records that are left after it.
                servidor.AS_Execute(Proveedor, (string)registros[0], ref parametros, ref propietario);
                parametros = DBNull.Value;
                Mostrar("AS_Execute, luego AS_GetRecords", servidor.AS_GetRecords(Proveedor, 0, out enviados, 0, null, ref parametros, ref propietario));

                // Generic's return value goes into the label and its out array is printed as the
                // data.
                Mostrar("Generic " + servidor.Generic(registros, out salida), salida);
                Mostrar("BuscarFechaServidor", servidor.BuscarFechaServidor());
                servidor.AsignaEmpresa(new object[] { "EMPRESA01" });
                servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/u " + args[2], "A", args[2], out salida);
                Mostrar("AsignaEmpresa, luego BuscarPathProgramaArreglo", salida);
                servidor.ActualizarSalidas("NOMINA");
                Mostrar("ActualizarSalidas", "NOMINA");
                Mostrar("GenerarRMT", servidor.GenerarRMT(registros));
                Mostrar("EjecutarSQL " + servidor.EjecutarSQL(new object[] { "SELECT * FROM " + Proveedor }, out salida, out error), salida);

                // The job's total is the record count, and salida receives the job id that
                // Progreso expects.
                servidor.Procesar(new object[] { "Carga", registros.Length }, out salida, out error);
                Mostrar("Procesar", salida);
                object[] progreso;
                // The loop polls until the done count [0] reaches the total [1]. Against the test
                // server each call advances one step, so three records print [1, 3], [2, 3] and
                // [3, 3].
                do
                {
                    servidor.Progreso(salida, out datos, out error);
                    progreso = (object[])datos;
                    Mostrar("Progreso", progreso);
                } while (!progreso[0].Equals(progreso[1]));
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }
            finally
            {
                // Runs on every exit, including the early return after a rejected login, so the
                // channel is always closed.
                servidor.Dispose();
            }
        }

        /// <summary>
        /// Byte arrays print as UTF-8 text with each newline shown as " | ", object arrays as a
        /// bracketed comma list, and DBNull as "Null". Everything else prints through ToString; for
        /// example, the bytes of "1;Ana\n2;Luis" print "1;Ana | 2;Luis".
        /// </summary>
        private static void Mostrar(string pStOperacion, object pDato)
        {
            if (pDato is byte[])
                pDato = Encoding.UTF8.GetString((byte[])pDato).Replace("\n", " | ");
            else if (pDato is object[])
                pDato = "[" + string.Join(", ", (object[])pDato) + "]";
            else if (pDato is DBNull)
                pDato = "Null";
            Console.WriteLine(pStOperacion + ": " + pDato);
        }
    }
}
