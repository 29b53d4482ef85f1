/*
 * Reads every row and column of the property table through CDBUtil.List on a connection the caller
 * supplies and keeps open.
 */
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace ClsService
{
    public class PropertyService
    {
        public DataTable getProperty(CDBUtil db, MySqlConnection conn)
        {
            return db.List("SELECT * FROM property", conn);
        }
    }
}
