/*
 * Stores and loads serial-port settings (port name, baud rate, data bits, stop bits, read and
 * write timeouts) in a SETTING table of an Access database, reached through the Jet OLE DB
 * provider. Each method opens its own connection from the shared connection string, runs one
 * command and closes the connection in a finally block. Numeric settings are written as strings
 * and parsed back with Convert.ToInt32 on read. Any exception, including a failed parse, is shown
 * to the user in a warning message box and not rethrown, so callers cannot tell success from
 * failure.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace DB
{
	/// <summary>
	/// Database Class
	/// </summary>
	class Database
	{
		/// <summary>
		/// ADO.NET resolves |DataDirectory| to the application's data directory, so the database
		/// file is found relative to it and not to the working directory.
		/// </summary>
		string ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|SELVODOR.mdb; Jet OLEDB:Database Password=YOUR_DB_PASSWORD";

		public Database()
		{
		}

        /// <summary>
        /// Read data from database
        /// </summary>
        public void ReadSettings(ref string port, ref int baudrate, ref int databits, ref int stopbits, ref int r_timeout, ref int w_timeout)
        {     
            // Columns are read by position: column 0 is skipped, and columns 1 to 6 map to port,
            // baud rate, data bits, stop bits, read timeout and write timeout, so the table's
            // column order must match.
            string sql = "SELECT * FROM SETTING";

            OleDbConnection myConnection = new OleDbConnection(ConnectionString);
            OleDbCommand myCommand = new OleDbCommand (sql);
            myCommand.Connection = myConnection;

            try
            {
                myConnection.Open();

                OleDbDataReader myReader = myCommand.ExecuteReader();
                if(myConnection !=null && myReader.Read())
                {
                    // Only the first row is used. With no rows, every ref value stays unchanged.
                    // A NULL column leaves the caller's value for that setting as it was.
                    if (!myReader.IsDBNull(1))
                    {                        
                        port = myReader.GetString(1);
                    }
                    if (!myReader.IsDBNull(2))
                    {                        
                        // Values are stored as text, so "9600" becomes 9600, while non-numeric
                        // text throws FormatException and lands in the catch below, with the
                        // settings read before it already assigned.
                        baudrate = Convert.ToInt32(myReader.GetString(2));
                    }
                    if (!myReader.IsDBNull(3))
                    {
                        databits = Convert.ToInt32(myReader.GetString(3));
                    }
                    if (!myReader.IsDBNull(4))
                    {
                        stopbits = Convert.ToInt32(myReader.GetString(4));
                    }
                    if (!myReader.IsDBNull(5))
                    {
                        r_timeout = Convert.ToInt32(myReader.GetString(5));
                    }
                    if (!myReader.IsDBNull(6))
                    {                       
                        w_timeout = Convert.ToInt32(myReader.GetString(6));
                    }
                    myReader.Close();
                }
            }
            catch (Exception exc)
            {
                // The caller gets no error back; the ref values keep whatever was assigned before
                // the failure.
                MessageBox.Show(exc.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {        
                if(myConnection != null)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Save settings data into database
        /// </summary>
        public void SaveSettings(int id, string port, int baudrate, int databits, int stopbits, int r_timeout, int w_timeout)
        {
            // This inserts a new row rather than updating one, so each save adds a row, while
            // ReadSettings uses only the first row its query returns.
            string sql = "INSERT INTO SETTING VALUES(@Id, @PORT, @BAUDRATE, @DATABITS, @STOPBITS, @READ_TIMEOUT, @WRITE_TIMEOUT)";

            OleDbConnection myConnection = new OleDbConnection(ConnectionString);
            OleDbCommand myCommand = new OleDbCommand(sql, myConnection);

            if (myConnection != null)
            {
                try
                {
                    myConnection.Open();
                    // OleDb binds parameters by the order they are added, not by name, so these
                    // calls must stay in the placeholder order of the INSERT above.
                    myCommand.Parameters.AddWithValue("@Id", 1);
                    myCommand.Parameters.AddWithValue("@PORT", port);
                    // Numbers are written with ToString so that the Convert.ToInt32 calls in
                    // ReadSettings can parse them back.
                    myCommand.Parameters.AddWithValue("@BAUDRATE", baudrate.ToString());
                    myCommand.Parameters.AddWithValue("@DATABITS", databits.ToString());
                    myCommand.Parameters.AddWithValue("@STOPBITS", stopbits.ToString());
                    myCommand.Parameters.AddWithValue("@READ_TIMEOUT", r_timeout.ToString());
                    myCommand.Parameters.AddWithValue("@WRITE_TIMEOUT", w_timeout.ToString());
                    myCommand.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, Application.ProductName, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                finally
                {
                    // Close runs after success or failure, so the connection does not stay open
                    // after the call.
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Runs the given SQL text unchanged as a non-query on a fresh connection, so any statement
        /// runs despite the method's name, and errors surface only as a message box.
        /// </summary>
        public void DeleteData(string sql)
        {
            OleDbConnection myConnection = new OleDbConnection(ConnectionString);
            OleDbCommand myCommand = new OleDbCommand(sql, myConnection);
            try
            {
                myConnection.Open();
                myCommand.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
        }
	}
}
