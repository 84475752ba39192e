/*
 * Holds the application entry point and shared database helpers for the Webcafe.mdb file in the
 * startup folder. Main runs frmMain. OpenThisDatabase builds the connection string from DBPass and
 * test-opens it. FireCommand reuses that string for each statement, so OpenThisDatabase must
 * succeed first. Both helpers report errors in a message box.
 */
using System;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace AutoUpdate
{
    #region Program
    static class Program
    {
        /// <summary>
        /// Set only by OpenThisDatabase. Until then FireCommand opens a connection with no
        /// connection string.
        /// </summary>
        static string strConnString;
        public static string DBPass;
        public static OleDbConnection DBcon;

        /// <summary>
        /// The main entry point for the application...
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }

        public static bool OpenThisDatabase()
        {
            try
            {
                // DBPass must be assigned before this call, since it is concatenated in as it
                // stands.
                strConnString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + Application.StartupPath + @"\Webcafe.mdb;" + "Jet OLEDB:Database Password=" + DBPass + ";" + "Persist Security Info=False";

                DBcon = new OleDbConnection();
                DBcon.ConnectionString = strConnString;
                // Opening and at once closing only proves the file and password work. DBcon is
                // left closed.
                DBcon.Open();
                DBcon.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        public static int FireCommand(string sCmdString)
        {
            // An empty array adds no parameters.
            return FireCommand(sCmdString, new OleDbParameter[0]);
        }

        public static int FireCommand(string sCmdString, params OleDbParameter[] parameters)
        {
            OleDbCommand command = new OleDbCommand();
            OleDbConnection workerCon = null;
            int count = 0;
            
            try
            {
                workerCon = new OleDbConnection();
                workerCon.ConnectionString = strConnString;
                workerCon.Open();

                command.Connection = workerCon;
                command.CommandText = sCmdString;
                if (parameters != null)
                    command.Parameters.AddRange(parameters);
                count = command.ExecuteNonQuery();
                workerCon.Close();
                return count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // -1 marks failure apart from a successful statement that affected 0 rows.
                return -1;
            }
            finally
            {
                // This also closes the connection when ExecuteNonQuery throws after Open
                // succeeded.
                if (workerCon != null)
                    workerCon.Close();
                command = null;
                workerCon = null;
            }
        }



    }
    #endregion
}
