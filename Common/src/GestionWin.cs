using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

namespace Common
{
    public class GestionWin
        {
        /// <summary>
        /// Shared by all callers and keyed by the form's type name without namespace.
        /// </summary>
        private static Hashtable listaWin = Hashtable.Synchronized(new Hashtable());

        //constructor
        public GestionWin()
        {

        }

        /// <summary>
        /// Nos retorna el valor asociado en la lista de forms por el nombre indicado(Nos retorna el objeto)
        /// </summary>
        /// <param name="nombreForm">Nombre del form(del tipo Business.GestionForms)</param>
        public static Form Valor(string nombreForm)
        {
            if (listaWin.ContainsKey(nombreForm))
                return (Form)listaWin[nombreForm];
            return null;
        }

        /// <summary>
        /// Añadimos un form(información y referencia) al sistema GestionForms
        /// </summary>
        /// <param name="objForm">Referencia de un form instanciado</param>
        public static void Add(Form objForm)
        {
            //extraemos el nombre del form sin la parte del namespace
            string nomForm = objForm.GetType().ToString();
            string[] vectorNom = nomForm.Split('.');
            // Takes the last dotted segment, the type name: "App.FrmMain" and "A.B.FrmMain" give
            // "FrmMain".
            nomForm = vectorNom[vectorNom.Length - 1];

            //bloqueamos la tabla con Monitor de C# para que no acceda mas de un thread
            lock (listaWin.SyncRoot)
            {
                // Only the first form of each type is kept; later instances of the same type are
                // not tracked.
                if (!listaWin.ContainsKey(nomForm))
                {
                    listaWin[nomForm] = objForm;
                }
            }
        }

        /// <summary>
        /// Eliminamos un form indicado
        /// </summary>
        public static void Remove(Form objForm)
        {
            //extraemos el nombre del form sin la parte del namespace
            string nomForm = objForm.GetType().ToString();
            string[] vectorNom = nomForm.Split('.');
            nomForm = vectorNom[vectorNom.Length - 1];
            lock (listaWin.SyncRoot)
            {
                // Only the tracked instance of a type is dropped; another instance of it is not.
                if (listaWin.Contains(nomForm) && listaWin[nomForm] == objForm)
                {
                    listaWin.Remove(nomForm);
                }
            }
        }

        /// <summary>
        /// Cerramos el form indicado actuando con el método Close() de Form i eliminando el registro
        /// del array interno
        /// </summary>
        public static void Close(string nombreForm)
        {
            lock (listaWin.SyncRoot)
            {
                if (listaWin.Contains(nombreForm))
                {
                    Form objForm = (Form)listaWin[nombreForm];
                    objForm.Close();
                    // Removes by type name; a Closed handler that also removes is harmless since
                    // absence is checked.
                    Remove(objForm);

                }

            }
        }

        /// <summary>
        /// Cierra todas las ventanas controladas por GestionWin
        /// </summary>
        public static void CloseAllOpened()
        {
            Form objForm;

            // Keys are copied first because closing a form may remove it from the table during the
            // loop.
            System.Collections.ArrayList keyArray = new System.Collections.ArrayList(listaWin.Keys);
            foreach (string key in keyArray)
            {
                objForm = (Form)listaWin[key];
                // Hidden forms stay open and tracked.
                if (objForm.Visible)
                    objForm.Close();

            }

        }

        /// <summary>
        /// Cerramos todos los formularios abiertos excepto los del vector de strings indicado
        /// </summary>
        /// <param name="lisForms">Vector de strings con los nombres de los forms</param>
        public static void CloseAllExcept(string[] lisForms)
        {
            int i;
            bool cierraForm = true;
            Form objForm;
            System.Collections.ArrayList keyArray = new System.Collections.ArrayList(listaWin.Keys);
            foreach (string key in keyArray)
            {
                for (i = 0; i < lisForms.Length; i++)
                {
                    if (key == lisForms[i])
                    {
                        cierraForm = false;

                    }
                }
                if (cierraForm)
                {
                    // Rechecked because an earlier close may already have removed this entry.
                    if (listaWin.Contains(key))
                    {

                        objForm = (Form)listaWin[key];
                        objForm.Close();
                    }

                }
                cierraForm = true;
            }
        }

        /// <summary> 
        /// Oculta un formulario dependiente de la tabla de forms segun el nombre del namespace indicado
        /// </summary> 
        public static void Ocultar(string nombreForm)
        {
            // Throws if the name is not tracked. An owned form hides or shows its owner instead of
            // itself.
            Form objForm = (Form)listaWin[nombreForm];
            if (objForm.Owner != null)
            {
                objForm.Owner.Hide();
            }
            else
            {
                objForm.Hide();
            }
        }

        /// <summary> 
        /// Muestra un formulario de la tabla de forms segun el nombre del namespace indicado
        /// </summary> 
        public static void Mostrar(string nombreForm)
        {
            Form objForm = (Form)listaWin[nombreForm];
            if (objForm.Owner != null)
            {
                objForm.Owner.Show();
            }
            else
            {
                objForm.Show();
            }
        }

        /// <summary>
        /// Oculta todos los formularios de la tabla de forms
        /// </summary>
        public static void OcultarTodo()
        {
            foreach (string key in new ArrayList(listaWin.Keys))
                Ocultar(key);
        }

        /// <summary>
        /// Muestra todos los formularios de la tabla de forms
        /// </summary>
        public static void MostrarTodo()
        {
            foreach (string key in new ArrayList(listaWin.Keys))
                Mostrar(key);
        }

        }
}
