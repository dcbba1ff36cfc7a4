/*
 * Keeps the notification store in the registry under LocalMachine\Software\RegRoot, with one
 * numbered subkey per notification holding ID, Fecha, URL and a Mostrada flag of N or S. Subkey
 * names come from the Contador value, which starts at 1000 and grows by one per entry. No key is
 * cached: every method opens the path again from LocalMachine. Most methods swallow exceptions and
 * return a default such as false, null, -1 or empty strings. Notificaciones creates entries
 * through ExisteNotificacion and CrearNotificacion, checks them with Mostrada and prunes them with
 * Limpiar.
 */
using System;
using Microsoft.Win32;

namespace jalleVo
{
    public class RegNoti
    {
        private string RegRoot = "QuaverexNotify";


        /// <summary>
        /// Creates the root key when it is missing. NotifyExiste has no try block, so a failure
        /// while opening Software throws out of the constructor.
        /// </summary>
        public RegNoti()
        {
            if (!this.NotifyExiste()) this.NotifyCrear();
        }

        #region GESTION REGISTRO
        public bool NotifyExiste()
        {
            // Comprobar si la variable de registro existe

            RegistryKey maquina = Registry.LocalMachine;
            // Registry key names are case-insensitive, so this opens the same key as the Software
            // used elsewhere.
            RegistryKey software = maquina.OpenSubKey("SoftWare");
            RegistryKey Notif = software.OpenSubKey(RegRoot);

            if (Notif == null)
                return false;
            else
                return true;

        }

        /// <summary>
        /// CreateSubKey opens the key if it already exists, and Contador is set to 1000 either way;
        /// the constructor calls this only when the root is absent.
        /// </summary>
        public void NotifyCrear()
        {
            // Crear la variable de registro

            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software", true);
                RegistryKey nuevoNotif = software.CreateSubKey(RegRoot);

                // The first entry will be stored under subkey 1000.
                nuevoNotif.SetValue("Contador", 1000);

                nuevoNotif.Close();
                software.Close();

            }
            catch { }

        }

        /// <summary>
        /// Doesn't check for duplicate IDs; callers test ExisteNotificacion first. Failures are
        /// swallowed, so the caller never learns whether the entry was written.
        /// </summary>
        public void CrearNotificacion(string ID, string Fecha, string URL)
        {
            //CrearNotificacion
            try
            {
                string Contador;
                int intContador;

                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software", true);
                RegistryKey Notif = software.OpenSubKey(RegRoot, true);
                Contador = Notif.GetValue("Contador").ToString();
                intContador = Convert.ToInt32(Contador);
                // The counter is advanced before the subkey is made: with Contador at 1003, the
                // entry goes into subkey 1003 and Contador becomes 1004.
                Notif.SetValue("Contador", intContador + 1);
                Notif.CreateSubKey(intContador.ToString());
                RegistryKey nuevaNotif = Notif.OpenSubKey(intContador.ToString(), true);
                nuevaNotif.SetValue("ID", ID);
                nuevaNotif.SetValue("Fecha", Fecha);
                nuevaNotif.SetValue("URL", URL);
                // New entries start unshown; PonerMostrada changes this to S.
                nuevaNotif.SetValue("Mostrada", "N");

                nuevaNotif.Close();
                Notif.Close();
                software.Close();
            }
            catch { }
        }

