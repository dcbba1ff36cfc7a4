/*
 * Polls a notification server every 15 minutes and raises HayNotificacion for at most one new
 * notification per poll. The constructor prunes the registry store through RegNoti and arms a
 * timer, and Iniciar starts it. Each tick stops the timer and runs GetURL on a worker thread.
 * GetURL loads the server's XML into miDataSet, passes it to DelegateDatos (GetDatos by default)
 * and always ends by calling DelegateFin (GetFin), which restarts the timer. GetDatos records
 * unseen IDs through RegNoti and raises the event on that worker thread, not on the caller's
 * thread.
 */
using System;
using System.IO;
using System.Net;
using System.Timers;
using System.Threading;
using System.Data;

namespace jalleVo
{
    public class Notificaciones : IDisposable
    {
        //Evento
        private RegNoti objRegNoti;
        /// <summary>
        /// Raised with the ID, the date text and the URL; MuestraUltima and GetDatos raise it only
        /// when a handler is attached.
        /// </summary>
        public event DelegateHayNotificacion HayNotificacion;

        //Variables
        private System.Timers.Timer crono;
        public volatile string serverURL = "http://notify.example/act-notificar.aspx";

        /// <summary>
        /// In milliseconds and read once in the constructor, so 900000 gives one poll every 15
        /// minutes. The timer stays stopped while a poll runs, so each interval is counted from the
        /// end of the previous poll.
        /// </summary>
        private int tiempoComprobar = 900000;   //Cada 15 minutos
        // Delegate Datos, se le pasan los datos para tratar
        public ThreadDelegateDatos DelegateDatos;

        public delegate void ThreadDelegateDatos(DataSet datosNot);
        // Delegate Fin, se llama cuando se ha terminado de comprobar si hay actualizaciones
        public ThreadDelegateFin DelegateFin;
        public delegate void ThreadDelegateFin();
        /// <summary>
        /// Set when construction fails; Iniciar then leaves the timer off.
        /// </summary>
        private bool hayError;
        private System.Threading.Thread thNOT;
        private DataSet miDataSet;


        #region Constructores

        public Notificaciones()
        {
            // Any exception here, including one thrown by RegNoti's constructor when the registry
            // can't be read, only sets hayError.
            try
            {
                objRegNoti = new RegNoti();
                // Keeps the 20 newest stored notifications before polling begins.
                objRegNoti.Limpiar();

                miDataSet = new DataSet();
                DelegateDatos = new ThreadDelegateDatos(GetDatos);
                DelegateFin = new ThreadDelegateFin(GetFin);
                crono = new System.Timers.Timer();
                crono.Interval = tiempoComprobar;
                crono.Elapsed += new ElapsedEventHandler(crono_Elapsed);
            }
            catch
            {
                hayError = true;
            }
        }

        #endregion Constructores

        #region Controles

        public void Iniciar()
        {
            if (hayError)
                return;
            crono.Start();
        }

        public void Dispose()
        {
            Detener();
        }

        /// <summary>
        /// Aborts a poll in progress, then stops and disposes the timer.
        /// </summary>
        public void Detener()
        {
            if (thNOT != null)
            {
                if (thNOT.IsAlive)
                {
                    thNOT.Abort();
                }
            }

            if (crono != null)
            {
                crono.Stop();
                crono.Dispose();
            }
        }

        /// <summary>
        /// Raises HayNotificacion with the stored entry whose subkey name sorts highest, whether or
        /// not it was shown before.
        /// </summary>
        public void MuestraUltima()
        {
            // Compruevo el ultimo Registro

            RegNoti objReg = new RegNoti();
            string[] carpetas = objReg.ListaCarpetas();
            string[] datosNot;

            if (carpetas != null)
            {
                // Sorts in descending string order. Subkey names come from RegNoti's counter, so
                // while they all have the same number of digits the first is the newest, as in
                // 1004 before 1003.
                Array.Sort(carpetas);
                Array.Reverse(carpetas);

                if (HayNotificacion != null)
                {
                    datosNot = objReg.DatosNotificacion(carpetas[0]);
                    Console.WriteLine("Mostrando Notificacion:" + carpetas[0]);

                    // DatosNotificacion leaves empty strings when the entry can't be read, so an
                    // unreadable entry raises nothing.
                    if (datosNot[0] != "")
                        HayNotificacion(datosNot[0], datosNot[1], datosNot[2]);
                }
            }
        }

