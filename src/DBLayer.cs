using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;

namespace ServerApps
{
    /// <summary>
    /// Thin wrapper over one MySqlConnection. connectDatabase must run before any execute method.
    /// After closeConnection the instance holds a disposed connection, so callers create a new
    /// DBLayer for each unit of work.
    /// </summary>
    class DBLayer
    {
        private MySqlConnection con = null;
        /// <summary>
        /// Replaced on every execute call, so it only ever refers to the most recent command.
        /// </summary>
        private MySqlCommand cmd = null;

        /// <summary>
        /// connect to database
        /// </summary>
        public void connectDatabase()
        {
            Console.WriteLine("MYSQL >> Initaiting database connection at: localhost");
            // Host, database and credentials all come from ServerConfig.
            String connectionString = "Server=" + ServerConfig.SERVER + ";Database=" + ServerConfig.DBASE + ";Uid=" + ServerConfig.USER + ";Pwd=" + ServerConfig.PASS + ";";
            try
            {
                con = new MySqlConnection(connectionString);
                con.Open();
                Console.WriteLine("MYSQL >> Connection established");
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, so callers still see the failure.
                Console.WriteLine("MYSQL >> " + e.ToString());
                throw;
            }
        }

        /// <summary>
        /// close connection with database
        /// </summary>
        public void closeConnection()
        {
            con.Close();
            con.Dispose();
        }


        /// <summary>
        /// execute query that doesn't retrieve data from database
        /// </summary>
        /// <param name="str">query</param>
        /// <returns>number of affected rows</returns>
        public int executeNonQuery(StringBuilder str)
        {
            cmd = new MySqlCommand();
            cmd.Connection = con;
            cmd.CommandText = str.ToString();
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// execute query that doesn't retrieve data from database, with parameters
        /// </summary>
        /// <param name="str">query</param>
        /// <param name="parameters">query parameters</param>
        /// <returns>number of affected rows</returns>
        public int executeNonQuery(StringBuilder str, params MySqlParameter[] parameters)
        {
            cmd = new MySqlCommand();
            cmd.Connection = con;
            cmd.CommandText = str.ToString();
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// execute scalar query command that return 1 value
        /// </summary>
        /// <param name="str">SQL command</param>
        /// <returns>int</returns>
        public int executeScalar(StringBuilder str)
        {
            cmd = new MySqlCommand();
            cmd.Connection = con;
            cmd.CommandText = str.ToString();
            // The single value must print as an integer, as COUNT(*) does. A null result or a
            // non-numeric value throws.
            return int.Parse(cmd.ExecuteScalar().ToString());
        }

        /// <summary>
        /// execute scalar query command that return 1 value, with parameters
        /// </summary>
        /// <param name="str">SQL command</param>
        /// <param name="parameters">query parameters</param>
        /// <returns>int</returns>
        public int executeScalar(StringBuilder str, params MySqlParameter[] parameters)
        {
            cmd = new MySqlCommand();
            cmd.Connection = con;
            cmd.CommandText = str.ToString();
            cmd.Parameters.AddRange(parameters);
            // Same rule as above: the query must return one value that parses as an int.
            return int.Parse(cmd.ExecuteScalar().ToString());
        }

        /// <summary>
        /// retrieve database value
        /// </summary>
        /// <param name="str">stringbuilder : query</param>
        /// <returns>mysqldatareader</returns>
        public MySqlDataReader executeReader(StringBuilder str)
        {
            cmd = new MySqlCommand();
            cmd.Connection = con;
            cmd.CommandText = str.ToString();
            // The reader stays bound to this connection. Read all rows before closeConnection,
            // since closing the connection ends the reader.
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// retrieve database value, with parameters
        /// </summary>
        /// <param name="str">stringbuilder : query</param>
        /// <param name="parameters">query parameters</param>
        /// <returns>mysqldatareader</returns>
        public MySqlDataReader executeReader(StringBuilder str, params MySqlParameter[] parameters)
        {
            cmd = new MySqlCommand();
            cmd.Connection = con;
            cmd.CommandText = str.ToString();
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteReader();
        }

    }
}
