using System;
using Microsoft.Win32;

namespace jalleVo
{
    public class RegNoti
    {
        private string RegRoot = "QuaverexNotify";


        public RegNoti()
        {
            if (!this.NotifyExiste()) this.NotifyCrear();
        }

        #region GESTION REGISTRO
        public bool NotifyExiste()
        {
            // Comprobar si la variable de registro existe

            RegistryKey k = Registry.LocalMachine;
            RegistryKey softw = k.OpenSubKey("SoftWare");
            RegistryKey Notif = null;
            Notif = softw.OpenSubKey(RegRoot);

            if (Notif == null)
                return false;
            else
                return true;

        }

        public void NotifyCrear()
        {
            // Crear la variable de registro

            try
            {
                RegistryKey k = Registry.LocalMachine;
                RegistryKey SOFW = k.OpenSubKey("Software", true);
                RegistryKey nuevoNotif = SOFW.CreateSubKey(RegRoot);

                nuevoNotif.SetValue("Contador", 1000);

                nuevoNotif.Close();
                SOFW.Close();

            }
            catch { }

        }

        public void CrearNotificacion(string ID, string Fecha, string URL)
        {
            //CrearNotificacion
            try
            {
                string Contador;
                int intContador;

                RegistryKey r = Registry.LocalMachine;
                RegistryKey SOFW = r.OpenSubKey("Software", true);
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot, true);
                Contador = Notif.GetValue("Contador").ToString();
                intContador = Convert.ToInt32(Contador);
                Notif.SetValue("Contador", intContador + 1);
                Notif.CreateSubKey(intContador.ToString());
                RegistryKey Not = Notif.OpenSubKey(intContador.ToString(), true);
                Not.SetValue("ID", ID);
                Not.SetValue("Fecha", Fecha);
                Not.SetValue("URL", URL);
                Not.SetValue("Mostrada", "N");

                Not.Close();
                Notif.Close();
                SOFW.Close();
            }
            catch { }
        }

        public int ValContador()
        {
            string Contador = "";
            int intContador = -1;

            try
            {
                RegistryKey r = Registry.LocalMachine;
                RegistryKey SOFW = r.OpenSubKey("Software", true);
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot, true);

                Contador = Notif.GetValue("Contador").ToString();
                intContador = Convert.ToInt32(Contador);

                Notif.Close();
                SOFW.Close();

                return intContador;
            }
            catch { return intContador; }
        }

        public void PonerMostrada(string IDNotificacion)
        {
            string[] carpetas;
            RegistryKey CSF;

            try
            {
                RegistryKey softw = Registry.LocalMachine;
                RegistryKey SOFW = softw.OpenSubKey("Software", true);
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot, true);
                carpetas = Notif.GetSubKeyNames();

                for (int n = 0; n < carpetas.Length; n++)
                {
                    CSF = Notif.OpenSubKey(carpetas[n], true);

                    if ((string)CSF.GetValue("ID") == IDNotificacion)
                    {
                        CSF.SetValue("Mostrada", "S");
                        CSF.Close();
                        // Me salgo
                        break;
                    }
                }

                Notif.Close();
                SOFW.Close();
            }
            catch
            { }
        }

        public bool ExisteNotificacion(string ID)
        {
            string[] carpetas;
            RegistryKey CSF;

            try
            {
                RegistryKey softw = Registry.LocalMachine;
                RegistryKey SOFW = softw.OpenSubKey("Software");
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot);


                carpetas = Notif.GetSubKeyNames();

                for (int n = 0; n < carpetas.Length; n++)
                {
                    CSF = Notif.OpenSubKey(carpetas[n]);

                    if ((string)CSF.GetValue("ID") == ID)
                    {
                        CSF.Close();
                        Notif.Close();
                        SOFW.Close();
                        return true;
                    }
                    CSF.Close();
                }

                Notif.Close();
                SOFW.Close();

                return false;
            }
            catch { return false; }

        }

        public bool Mostrada(string ID)
        {
            string[] carpetas;
            RegistryKey CSF;

            try
            {
                RegistryKey softw = Registry.LocalMachine;
                RegistryKey SOFW = softw.OpenSubKey("Software");
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot);

                carpetas = Notif.GetSubKeyNames();

                for (int n = 0; n < carpetas.Length; n++)
                {
                    CSF = Notif.OpenSubKey(carpetas[n]);

                    if ((string)CSF.GetValue("ID") == ID)
                    {
                        if ((string)CSF.GetValue("Mostrada") == "S")
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch { return false; }
        }

        public string[] ListaCarpetas()
        {
            string[] carpetas = null;
            try
            {
                RegistryKey softw = Registry.LocalMachine;
                RegistryKey SOFW = softw.OpenSubKey("Software", true);
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot, true);

                carpetas = Notif.GetSubKeyNames();

                if (carpetas.Length == 0) carpetas = null;
            }
            catch { }

            return carpetas;
        }

        public void Limpiar()
        {
            try
            {
                RegistryKey softw = Registry.LocalMachine;
                RegistryKey SOFW = softw.OpenSubKey("Software", true);
                RegistryKey Notif = SOFW.OpenSubKey(RegRoot, true);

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

        public string[] DatosNotificacion(string Carpeta)
        {
            string[] res ={ "", "", "" };
            // ID, Fecha, URL

            RegistryKey softw, SOFW, Notificacion;
            try
            {
                softw = Registry.LocalMachine;
                SOFW = softw.OpenSubKey("Software", true);
                Notificacion = SOFW.OpenSubKey(RegRoot, true);
                Notificacion = Notificacion.OpenSubKey(Carpeta);

                res[0] = (string)Notificacion.GetValue("ID");
                res[1] = (string)Notificacion.GetValue("Fecha");
                res[2] = (string)Notificacion.GetValue("URL");
            }
            catch
            { }

            return (res);
        }

        public void LimpiarAntiguas()
        {
            DateTime hoy = DateTime.Now;
            RegistryKey CSF = null;

            RegistryKey softw = Registry.LocalMachine;
            RegistryKey SOFW = softw.OpenSubKey("Software", true);
            RegistryKey Notif = SOFW.OpenSubKey(RegRoot, true);

            string[] carpetas = Notif.GetSubKeyNames();

            if (carpetas.Length > 0)
            {
                for (int n = 0; n < carpetas.Length; n++)
                {
                    CSF = Notif.OpenSubKey(carpetas[n], true);
                    string fechaStr = (string)CSF.GetValue("Fecha");

                    // Formato de la fecha 27-03-2005
                    string[] fecha = fechaStr.Split('-');
                    DateTime fechaDateTime = new DateTime(Convert.ToInt32(fecha[2]), Convert.ToInt32(fecha[1]), Convert.ToInt32(fecha[0]));

                    if (fechaDateTime < hoy.Date)
                    {
                        Notif.DeleteSubKey(carpetas[n]);
                    }

                }
            }
            if (CSF != null) CSF.Close();
            Notif.Close();
            SOFW.Close();
        }

        #endregion GESTION REGISTRO
    }
}