        /// <summary>
        /// True when the store holds at least one entry; ListaCarpetas returns null both when there
        /// are none and when the read fails.
        /// </summary>
        public bool HayEnRegistro()
        {
            RegNoti objReg = new RegNoti();
            string[] carpetas = objRegNoti.ListaCarpetas();

            if (carpetas != null) return true;
            else return false;
        }
        #endregion Controles


        private void crono_Elapsed(object sender, EventArgs e)
        {
            Console.WriteLine("Comprobar notificaciones.");
            // Stopped so that no further tick starts while this poll is running; GetFin restarts
            // it.
            crono.Stop();

            if (thNOT != null)
            {
                if (thNOT.IsAlive)
                {
                    // A leftover poll thread is aborted so that only one poll runs at a time.
                    thNOT.Abort();
                }
            }
            thNOT = new Thread(new ThreadStart(GetURL));
            thNOT.Name = "Notificaciones";
            thNOT.Start();
        }

        private void GetURL()
        {
            // Funcion que abre el archivo indicado en la URL y muestra el resultado
            // por la variable miDataSet de tipo DataSet

            HttpWebResponse ResponsePID = null;

            try
            {
                // Obteniendo los datos desde el webservice

                Console.WriteLine(serverURL);

                //CREAMOS LAS PETICIONES
                HttpWebRequest RequestPID = (HttpWebRequest)WebRequest.Create(serverURL);
                ResponsePID = (HttpWebResponse)RequestPID.GetResponse();
                Console.WriteLine("Haciendo Get");
                System.IO.Stream StreamPID = ResponsePID.GetResponseStream();

                // Each poll reads the schema again, so the tables of the last one go first.
                miDataSet.Reset();
                // ReadSchema takes the table layout from a schema sent inline in the response.
                miDataSet.ReadXml(StreamPID, System.Data.XmlReadMode.ReadSchema);

                StreamPID.Close();
                ResponsePID.Close();
                if (miDataSet != null && miDataSet.Tables != null)
                    if (miDataSet.Tables.Count > 0)
                        if (miDataSet.Tables[0].Rows.Count > 0)
                            DelegateDatos(miDataSet);
            }
            catch (Exception ex)
            {
                // Network, HTTP and XML errors, and exceptions thrown by DelegateDatos, are only
                // logged; the finally block still calls DelegateFin.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if (ResponsePID != null) ResponsePID.Close();
                DelegateFin();
            }
        }

        private void GetFin()
        {
            Console.WriteLine("Fin Get de notificaciones");
            try { crono.Start(); }
            catch { }
        }

        /// <summary>
        /// Walks the rows in the order the server sent them and stores each unseen ID. It raises
        /// the event for the first row not yet marked shown and then returns, so at most one
        /// notification is raised per poll.
        /// </summary>
        private void GetDatos(System.Data.DataSet datosNot)
        {
            string ID = "";
            string Fecha = "";
            string URL = "";
            DateTime fechaAux;

            if (HayNotificacion != null)
            {
                DataTable dTable = datosNot.Tables[0];
                foreach (DataRow row in dTable.Rows)
                {
                    ID = row["ID"].ToString();
                    URL = row["URL"].ToString();
                    // A value that Convert.ToDateTime can't parse throws out to GetURL's catch,
                    // which skips the remaining rows.
                    fechaAux = Convert.ToDateTime(row["Fecha"]);

                    Fecha = "";
                    // Builds day-month-year with no zero padding, so 7 March 2005 becomes
                    // 7-3-2005; RegNoti.LimpiarAntiguas splits this same format on '-'.
                    Fecha = Fecha + fechaAux.Day.ToString() + "-";
                    Fecha = Fecha + fechaAux.Month.ToString() + "-";
                    Fecha = Fecha + fechaAux.Year.ToString();

                    // Compruebo si el ID esta en el registro

                    if (!objRegNoti.ExisteNotificacion(ID))
                    {
                        // New entries start with Mostrada set to N, and only RegNoti.PonerMostrada
                        // changes it to S. Until then, a stored entry is raised again on each
                        // later poll in which the server still sends it.
                        objRegNoti.CrearNotificacion(ID, Fecha, URL);
                    }

                    // Se muestra la de mas bajo ID que no se haya mostrado nunca

                    if (!objRegNoti.Mostrada(ID))
                    {
                        Console.WriteLine("Evento hay notificacion");
                        HayNotificacion(ID, Fecha, URL);
                        return;
                    }
                }
            }
        }
    }
}