        /// <summary>
        /// Returns the next subkey number, or -1 when the value can't be read.
        /// </summary>
        public int ValContador()
        {
            string Contador = "";
            int intContador = -1;

            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software", true);
                RegistryKey Notif = software.OpenSubKey(RegRoot, true);

                Contador = Notif.GetValue("Contador").ToString();
                intContador = Convert.ToInt32(Contador);

                Notif.Close();
                software.Close();

                return intContador;
            }
            catch { return intContador; }
        }

        /// <summary>
        /// Marks only the first subkey whose ID matches; with no match, nothing changes.
        /// </summary>
        public void PonerMostrada(string IDNotificacion)
        {
            string[] carpetas;
            RegistryKey claveNotif;

            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software", true);
                RegistryKey Notif = software.OpenSubKey(RegRoot, true);
                carpetas = Notif.GetSubKeyNames();

                for (int n = 0; n < carpetas.Length; n++)
                {
                    claveNotif = Notif.OpenSubKey(carpetas[n], true);

                    if ((string)claveNotif.GetValue("ID") == IDNotificacion)
                    {
                        claveNotif.SetValue("Mostrada", "S");
                        claveNotif.Close();
                        // Me salgo
                        break;
                    }
                }

                Notif.Close();
                software.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// Scans every entry and compares the ID value as an exact string; a missing root or any
        /// read failure gives false.
        /// </summary>
        public bool ExisteNotificacion(string ID)
        {
            string[] carpetas;
            RegistryKey claveNotif;

            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software");
                RegistryKey Notif = software.OpenSubKey(RegRoot);


                carpetas = Notif.GetSubKeyNames();

                for (int n = 0; n < carpetas.Length; n++)
                {
                    claveNotif = Notif.OpenSubKey(carpetas[n]);

                    if ((string)claveNotif.GetValue("ID") == ID)
                    {
                        claveNotif.Close();
                        Notif.Close();
                        software.Close();
                        return true;
                    }
                    claveNotif.Close();
                }

                Notif.Close();
                software.Close();

                return false;
            }
            catch { return false; }

        }

        /// <summary>
        /// True only when some entry with this ID has Mostrada equal to S. The scan continues past
        /// a matching entry still set to N, so among duplicate IDs any shown one counts. Errors
        /// give false.
        /// </summary>
        public bool Mostrada(string ID)
        {
            string[] carpetas;
            RegistryKey claveNotif;

            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software");
                RegistryKey Notif = software.OpenSubKey(RegRoot);

                carpetas = Notif.GetSubKeyNames();

                for (int n = 0; n < carpetas.Length; n++)
                {
                    claveNotif = Notif.OpenSubKey(carpetas[n]);

                    if ((string)claveNotif.GetValue("ID") == ID)
                    {
                        if ((string)claveNotif.GetValue("Mostrada") == "S")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Never returns an empty array: no entries and a failed read both give null, which callers
        /// test for.
        /// </summary>
        public string[] ListaCarpetas()
        {
            string[] carpetas = null;
            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software", true);
                RegistryKey Notif = software.OpenSubKey(RegRoot, true);

                carpetas = Notif.GetSubKeyNames();

                if (carpetas.Length == 0) carpetas = null;
            }
            catch { }

            return carpetas;
        }

        /// <summary>
        /// Keeps the 20 names that sort highest and deletes the rest; with same-width counter names
        /// these are the 20 newest. For example, 23 entries named 1000 to 1022 lose 1002, 1001 and
        /// 1000. A failed delete ends the loop through the catch.
        /// </summary>
        public void Limpiar()
        {
            try
            {
                RegistryKey maquina = Registry.LocalMachine;
                RegistryKey software = maquina.OpenSubKey("Software", true);
                RegistryKey Notif = software.OpenSubKey(RegRoot, true);

                string[] carpetas = Notif.GetSubKeyNames();
                Array.Sort(carpetas);
                Array.Reverse(carpetas);

                if (carpetas.Length > 20)
                {
                    for (int n = 20; n < carpetas.Length; n++)
                    {
                        Console.WriteLine("Borrando notificacion:" + carpetas[n]);
                        Notif.DeleteSubKey(carpetas[n]);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns ID, Fecha and URL of one subkey, in that order; any value not read before a
        /// failure stays an empty string.
        /// </summary>
        public string[] DatosNotificacion(string Carpeta)
        {
            string[] res ={ "", "", "" };
            // ID, Fecha, URL

            RegistryKey maquina, software, Notificacion;
            try
            {
                maquina = Registry.LocalMachine;
                software = maquina.OpenSubKey("Software", true);
                Notificacion = software.OpenSubKey(RegRoot, true);
                Notificacion = Notificacion.OpenSubKey(Carpeta);

                res[0] = (string)Notificacion.GetValue("ID");
                res[1] = (string)Notificacion.GetValue("Fecha");
                res[2] = (string)Notificacion.GetValue("URL");
            }
            catch
            { }

            return (res);
        }

        /// <summary>
        /// Unlike the other methods, this has no try block. A missing root key, or a Fecha that
        /// doesn't split into three numbers, throws to the caller.
        /// </summary>
        public void LimpiarAntiguas()
        {
            DateTime hoy = DateTime.Now;
            RegistryKey claveNotif = null;

            RegistryKey maquina = Registry.LocalMachine;
            RegistryKey software = maquina.OpenSubKey("Software", true);
            RegistryKey Notif = software.OpenSubKey(RegRoot, true);

            string[] carpetas = Notif.GetSubKeyNames();

            if (carpetas.Length > 0)
            {
                for (int n = 0; n < carpetas.Length; n++)
                {
                    claveNotif = Notif.OpenSubKey(carpetas[n], true);
                    string fechaStr = (string)claveNotif.GetValue("Fecha");

                    // Formato de la fecha 27-03-2005
                    string[] fecha = fechaStr.Split('-');
                    // The fields are day, month and year, in the order GetDatos writes them, so
                    // 27-03-2005 gives new DateTime(2005, 3, 27).
                    DateTime fechaDateTime = new DateTime(Convert.ToInt32(fecha[2]), Convert.ToInt32(fecha[1]), Convert.ToInt32(fecha[0]));

                    // Only entries dated before today are deleted; today's entries are kept
                    // because the comparison is against midnight of the current day.
                    if (fechaDateTime < hoy.Date)
                    {
                        Notif.DeleteSubKey(carpetas[n]);
                    }

                }
            }
            if (claveNotif != null) claveNotif.Close();
            Notif.Close();
            software.Close();
        }

        #endregion GESTION REGISTRO
    }
}
