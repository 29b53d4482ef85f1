/*
 * Wraps MySQL access: one method opens a connection from the POSConnection connection string, and
 * the other two run SQL text on a connection that the caller passes in.
 */
using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        public MySqlConnection EstablishConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["POSConnection"].ConnectionString);
            // The connection is returned already open, and the caller is responsible for closing
            // it.
            conn.Open();
            return conn;
        }

        public DataTable List(String sql, MySqlConnection conn)
        {
            DataTable dt = new DataTable();
            MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
            adapter.Fill(dt);
            return dt;
        }

        public Int32 sqlExecute(String sql, MySqlConnection conn)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            return cmd.ExecuteNonQuery();
        }
    }
}
